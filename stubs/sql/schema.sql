-- Catalog schema of the stand-in store (MariaDB). One table per entity class of stubs/Nop/Domain.cs that
-- holds data; table and column names are the class and property names. Batches are separated by GO lines.

CREATE TABLE IF NOT EXISTS Store (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    Name VARCHAR(400) NOT NULL,
    Url VARCHAR(400) NOT NULL
) DEFAULT CHARSET=utf8mb4
GO

CREATE TABLE IF NOT EXISTS StoreMapping (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    EntityId INT NOT NULL,
    EntityName VARCHAR(400) NOT NULL,
    StoreId INT NOT NULL,
    KEY IX_StoreMapping_Entity (EntityName, EntityId)
) DEFAULT CHARSET=utf8mb4
GO

CREATE TABLE IF NOT EXISTS AclRecord (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    EntityId INT NOT NULL,
    EntityName VARCHAR(400) NOT NULL,
    CustomerRoleId INT NOT NULL,
    KEY IX_AclRecord_Entity (EntityName, EntityId)
) DEFAULT CHARSET=utf8mb4
GO

CREATE TABLE IF NOT EXISTS CustomerCustomerRoleMapping (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    CustomerId INT NOT NULL,
    CustomerRoleId INT NOT NULL,
    KEY IX_CustomerCustomerRoleMapping_Customer (CustomerId)
) DEFAULT CHARSET=utf8mb4
GO

CREATE TABLE IF NOT EXISTS Language (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    Name VARCHAR(100) NOT NULL,
    LanguageCulture VARCHAR(20) NOT NULL
) DEFAULT CHARSET=utf8mb4
GO

CREATE TABLE IF NOT EXISTS LocaleStringResource (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    LanguageId INT NOT NULL,
    ResourceName VARCHAR(200) NOT NULL,
    ResourceValue TEXT NOT NULL,
    KEY IX_LocaleStringResource_Name (LanguageId, ResourceName)
) DEFAULT CHARSET=utf8mb4
GO

CREATE TABLE IF NOT EXISTS LocalizedProperty (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    EntityId INT NOT NULL,
    LanguageId INT NOT NULL,
    LocaleKeyGroup VARCHAR(400) NOT NULL,
    LocaleKey VARCHAR(400) NOT NULL,
    LocaleValue LONGTEXT NOT NULL,
    KEY IX_LocalizedProperty_Entity (LocaleKeyGroup, EntityId)
) DEFAULT CHARSET=utf8mb4
GO

CREATE TABLE IF NOT EXISTS UrlRecord (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    EntityId INT NOT NULL,
    EntityName VARCHAR(400) NOT NULL,
    Slug VARCHAR(400) NOT NULL,
    IsActive TINYINT(1) NOT NULL DEFAULT 1,
    LanguageId INT NOT NULL DEFAULT 0,
    KEY IX_UrlRecord_Entity (EntityName, EntityId)
) DEFAULT CHARSET=utf8mb4
GO

CREATE TABLE IF NOT EXISTS Setting (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    Name VARCHAR(200) NOT NULL,
    Value LONGTEXT NOT NULL,
    StoreId INT NOT NULL DEFAULT 0,
    KEY IX_Setting_Name (Name)
) DEFAULT CHARSET=utf8mb4
GO

CREATE TABLE IF NOT EXISTS Category (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    Name VARCHAR(400) NOT NULL,
    ParentCategoryId INT NOT NULL DEFAULT 0,
    PageSize INT NOT NULL DEFAULT 6,
    AllowCustomersToSelectPageSize TINYINT(1) NOT NULL DEFAULT 1,
    PageSizeOptions VARCHAR(200) NULL DEFAULT '6, 3, 9',
    SubjectToAcl TINYINT(1) NOT NULL DEFAULT 0,
    LimitedToStores TINYINT(1) NOT NULL DEFAULT 0,
    Published TINYINT(1) NOT NULL DEFAULT 1,
    Deleted TINYINT(1) NOT NULL DEFAULT 0,
    DisplayOrder INT NOT NULL DEFAULT 0,
    KEY IX_Category_Parent (ParentCategoryId)
) DEFAULT CHARSET=utf8mb4
GO

CREATE TABLE IF NOT EXISTS Manufacturer (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    Name VARCHAR(400) NOT NULL,
    PageSize INT NOT NULL DEFAULT 6,
    AllowCustomersToSelectPageSize TINYINT(1) NOT NULL DEFAULT 1,
    PageSizeOptions VARCHAR(200) NULL DEFAULT '6, 3, 9',
    SubjectToAcl TINYINT(1) NOT NULL DEFAULT 0,
    LimitedToStores TINYINT(1) NOT NULL DEFAULT 0,
    Published TINYINT(1) NOT NULL DEFAULT 1,
    Deleted TINYINT(1) NOT NULL DEFAULT 0,
    DisplayOrder INT NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8mb4
GO

CREATE TABLE IF NOT EXISTS Vendor (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    Name VARCHAR(400) NOT NULL,
    PageSize INT NOT NULL DEFAULT 6,
    AllowCustomersToSelectPageSize TINYINT(1) NOT NULL DEFAULT 1,
    PageSizeOptions VARCHAR(200) NULL DEFAULT '6, 3, 9',
    Active TINYINT(1) NOT NULL DEFAULT 1,
    Deleted TINYINT(1) NOT NULL DEFAULT 0,
    DisplayOrder INT NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8mb4
GO

CREATE TABLE IF NOT EXISTS Product (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    ProductTypeId INT NOT NULL DEFAULT 5,
    ParentGroupedProductId INT NOT NULL DEFAULT 0,
    VisibleIndividually TINYINT(1) NOT NULL DEFAULT 1,
    Name VARCHAR(400) NOT NULL,
    ShortDescription TEXT NULL,
    FullDescription LONGTEXT NULL,
    Sku VARCHAR(400) NULL,
    VendorId INT NOT NULL DEFAULT 0,
    AllowCustomerReviews TINYINT(1) NOT NULL DEFAULT 1,
    ApprovedRatingSum INT NOT NULL DEFAULT 0,
    ApprovedTotalReviews INT NOT NULL DEFAULT 0,
    SubjectToAcl TINYINT(1) NOT NULL DEFAULT 0,
    LimitedToStores TINYINT(1) NOT NULL DEFAULT 0,
    IsShipEnabled TINYINT(1) NOT NULL DEFAULT 1,
    IsFreeShipping TINYINT(1) NOT NULL DEFAULT 0,
    IsRental TINYINT(1) NOT NULL DEFAULT 0,
    ManageInventoryMethodId INT NOT NULL DEFAULT 0,
    StockQuantity INT NOT NULL DEFAULT 0,
    DisableBuyButton TINYINT(1) NOT NULL DEFAULT 0,
    DisableWishlistButton TINYINT(1) NOT NULL DEFAULT 0,
    AvailableForPreOrder TINYINT(1) NOT NULL DEFAULT 0,
    PreOrderAvailabilityStartDateTimeUtc DATETIME NULL,
    CallForPrice TINYINT(1) NOT NULL DEFAULT 0,
    Price DECIMAL(18,4) NOT NULL DEFAULT 0,
    OldPrice DECIMAL(18,4) NOT NULL DEFAULT 0,
    CustomerEntersPrice TINYINT(1) NOT NULL DEFAULT 0,
    MarkAsNew TINYINT(1) NOT NULL DEFAULT 0,
    MarkAsNewStartDateTimeUtc DATETIME NULL,
    MarkAsNewEndDateTimeUtc DATETIME NULL,
    DisplayOrder INT NOT NULL DEFAULT 0,
    Published TINYINT(1) NOT NULL DEFAULT 1,
    Deleted TINYINT(1) NOT NULL DEFAULT 0,
    CreatedOnUtc DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    KEY IX_Product_ParentGroupedProductId (ParentGroupedProductId),
    FULLTEXT KEY FT_Product_Name_Descriptions (Name, ShortDescription, FullDescription)
) DEFAULT CHARSET=utf8mb4
GO

CREATE TABLE IF NOT EXISTS ProductCategory (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    ProductId INT NOT NULL,
    CategoryId INT NOT NULL,
    IsFeaturedProduct TINYINT(1) NOT NULL DEFAULT 0,
    DisplayOrder INT NOT NULL DEFAULT 0,
    KEY IX_ProductCategory_Category (CategoryId, ProductId),
    KEY IX_ProductCategory_Product (ProductId)
) DEFAULT CHARSET=utf8mb4
GO

CREATE TABLE IF NOT EXISTS ProductManufacturer (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    ProductId INT NOT NULL,
    ManufacturerId INT NOT NULL,
    IsFeaturedProduct TINYINT(1) NOT NULL DEFAULT 0,
    DisplayOrder INT NOT NULL DEFAULT 0,
    KEY IX_ProductManufacturer_Manufacturer (ManufacturerId, ProductId),
    KEY IX_ProductManufacturer_Product (ProductId)
) DEFAULT CHARSET=utf8mb4
GO

CREATE TABLE IF NOT EXISTS SpecificationAttribute (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    Name VARCHAR(400) NOT NULL,
    DisplayOrder INT NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8mb4
GO

CREATE TABLE IF NOT EXISTS SpecificationAttributeOption (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    SpecificationAttributeId INT NOT NULL,
    Name VARCHAR(400) NOT NULL,
    ColorSquaresRgb VARCHAR(100) NULL,
    DisplayOrder INT NOT NULL DEFAULT 0,
    KEY IX_SpecificationAttributeOption_Attribute (SpecificationAttributeId)
) DEFAULT CHARSET=utf8mb4
GO

CREATE TABLE IF NOT EXISTS ProductSpecificationAttribute (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    ProductId INT NOT NULL,
    SpecificationAttributeOptionId INT NOT NULL,
    AllowFiltering TINYINT(1) NOT NULL DEFAULT 1,
    ShowOnProductPage TINYINT(1) NOT NULL DEFAULT 1,
    DisplayOrder INT NOT NULL DEFAULT 0,
    KEY IX_ProductSpecificationAttribute_Product (ProductId),
    KEY IX_ProductSpecificationAttribute_Option (SpecificationAttributeOptionId)
) DEFAULT CHARSET=utf8mb4
GO

CREATE TABLE IF NOT EXISTS ProductAttribute (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    Name VARCHAR(400) NOT NULL
) DEFAULT CHARSET=utf8mb4
GO

CREATE TABLE IF NOT EXISTS ProductAttributeMapping (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    ProductId INT NOT NULL,
    ProductAttributeId INT NOT NULL,
    DisplayOrder INT NOT NULL DEFAULT 0,
    KEY IX_ProductAttributeMapping_Product (ProductId, ProductAttributeId),
    KEY IX_ProductAttributeMapping_Attribute (ProductAttributeId)
) DEFAULT CHARSET=utf8mb4
GO

CREATE TABLE IF NOT EXISTS ProductAttributeValue (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    ProductAttributeMappingId INT NOT NULL,
    Name VARCHAR(400) NOT NULL,
    DisplayOrder INT NOT NULL DEFAULT 0,
    KEY IX_ProductAttributeValue_Mapping (ProductAttributeMappingId)
) DEFAULT CHARSET=utf8mb4
GO

CREATE TABLE IF NOT EXISTS ProductTag (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    Name VARCHAR(400) NOT NULL
) DEFAULT CHARSET=utf8mb4
GO

CREATE TABLE IF NOT EXISTS ProductProductTagMapping (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    ProductId INT NOT NULL,
    ProductTagId INT NOT NULL,
    KEY IX_ProductProductTagMapping_Product (ProductId)
) DEFAULT CHARSET=utf8mb4
GO
