-- Sample catalog of the stand-in store. Batches are separated by GO lines. Ids are fixed, tests rely on them.
--
-- Store 1 "Stand-in store" (StoreMapping rows name store 2, which has no Store row). Language 1 English (en-US).
-- Customer 1 has role 3.
-- Categories: 1 Computers > 2 Desktops, 3 Notebooks > 6 Gaming; 4 Electronics > 5 Cameras;
--   7 Accessories (SubjectToAcl, ACL role 99 only), 8 Outlet (LimitedToStores, store 2 only), 9 Archive (unpublished).
-- Manufacturers: 1 Apple, 2 HP, 3 Nikon (SubjectToAcl, ACL role 3).
-- Vendors: 1 North Wholesale, 2 South Traders (both active), 3 Closed Vendor (not active).
-- Specification attributes (options): 1 CPU type (1 Intel Core i5, 2 Intel Core i7, 3 AMD Ryzen 7),
--   2 Screen size (4 13.3 in, 5 15.6 in, 6 24 in), 3 Color (7 Black, 8 Silver, 9 White).
-- Product attributes: 1 Color, 2 Memory. Value ids by name (smallest id per name = filter option id):
--   Color: Silver 7 (also 9, 12), Gold 8, Space Gray 10, Black 11 (also 16);
--   Memory: 8 GB 1 (also 3), 16 GB 2 (also 4, 5, 13, 14), 32 GB 6 (also 15).
-- Product tags: 1 gaming (3, 7), 2 office (2, 6), 3 travel (4, 8).
--
-- Id  Product                  Price  Category (DisplayOrder)  Manufacturer  Vendor  Specs (option ids)  Notes
--  1  Apple iMac 24            1499   2 (3)                    1             0       2, 6, 8             Memory 8/16 GB
--  2  HP Pavilion Desktop       699   2 (1)                    2             1       1, 7 (+6 no filter) Memory 8/16 GB, tag office
--  3  HP Omen Gaming Desktop   1299   2 (2)                    2             1       3, 7                Memory 16/32 GB, tag gaming
--  4  Apple MacBook Air 13      999   3 (2)                    1             0       1, 4, 8             Color Silver/Gold, tag travel
--  5  Apple MacBook Pro 15     2399   3 (1) featured           1             0       2, 5, 8             Color Silver/Space Gray
--  6  HP EliteBook 840         1149   3 (3)                    2             1       1, 4, 7             Color Black/Silver, Memory 16 GB, tag office
--  7  HP Omen 16 Gaming Laptop 1599   6 (1)                    2             2       3, 5, 7             Memory 16/32 GB, tag gaming
--  8  Nikon Z50                 859   5 (2)                    3             2       7                   Color Black, tag travel, stock 5 (tracked)
--  9  Nikon D7500              1049   5 (3)                    3             2       7                   out of stock (tracked, 0)
-- 10  Camera Starter Kit          0   5 (1)                    3             0       -                   grouped (type 10): associated 11, 12
-- 11  Kit Lens 18-55mm          199   -                        -             0       -                   associated of 10, not visible individually
-- 12  Camera Bag                 49   -                        -             0       -                   associated of 10, not visible individually
-- 13  HP Chromebook 14          299   3 (4)                    2             0       -                   unpublished
-- 14  Apple Mac mini            599   2 (4)                    1             0       1, 8                SubjectToAcl, ACL role 3
-- 15  HP Z2 Workstation        1899   2 (5)                    2             0       2, 7                SubjectToAcl, ACL role 99 only
-- 16  Nikon Coolpix P1000       479   5 (4)                    3             0       7                   LimitedToStores, store 2 only
-- Manufacturer DisplayOrder: Apple 1,4,5,14 = 1..4; HP 3,2,6,7,13,15 = 1..6; Nikon 8,9,10,16 = 1..4.
-- Descriptions: 6 "fingerprint reader" (short), 8 "mirrorless" (short), 1 "Retina display" (full).
-- CreatedOnUtc: product N was created on 2024-01-N (so 16 is the newest).
-- Slugs (UrlRecord, LanguageId 0): products as named (e.g. apple-imac-24), categories computers, desktops,
--   notebooks, electronics, cameras, gaming, accessories, outlet, archive; apple, hp, nikon;
--   north-wholesale, south-traders, closed-vendor.
-- LocalizedProperty: category 2 Name in language 2 = "Desktop-Computer" (language 2 has no Language row).

INSERT INTO Store (Id, Name, Url) VALUES (1, 'Stand-in store', 'http://localhost:5000/')
GO

INSERT INTO Language (Id, Name, LanguageCulture) VALUES (1, 'English', 'en-US')
GO

INSERT INTO CustomerCustomerRoleMapping (Id, CustomerId, CustomerRoleId) VALUES (1, 1, 3)
GO

INSERT INTO LocaleStringResource (LanguageId, ResourceName, ResourceValue) VALUES
(1, 'Menu.Catalog', 'Catalog'),
(1, 'Admin.Common.Fail', 'Required'),
(1, 'Catalog.Products.NoResult', 'No products were found that matched your criteria.'),
(1, 'Search.SearchTermMinimumLengthIsNCharacters', 'Search term minimum length is {0} characters'),
(1, 'Products.CallForPrice', 'Call for pricing'),
(1, 'Products.PriceRangeFrom', 'From {0}'),
(1, 'Media.Product.ImageLinkTitleFormat.Details', 'Picture of {0}'),
(1, 'Media.Product.ImageAlternateTextFormat.Details', 'Picture of {0}')
GO

INSERT INTO Category (Id, Name, ParentCategoryId, SubjectToAcl, LimitedToStores, Published, DisplayOrder) VALUES
(1, 'Computers', 0, 0, 0, 1, 1),
(2, 'Desktops', 1, 0, 0, 1, 1),
(3, 'Notebooks', 1, 0, 0, 1, 2),
(4, 'Electronics', 0, 0, 0, 1, 2),
(5, 'Cameras', 4, 0, 0, 1, 1),
(6, 'Gaming', 3, 0, 0, 1, 1),
(7, 'Accessories', 0, 1, 0, 1, 3),
(8, 'Outlet', 0, 0, 1, 1, 4),
(9, 'Archive', 0, 0, 0, 0, 5)
GO

INSERT INTO Manufacturer (Id, Name, SubjectToAcl, DisplayOrder) VALUES
(1, 'Apple', 0, 1),
(2, 'HP', 0, 2),
(3, 'Nikon', 1, 3)
GO

INSERT INTO Vendor (Id, Name, Active, DisplayOrder) VALUES
(1, 'North Wholesale', 1, 1),
(2, 'South Traders', 1, 2),
(3, 'Closed Vendor', 0, 3)
GO

INSERT INTO AclRecord (EntityId, EntityName, CustomerRoleId) VALUES
(14, 'Product', 3),
(15, 'Product', 99),
(7, 'Category', 99),
(3, 'Manufacturer', 3)
GO

INSERT INTO StoreMapping (EntityId, EntityName, StoreId) VALUES
(16, 'Product', 2),
(8, 'Category', 2)
GO

INSERT INTO SpecificationAttribute (Id, Name, DisplayOrder) VALUES
(1, 'CPU type', 1),
(2, 'Screen size', 2),
(3, 'Color', 3)
GO

INSERT INTO SpecificationAttributeOption (Id, SpecificationAttributeId, Name, ColorSquaresRgb, DisplayOrder) VALUES
(1, 1, 'Intel Core i5', NULL, 1),
(2, 1, 'Intel Core i7', NULL, 2),
(3, 1, 'AMD Ryzen 7', NULL, 3),
(4, 2, '13.3 in', NULL, 1),
(5, 2, '15.6 in', NULL, 2),
(6, 2, '24 in', NULL, 3),
(7, 3, 'Black', '#000000', 1),
(8, 3, 'Silver', '#C0C0C0', 2),
(9, 3, 'White', '#FFFFFF', 3)
GO

INSERT INTO ProductAttribute (Id, Name) VALUES
(1, 'Color'),
(2, 'Memory')
GO

INSERT INTO ProductTag (Id, Name) VALUES
(1, 'gaming'),
(2, 'office'),
(3, 'travel')
GO

INSERT INTO Product (Id, ProductTypeId, ParentGroupedProductId, VisibleIndividually, Name, ShortDescription, FullDescription, Sku,
    VendorId, SubjectToAcl, LimitedToStores, ManageInventoryMethodId, StockQuantity, Price, OldPrice, Published, CreatedOnUtc) VALUES
(1, 5, 0, 1, 'Apple iMac 24', 'All-in-one desktop', 'Desktop computer with a Retina display.', 'APPLE-IMAC-24', 0, 0, 0, 0, 0, 1499, 0, 1, '2024-01-01 10:00:00'),
(2, 5, 0, 1, 'HP Pavilion Desktop', 'Everyday desktop', 'Desktop computer for home use.', 'HP-PAV-DT', 1, 0, 0, 0, 0, 699, 749, 1, '2024-01-02 10:00:00'),
(3, 5, 0, 1, 'HP Omen Gaming Desktop', 'Desktop for games', 'Desktop computer with a strong graphics card.', 'HP-OMEN-DT', 1, 0, 0, 0, 0, 1299, 0, 1, '2024-01-03 10:00:00'),
(4, 5, 0, 1, 'Apple MacBook Air 13', 'Light notebook', 'Thin notebook with a long battery life.', 'APPLE-MBA-13', 0, 0, 0, 0, 0, 999, 0, 1, '2024-01-04 10:00:00'),
(5, 5, 0, 1, 'Apple MacBook Pro 15', 'Notebook for professionals', 'Notebook with a large screen.', 'APPLE-MBP-15', 0, 0, 0, 0, 0, 2399, 0, 1, '2024-01-05 10:00:00'),
(6, 5, 0, 1, 'HP EliteBook 840', 'Business notebook with a fingerprint reader', 'Notebook for office work.', 'HP-ELITE-840', 1, 0, 0, 0, 0, 1149, 0, 1, '2024-01-06 10:00:00'),
(7, 5, 0, 1, 'HP Omen 16 Gaming Laptop', 'Notebook for games', 'Notebook with a strong graphics card.', 'HP-OMEN-16', 2, 0, 0, 0, 0, 1599, 0, 1, '2024-01-07 10:00:00'),
(8, 5, 0, 1, 'Nikon Z50', 'Compact mirrorless camera', 'Camera with a large sensor.', 'NIKON-Z50', 2, 0, 0, 1, 5, 859, 0, 1, '2024-01-08 10:00:00'),
(9, 5, 0, 1, 'Nikon D7500', 'Reflex camera', 'Camera with a fast autofocus.', 'NIKON-D7500', 2, 0, 0, 1, 0, 1049, 0, 1, '2024-01-09 10:00:00'),
(10, 10, 0, 1, 'Camera Starter Kit', 'Lens and bag', 'Everything to start taking pictures.', 'KIT-START', 0, 0, 0, 0, 0, 0, 0, 1, '2024-01-10 10:00:00'),
(11, 5, 10, 0, 'Kit Lens 18-55mm', 'Zoom lens', 'Standard zoom lens.', 'KIT-LENS', 0, 0, 0, 0, 0, 199, 0, 1, '2024-01-11 10:00:00'),
(12, 5, 10, 0, 'Camera Bag', 'Shoulder bag', 'Bag for a camera and two lenses.', 'KIT-BAG', 0, 0, 0, 0, 0, 49, 0, 1, '2024-01-12 10:00:00'),
(13, 5, 0, 1, 'HP Chromebook 14', 'Simple notebook', 'Notebook for the web.', 'HP-CB-14', 0, 0, 0, 0, 0, 299, 0, 0, '2024-01-13 10:00:00'),
(14, 5, 0, 1, 'Apple Mac mini', 'Small desktop', 'Small desktop computer.', 'APPLE-MINI', 0, 1, 0, 0, 0, 599, 0, 1, '2024-01-14 10:00:00'),
(15, 5, 0, 1, 'HP Z2 Workstation', 'Desktop workstation', 'Workstation for design work.', 'HP-Z2', 0, 1, 0, 0, 0, 1899, 0, 1, '2024-01-15 10:00:00'),
(16, 5, 0, 1, 'Nikon Coolpix P1000', 'Superzoom camera', 'Camera with a very long zoom.', 'NIKON-P1000', 0, 0, 1, 0, 0, 479, 0, 1, '2024-01-16 10:00:00')
GO

INSERT INTO ProductCategory (Id, ProductId, CategoryId, IsFeaturedProduct, DisplayOrder) VALUES
(1, 1, 2, 0, 3),
(2, 2, 2, 0, 1),
(3, 3, 2, 0, 2),
(4, 4, 3, 0, 2),
(5, 5, 3, 1, 1),
(6, 6, 3, 0, 3),
(7, 7, 6, 0, 1),
(8, 8, 5, 0, 2),
(9, 9, 5, 0, 3),
(10, 10, 5, 0, 1),
(11, 13, 3, 0, 4),
(12, 14, 2, 0, 4),
(13, 15, 2, 0, 5),
(14, 16, 5, 0, 4)
GO

INSERT INTO ProductManufacturer (Id, ProductId, ManufacturerId, IsFeaturedProduct, DisplayOrder) VALUES
(1, 1, 1, 0, 1),
(2, 4, 1, 0, 2),
(3, 5, 1, 0, 3),
(4, 14, 1, 0, 4),
(5, 3, 2, 0, 1),
(6, 2, 2, 0, 2),
(7, 6, 2, 0, 3),
(8, 7, 2, 0, 4),
(9, 13, 2, 0, 5),
(10, 15, 2, 0, 6),
(11, 8, 3, 0, 1),
(12, 9, 3, 0, 2),
(13, 10, 3, 0, 3),
(14, 16, 3, 0, 4)
GO

INSERT INTO ProductSpecificationAttribute (ProductId, SpecificationAttributeOptionId, AllowFiltering, ShowOnProductPage, DisplayOrder) VALUES
(1, 2, 1, 1, 1), (1, 6, 1, 1, 2), (1, 8, 1, 1, 3),
(2, 1, 1, 1, 1), (2, 6, 0, 1, 2), (2, 7, 1, 1, 3),
(3, 3, 1, 1, 1), (3, 7, 1, 1, 3),
(4, 1, 1, 1, 1), (4, 4, 1, 1, 2), (4, 8, 1, 1, 3),
(5, 2, 1, 1, 1), (5, 5, 1, 1, 2), (5, 8, 1, 1, 3),
(6, 1, 1, 1, 1), (6, 4, 1, 1, 2), (6, 7, 1, 1, 3),
(7, 3, 1, 1, 1), (7, 5, 1, 1, 2), (7, 7, 1, 1, 3),
(8, 7, 1, 1, 1),
(9, 7, 1, 1, 1),
(14, 1, 1, 1, 1), (14, 8, 1, 1, 3),
(15, 2, 1, 1, 1), (15, 7, 1, 1, 3),
(16, 7, 1, 1, 1)
GO

INSERT INTO ProductAttributeMapping (Id, ProductId, ProductAttributeId, DisplayOrder) VALUES
(1, 1, 2, 1),
(2, 2, 2, 1),
(3, 3, 2, 1),
(4, 4, 1, 1),
(5, 5, 1, 1),
(6, 6, 1, 1),
(7, 6, 2, 2),
(8, 7, 2, 1),
(9, 8, 1, 1)
GO

INSERT INTO ProductAttributeValue (Id, ProductAttributeMappingId, Name, DisplayOrder) VALUES
(1, 1, '8 GB', 1), (2, 1, '16 GB', 2),
(3, 2, '8 GB', 1), (4, 2, '16 GB', 2),
(5, 3, '16 GB', 1), (6, 3, '32 GB', 2),
(7, 4, 'Silver', 1), (8, 4, 'Gold', 2),
(9, 5, 'Silver', 1), (10, 5, 'Space Gray', 2),
(11, 6, 'Black', 1), (12, 6, 'Silver', 2),
(13, 7, '16 GB', 1),
(14, 8, '16 GB', 1), (15, 8, '32 GB', 2),
(16, 9, 'Black', 1)
GO

INSERT INTO ProductProductTagMapping (ProductId, ProductTagId) VALUES
(3, 1), (7, 1),
(2, 2), (6, 2),
(4, 3), (8, 3)
GO

INSERT INTO UrlRecord (EntityId, EntityName, Slug, IsActive, LanguageId) VALUES
(1, 'Product', 'apple-imac-24', 1, 0),
(2, 'Product', 'hp-pavilion-desktop', 1, 0),
(3, 'Product', 'hp-omen-gaming-desktop', 1, 0),
(4, 'Product', 'apple-macbook-air-13', 1, 0),
(5, 'Product', 'apple-macbook-pro-15', 1, 0),
(6, 'Product', 'hp-elitebook-840', 1, 0),
(7, 'Product', 'hp-omen-16-gaming-laptop', 1, 0),
(8, 'Product', 'nikon-z50', 1, 0),
(9, 'Product', 'nikon-d7500', 1, 0),
(10, 'Product', 'camera-starter-kit', 1, 0),
(11, 'Product', 'kit-lens-18-55mm', 1, 0),
(12, 'Product', 'camera-bag', 1, 0),
(13, 'Product', 'hp-chromebook-14', 1, 0),
(14, 'Product', 'apple-mac-mini', 1, 0),
(15, 'Product', 'hp-z2-workstation', 1, 0),
(16, 'Product', 'nikon-coolpix-p1000', 1, 0),
(1, 'Category', 'computers', 1, 0),
(2, 'Category', 'desktops', 1, 0),
(3, 'Category', 'notebooks', 1, 0),
(4, 'Category', 'electronics', 1, 0),
(5, 'Category', 'cameras', 1, 0),
(6, 'Category', 'gaming', 1, 0),
(7, 'Category', 'accessories', 1, 0),
(8, 'Category', 'outlet', 1, 0),
(9, 'Category', 'archive', 1, 0),
(1, 'Manufacturer', 'apple', 1, 0),
(2, 'Manufacturer', 'hp', 1, 0),
(3, 'Manufacturer', 'nikon', 1, 0),
(1, 'Vendor', 'north-wholesale', 1, 0),
(2, 'Vendor', 'south-traders', 1, 0),
(3, 'Vendor', 'closed-vendor', 1, 0)
GO

INSERT INTO LocalizedProperty (EntityId, LanguageId, LocaleKeyGroup, LocaleKey, LocaleValue) VALUES
(2, 2, 'Category', 'Name', 'Desktop-Computer')
GO
