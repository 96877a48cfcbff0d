-- Stored procedures of the plug-in (MariaDB). Batches are separated by GO lines; each batch is one command.
-- Inside the procedures an unqualified name such as CategoryId is the parameter: table columns are always
-- written with their table alias.
-- A product attribute filter option is a value name of that attribute; its id is the smallest
-- ProductAttributeValue id with that name among the attribute values.

DROP PROCEDURE IF EXISTS SpeedFiltersPrepareContext
GO

-- Fills the caller's temporary tables sf_tree, sf_cat, sf_spec and sf_kw for both loading procedures;
-- SpecAttributes is the number of specification attributes among the given options.
CREATE PROCEDURE SpeedFiltersPrepareContext(
    IN CategoryId INT,
    IN ShowProductsFromSubcategories BOOL,
    IN SpecificationAttributeOptionIds LONGTEXT,
    IN Keywords LONGTEXT,
    IN SearchDescriptions BOOL,
    IN UseFullTextSearch BOOL,
    IN FullTextMode INT,
    IN SearchProductTags BOOL,
    OUT SpecAttributes INT)
BEGIN
    DECLARE vAgainst LONGTEXT;

    -- sub-categories of the category (all levels), each with the categories of its own subtree
    IF CategoryId > 0 THEN
        INSERT INTO sf_tree (TopId, CategoryId)
        WITH RECURSIVE sub AS (
            SELECT c.Id FROM Category c WHERE c.ParentCategoryId = CategoryId AND c.Published = 1 AND c.Deleted = 0
            UNION
            SELECT c.Id FROM Category c JOIN sub s ON c.ParentCategoryId = s.Id WHERE c.Published = 1 AND c.Deleted = 0),
        closure AS (
            SELECT s.Id AS TopId, s.Id AS CatId FROM sub s
            UNION
            SELECT cl.TopId, c.Id FROM Category c JOIN closure cl ON c.ParentCategoryId = cl.CatId WHERE c.Published = 1 AND c.Deleted = 0)
        SELECT cl.TopId, cl.CatId FROM closure cl;
        INSERT INTO sf_cat (Id) SELECT CategoryId UNION SELECT t.TopId FROM sf_tree t WHERE ShowProductsFromSubcategories;
    END IF;

    -- specification options of the page (any option of an attribute, every attribute)
    INSERT INTO sf_spec (OptionId, AttributeId)
    SELECT o.Id, o.SpecificationAttributeId FROM SpecificationAttributeOption o WHERE FIND_IN_SET(o.Id, SpecificationAttributeOptionIds);
    SELECT COUNT(DISTINCT s.AttributeId) INTO SpecAttributes FROM sf_spec s;

    -- keywords
    IF Keywords <> '' AND UseFullTextSearch THEN
        SET vAgainst = TRIM(REGEXP_REPLACE(Keywords, '[-+<>()~*"@[:space:]]+', ' '));
        -- all words: each word of 3 or more letters is required (shorter words are not in the InnoDB full-text index)
        SET vAgainst = CASE FullTextMode WHEN 0 THEN CONCAT('"', vAgainst, '"')
            WHEN 10 THEN REGEXP_REPLACE(vAgainst, '([^ ]{3,})', '+\\1') ELSE vAgainst END;
        INSERT INTO sf_kw (ProductId)
        SELECT p.Id FROM Product p
        WHERE MATCH (p.Name, p.ShortDescription, p.FullDescription) AGAINST (vAgainst IN BOOLEAN MODE)
            OR LOCATE(Keywords, p.Sku) > 0
            OR (SearchProductTags AND EXISTS (SELECT 1 FROM ProductProductTagMapping ptm JOIN ProductTag pt ON pt.Id = ptm.ProductTagId
                WHERE ptm.ProductId = p.Id AND LOCATE(Keywords, pt.Name) > 0));
    ELSEIF Keywords <> '' THEN
        INSERT INTO sf_kw (ProductId)
        SELECT p.Id FROM Product p
        WHERE LOCATE(Keywords, p.Name) > 0 OR LOCATE(Keywords, p.Sku) > 0
            OR (SearchDescriptions AND (LOCATE(Keywords, p.ShortDescription) > 0 OR LOCATE(Keywords, p.FullDescription) > 0))
            OR (SearchProductTags AND EXISTS (SELECT 1 FROM ProductProductTagMapping ptm JOIN ProductTag pt ON pt.Id = ptm.ProductTagId
                WHERE ptm.ProductId = p.Id AND LOCATE(Keywords, pt.Name) > 0));
    END IF;
END
GO

DROP PROCEDURE IF EXISTS SpeedFiltersLoadProducts
GO

CREATE PROCEDURE SpeedFiltersLoadProducts(
    IN CategoryId INT,
    IN ManufacturerIds LONGTEXT,
    IN SubCategoriesIds LONGTEXT,
    IN VendorIds LONGTEXT,
    IN SpecificationAttributeOptionIds LONGTEXT,
    IN StoreId INT,
    IN LanguageId INT,
    IN AllowedCustomerRoleIds LONGTEXT,
    IN ShowProductsFromSubcategories BOOL,
    IN ShowHidden BOOL,
    IN PrepareSpecificationAttributes BOOL,
    IN PageIndex INT,
    IN PageSize INT,
    IN FeaturedProducts BOOL,
    IN Keywords LONGTEXT,
    IN SearchDescriptions BOOL,
    IN UseFullTextSearch BOOL,
    IN FullTextMode INT,
    IN PriceMin DECIMAL(18,4),
    IN PriceMax DECIMAL(18,4),
    IN OrderBy INT,
    IN HideUnstockProducts BOOL,
    IN FiltersSpecifications LONGTEXT,
    IN FiltersAttributes LONGTEXT,
    IN EnablePriceRangeFilter BOOL,
    IN EnableSpecificationsFilter BOOL,
    IN EnableAttributesFilter BOOL,
    IN EnableManufacturersFilter BOOL,
    IN EnableVendorsFilter BOOL,
    IN EnableSubCategoriesFilter BOOL,
    IN EnableFilterForEachLevelSubCategory BOOL,
    IN FiltersConditionSpecifications BOOL,
    IN FiltersConditionAttributes BOOL,
    IN FiltersConditionBetweenBlocks BOOL,
    IN SearchProductTags BOOL)
BEGIN
    DECLARE vSpecAttributes INT DEFAULT 0;
    DECLARE vBlocks INT DEFAULT 0;
    DECLARE vTotal INT DEFAULT 0;
    DECLARE vOffset BIGINT DEFAULT 0;
    DECLARE vManufacturerId INT DEFAULT 0;
    DECLARE vSpecIds, vAttributeIds, vManufacturerIds, vSubCategoryIds, vVendorIds LONGTEXT;

    SET CategoryId = IFNULL(CategoryId, 0), StoreId = IFNULL(StoreId, 0), LanguageId = IFNULL(LanguageId, 0),
        ManufacturerIds = REPLACE(IFNULL(ManufacturerIds, ''), ' ', ''),
        SubCategoriesIds = REPLACE(IFNULL(SubCategoriesIds, ''), ' ', ''),
        VendorIds = REPLACE(IFNULL(VendorIds, ''), ' ', ''),
        SpecificationAttributeOptionIds = REPLACE(IFNULL(SpecificationAttributeOptionIds, ''), ' ', ''),
        AllowedCustomerRoleIds = REPLACE(IFNULL(AllowedCustomerRoleIds, ''), ' ', ''),
        FiltersSpecifications = REPLACE(IFNULL(FiltersSpecifications, ''), ' ', ''),
        FiltersAttributes = REPLACE(IFNULL(FiltersAttributes, ''), ' ', ''),
        Keywords = TRIM(IFNULL(Keywords, '')),
        ShowProductsFromSubcategories = IFNULL(ShowProductsFromSubcategories, 0),
        PrepareSpecificationAttributes = IFNULL(PrepareSpecificationAttributes, 0),
        SearchDescriptions = IFNULL(SearchDescriptions, 0), SearchProductTags = IFNULL(SearchProductTags, 0),
        UseFullTextSearch = IFNULL(UseFullTextSearch, 0), HideUnstockProducts = IFNULL(HideUnstockProducts, 0),
        EnableSpecificationsFilter = IFNULL(EnableSpecificationsFilter, 0), EnableAttributesFilter = IFNULL(EnableAttributesFilter, 0),
        EnableManufacturersFilter = IFNULL(EnableManufacturersFilter, 0), EnableVendorsFilter = IFNULL(EnableVendorsFilter, 0),
        EnableSubCategoriesFilter = IFNULL(EnableSubCategoriesFilter, 0),
        EnableFilterForEachLevelSubCategory = IFNULL(EnableFilterForEachLevelSubCategory, 0),
        FiltersConditionSpecifications = IFNULL(FiltersConditionSpecifications, 0),
        FiltersConditionAttributes = IFNULL(FiltersConditionAttributes, 0),
        FiltersConditionBetweenBlocks = IFNULL(FiltersConditionBetweenBlocks, 0),
        PageIndex = GREATEST(IFNULL(PageIndex, 0), 0), PageSize = GREATEST(IFNULL(PageSize, 0), 0), OrderBy = IFNULL(OrderBy, 0);

    DROP TEMPORARY TABLE IF EXISTS sf_tree, sf_cat, sf_sub, sf_spec, sf_kw, sf_match, sf_sel, sf_blk, sf_hit, sf_page;
    CREATE TEMPORARY TABLE sf_tree (TopId INT NOT NULL, CategoryId INT NOT NULL, PRIMARY KEY (TopId, CategoryId));
    CREATE TEMPORARY TABLE sf_cat (Id INT PRIMARY KEY);
    CREATE TEMPORARY TABLE sf_sub (Id INT PRIMARY KEY);
    CREATE TEMPORARY TABLE sf_spec (OptionId INT PRIMARY KEY, AttributeId INT NOT NULL);
    CREATE TEMPORARY TABLE sf_kw (ProductId INT PRIMARY KEY);
    CREATE TEMPORARY TABLE sf_match (ProductId INT PRIMARY KEY);
    CREATE TEMPORARY TABLE sf_sel (Kind CHAR(1) NOT NULL, BlockId INT NOT NULL, OptionId INT NOT NULL, OptionName VARCHAR(400));
    CREATE TEMPORARY TABLE sf_blk (Kind CHAR(1) NOT NULL, BlockId INT NOT NULL, Size INT NOT NULL, PRIMARY KEY (Kind, BlockId));
    CREATE TEMPORARY TABLE sf_hit (ProductId INT NOT NULL, Kind CHAR(1) NOT NULL, BlockId INT NOT NULL, Hits INT NOT NULL, KEY (ProductId));
    CREATE TEMPORARY TABLE sf_page (Pos INT AUTO_INCREMENT PRIMARY KEY, ProductId INT NOT NULL);

    -- the page's categories, specification options and keyword matches
    CALL SpeedFiltersPrepareContext(CategoryId, ShowProductsFromSubcategories, SpecificationAttributeOptionIds,
        Keywords, SearchDescriptions, UseFullTextSearch, FullTextMode, SearchProductTags, vSpecAttributes);

    -- selected sub-categories with their descendants
    IF SubCategoriesIds <> '' THEN
        INSERT INTO sf_sub (Id)
        WITH RECURSIVE sub AS (
            SELECT c.Id FROM Category c WHERE FIND_IN_SET(c.Id, SubCategoriesIds)
            UNION
            SELECT c.Id FROM Category c JOIN sub s ON c.ParentCategoryId = s.Id WHERE c.Published = 1 AND c.Deleted = 0)
        SELECT s.Id FROM sub s;
    END IF;

    -- products of the page context that pass the price, manufacturer, vendor and sub-category filters
    INSERT INTO sf_match (ProductId)
    SELECT p.Id FROM Product p
    WHERE p.Published = 1 AND p.Deleted = 0 AND p.VisibleIndividually = 1
        AND (StoreId = 0 OR p.LimitedToStores = 0 OR EXISTS (SELECT 1 FROM StoreMapping sm
            WHERE sm.EntityName = 'Product' AND sm.EntityId = p.Id AND sm.StoreId = StoreId))
        AND (AllowedCustomerRoleIds = '' OR p.SubjectToAcl = 0 OR EXISTS (SELECT 1 FROM AclRecord a
            WHERE a.EntityName = 'Product' AND a.EntityId = p.Id AND FIND_IN_SET(a.CustomerRoleId, AllowedCustomerRoleIds)))
        AND (CategoryId = 0 OR EXISTS (SELECT 1 FROM ProductCategory pc JOIN sf_cat c ON c.Id = pc.CategoryId
            WHERE pc.ProductId = p.Id AND (IFNULL(FeaturedProducts, 1) OR pc.IsFeaturedProduct = 0)))
        AND (ManufacturerIds = '' OR EXISTS (SELECT 1 FROM ProductManufacturer pm
            WHERE pm.ProductId = p.Id AND FIND_IN_SET(pm.ManufacturerId, ManufacturerIds)
                AND (CategoryId > 0 OR IFNULL(FeaturedProducts, 1) OR pm.IsFeaturedProduct = 0)))
        AND (VendorIds = '' OR FIND_IN_SET(p.VendorId, VendorIds))
        AND (SubCategoriesIds = '' OR EXISTS (SELECT 1 FROM ProductCategory pc JOIN sf_sub s ON s.Id = pc.CategoryId WHERE pc.ProductId = p.Id))
        AND (vSpecAttributes = 0 OR vSpecAttributes = (SELECT COUNT(DISTINCT s.AttributeId) FROM ProductSpecificationAttribute psa
            JOIN sf_spec s ON s.OptionId = psa.SpecificationAttributeOptionId WHERE psa.ProductId = p.Id AND psa.AllowFiltering = 1))
        AND (Keywords = '' OR EXISTS (SELECT 1 FROM sf_kw k WHERE k.ProductId = p.Id))
        AND (NOT HideUnstockProducts OR p.ManageInventoryMethodId <> 1 OR p.StockQuantity > 0)
        AND (PriceMin IS NULL OR p.Price >= PriceMin)
        AND (PriceMax IS NULL OR p.Price <= PriceMax);

    -- selected specification and attribute filters (S = specification block, A = attribute block)
    INSERT INTO sf_sel (Kind, BlockId, OptionId, OptionName)
    SELECT 'S', o.SpecificationAttributeId, o.Id, o.Name FROM SpecificationAttributeOption o
    WHERE FIND_IN_SET(CONCAT(o.SpecificationAttributeId, ';', o.Id), FiltersSpecifications);
    INSERT INTO sf_sel (Kind, BlockId, OptionId, OptionName)
    SELECT 'A', pam.ProductAttributeId, pav.Id, pav.Name FROM ProductAttributeValue pav
    JOIN ProductAttributeMapping pam ON pam.Id = pav.ProductAttributeMappingId
    WHERE FIND_IN_SET(CONCAT(pam.ProductAttributeId, ';', pav.Id), FiltersAttributes);
    INSERT INTO sf_blk (Kind, BlockId, Size) SELECT s.Kind, s.BlockId, COUNT(*) FROM sf_sel s GROUP BY s.Kind, s.BlockId;
    SELECT COUNT(*) INTO vBlocks FROM sf_blk;

    IF vBlocks > 0 THEN
        INSERT INTO sf_hit (ProductId, Kind, BlockId, Hits)
        SELECT m.ProductId, s.Kind, s.BlockId, COUNT(DISTINCT s.OptionId) FROM sf_match m JOIN sf_sel s
        WHERE (s.Kind = 'S' AND EXISTS (SELECT 1 FROM ProductSpecificationAttribute psa WHERE psa.ProductId = m.ProductId
                AND psa.SpecificationAttributeOptionId = s.OptionId AND psa.AllowFiltering = 1))
            OR (s.Kind = 'A' AND EXISTS (SELECT 1 FROM ProductAttributeMapping pam
                JOIN ProductAttributeValue pav ON pav.ProductAttributeMappingId = pam.Id
                WHERE pam.ProductId = m.ProductId AND pam.ProductAttributeId = s.BlockId AND pav.Name = s.OptionName))
        GROUP BY m.ProductId, s.Kind, s.BlockId;
        DELETE FROM sf_match WHERE IF(FiltersConditionBetweenBlocks, vBlocks, 1) > (SELECT COUNT(*) FROM sf_hit h
            JOIN sf_blk b ON b.Kind = h.Kind AND b.BlockId = h.BlockId
            WHERE h.ProductId = sf_match.ProductId
                AND h.Hits >= IF(IF(h.Kind = 'S', FiltersConditionSpecifications, FiltersConditionAttributes), b.Size, 1));
    END IF;

    -- the page
    SELECT COUNT(*) INTO vTotal FROM sf_match;
    SET vOffset = PageIndex * PageSize;
    IF CategoryId = 0 AND ManufacturerIds REGEXP '^[0-9]+$' THEN
        SET vManufacturerId = CAST(ManufacturerIds AS INT);
    END IF;
    INSERT INTO sf_page (ProductId)
    SELECT p.Id FROM sf_match m JOIN Product p ON p.Id = m.ProductId
    ORDER BY
        CASE WHEN OrderBy = 0 AND CategoryId > 0 THEN (SELECT MIN(pc.DisplayOrder) FROM ProductCategory pc
                JOIN sf_cat c ON c.Id = pc.CategoryId WHERE pc.ProductId = p.Id)
            WHEN OrderBy = 0 AND vManufacturerId > 0 THEN (SELECT MIN(pm.DisplayOrder) FROM ProductManufacturer pm
                WHERE pm.ProductId = p.Id AND pm.ManufacturerId = vManufacturerId) END,
        CASE WHEN OrderBy = 5 THEN p.Name END,
        CASE WHEN OrderBy = 6 THEN p.Name END DESC,
        CASE WHEN OrderBy = 10 THEN p.Price END,
        CASE WHEN OrderBy = 11 THEN p.Price END DESC,
        CASE WHEN OrderBy = 15 THEN p.CreatedOnUtc END DESC,
        p.Id
    LIMIT vOffset, PageSize;

    -- filterable ids among all matching products
    SELECT GROUP_CONCAT(DISTINCT psa.SpecificationAttributeOptionId ORDER BY psa.SpecificationAttributeOptionId) INTO vSpecIds
    FROM sf_match m JOIN ProductSpecificationAttribute psa ON psa.ProductId = m.ProductId
    WHERE EnableSpecificationsFilter AND psa.AllowFiltering = 1;

    SELECT GROUP_CONCAT(v.Id ORDER BY v.Id) INTO vAttributeIds
    FROM (SELECT pam.ProductAttributeId, pav.Name, MIN(pav.Id) AS Id FROM ProductAttributeValue pav
        JOIN ProductAttributeMapping pam ON pam.Id = pav.ProductAttributeMappingId GROUP BY pam.ProductAttributeId, pav.Name) v
    WHERE EnableAttributesFilter AND EXISTS (SELECT 1 FROM sf_match m
        JOIN ProductAttributeMapping pam ON pam.ProductId = m.ProductId
        JOIN ProductAttributeValue pav ON pav.ProductAttributeMappingId = pam.Id
        WHERE pam.ProductAttributeId = v.ProductAttributeId AND pav.Name = v.Name);

    SELECT GROUP_CONCAT(DISTINCT pm.ManufacturerId ORDER BY pm.ManufacturerId) INTO vManufacturerIds
    FROM sf_match m JOIN ProductManufacturer pm ON pm.ProductId = m.ProductId
    WHERE EnableManufacturersFilter;

    SELECT GROUP_CONCAT(DISTINCT t.TopId ORDER BY t.TopId) INTO vSubCategoryIds
    FROM sf_tree t JOIN Category c ON c.Id = t.TopId
    JOIN ProductCategory pc ON pc.CategoryId = t.CategoryId
    JOIN sf_match m ON m.ProductId = pc.ProductId
    WHERE EnableSubCategoriesFilter AND (EnableFilterForEachLevelSubCategory OR c.ParentCategoryId = CategoryId);

    SELECT GROUP_CONCAT(DISTINCT p.VendorId ORDER BY p.VendorId) INTO vVendorIds
    FROM sf_match m JOIN Product p ON p.Id = m.ProductId
    WHERE EnableVendorsFilter AND p.VendorId > 0;

    -- result sets
    SELECT p.* FROM sf_page pg JOIN Product p ON p.Id = pg.ProductId ORDER BY pg.Pos;

    SELECT p.* FROM sf_page pg JOIN Product p ON p.ParentGroupedProductId = pg.ProductId
    WHERE p.Published = 1 AND p.Deleted = 0
    ORDER BY pg.Pos, p.DisplayOrder, p.Id;

    SELECT vTotal AS Total,
        vSpecIds AS FilterableSpecificationAttributeOptionIds,
        vAttributeIds AS FilterableProductAttributeOptionIds,
        vManufacturerIds AS FilterableManufacturerIds,
        vSubCategoryIds AS FilterableSubCategoryIds,
        vVendorIds AS FilterableVendorIds;

    SELECT pg.ProductId,
        (SELECT u.Slug FROM UrlRecord u WHERE u.EntityName = 'Product' AND u.EntityId = pg.ProductId AND u.IsActive = 1
            AND u.LanguageId IN (LanguageId, 0) ORDER BY u.LanguageId = 0, u.Id DESC LIMIT 1) AS SeName
    FROM sf_page pg ORDER BY pg.Pos;

    SELECT psa.ProductId,
        sa.Id AS SpecificationAttributeId,
        IFNULL((SELECT lp.LocaleValue FROM LocalizedProperty lp WHERE lp.LocaleKeyGroup = 'SpecificationAttribute' AND lp.LocaleKey = 'Name'
            AND lp.EntityId = sa.Id AND lp.LanguageId = LanguageId AND lp.LocaleValue <> '' LIMIT 1), sa.Name) AS SpecificationAttributeName,
        o.Id AS SpecificationAttributeOptionId,
        IFNULL((SELECT lp.LocaleValue FROM LocalizedProperty lp WHERE lp.LocaleKeyGroup = 'SpecificationAttributeOption' AND lp.LocaleKey = 'Name'
            AND lp.EntityId = o.Id AND lp.LanguageId = LanguageId AND lp.LocaleValue <> '' LIMIT 1), o.Name) AS SpecificationAttributeOptionName,
        psa.DisplayOrder
    FROM sf_page pg
    JOIN ProductSpecificationAttribute psa ON psa.ProductId = pg.ProductId
    JOIN SpecificationAttributeOption o ON o.Id = psa.SpecificationAttributeOptionId
    JOIN SpecificationAttribute sa ON sa.Id = o.SpecificationAttributeId
    WHERE PrepareSpecificationAttributes AND psa.ShowOnProductPage = 1
    ORDER BY pg.Pos, psa.DisplayOrder, sa.DisplayOrder, o.DisplayOrder;
END
GO

DROP PROCEDURE IF EXISTS SpeedFiltersLoadFilters
GO

CREATE PROCEDURE SpeedFiltersLoadFilters(
    IN CategoryId INT,
    IN ManufacturerId INT,
    IN VendorId INT,
    IN SpecificationAttributeOptionIds LONGTEXT,
    IN StoreId INT,
    IN LanguageId INT,
    IN ShowProductsFromSubcategories BOOL,
    IN AllowedCustomerRoleIds LONGTEXT,
    IN EnablePriceRangeFilter BOOL,
    IN EnableSpecificationsFilter BOOL,
    IN EnableAttributesFilter BOOL,
    IN EnableManufacturersFilter BOOL,
    IN EnableSubCategoriesFilter BOOL,
    IN EnableFilterForEachLevelSubCategory BOOL,
    IN EnableVendorsFilter BOOL,
    IN Keywords LONGTEXT,
    IN SearchDescriptions BOOL,
    IN UseFullTextSearch BOOL,
    IN FullTextMode INT,
    IN PriceMin DECIMAL(18,4),
    IN PriceMax DECIMAL(18,4),
    IN SearchProductTags BOOL)
BEGIN
    DECLARE vSpecAttributes INT DEFAULT 0;

    SET CategoryId = IFNULL(CategoryId, 0), ManufacturerId = IFNULL(ManufacturerId, 0), VendorId = IFNULL(VendorId, 0),
        StoreId = IFNULL(StoreId, 0), LanguageId = IFNULL(LanguageId, 0),
        SpecificationAttributeOptionIds = REPLACE(IFNULL(SpecificationAttributeOptionIds, ''), ' ', ''),
        AllowedCustomerRoleIds = REPLACE(IFNULL(AllowedCustomerRoleIds, ''), ' ', ''),
        Keywords = TRIM(IFNULL(Keywords, '')),
        ShowProductsFromSubcategories = IFNULL(ShowProductsFromSubcategories, 0),
        SearchDescriptions = IFNULL(SearchDescriptions, 0), SearchProductTags = IFNULL(SearchProductTags, 0),
        UseFullTextSearch = IFNULL(UseFullTextSearch, 0),
        EnablePriceRangeFilter = IFNULL(EnablePriceRangeFilter, 0),
        EnableSpecificationsFilter = IFNULL(EnableSpecificationsFilter, 0), EnableAttributesFilter = IFNULL(EnableAttributesFilter, 0),
        EnableManufacturersFilter = IFNULL(EnableManufacturersFilter, 0), EnableVendorsFilter = IFNULL(EnableVendorsFilter, 0),
        EnableSubCategoriesFilter = IFNULL(EnableSubCategoriesFilter, 0),
        EnableFilterForEachLevelSubCategory = IFNULL(EnableFilterForEachLevelSubCategory, 0);

    DROP TEMPORARY TABLE IF EXISTS sf_tree, sf_cat, sf_spec, sf_kw, sf_base;
    CREATE TEMPORARY TABLE sf_tree (TopId INT NOT NULL, CategoryId INT NOT NULL, PRIMARY KEY (TopId, CategoryId));
    CREATE TEMPORARY TABLE sf_cat (Id INT PRIMARY KEY);
    CREATE TEMPORARY TABLE sf_spec (OptionId INT PRIMARY KEY, AttributeId INT NOT NULL);
    CREATE TEMPORARY TABLE sf_kw (ProductId INT PRIMARY KEY);
    CREATE TEMPORARY TABLE sf_base (ProductId INT PRIMARY KEY);

    -- the page's categories, specification options and keyword matches
    CALL SpeedFiltersPrepareContext(CategoryId, ShowProductsFromSubcategories, SpecificationAttributeOptionIds,
        Keywords, SearchDescriptions, UseFullTextSearch, FullTextMode, SearchProductTags, vSpecAttributes);

    -- base products of the page
    INSERT INTO sf_base (ProductId)
    SELECT p.Id FROM Product p
    WHERE p.Published = 1 AND p.Deleted = 0 AND p.VisibleIndividually = 1
        AND (StoreId = 0 OR p.LimitedToStores = 0 OR EXISTS (SELECT 1 FROM StoreMapping sm
            WHERE sm.EntityName = 'Product' AND sm.EntityId = p.Id AND sm.StoreId = StoreId))
        AND (AllowedCustomerRoleIds = '' OR p.SubjectToAcl = 0 OR EXISTS (SELECT 1 FROM AclRecord a
            WHERE a.EntityName = 'Product' AND a.EntityId = p.Id AND FIND_IN_SET(a.CustomerRoleId, AllowedCustomerRoleIds)))
        AND (CategoryId = 0 OR EXISTS (SELECT 1 FROM ProductCategory pc JOIN sf_cat c ON c.Id = pc.CategoryId WHERE pc.ProductId = p.Id))
        AND (ManufacturerId = 0 OR EXISTS (SELECT 1 FROM ProductManufacturer pm WHERE pm.ProductId = p.Id AND pm.ManufacturerId = ManufacturerId))
        AND (VendorId = 0 OR p.VendorId = VendorId)
        AND (vSpecAttributes = 0 OR vSpecAttributes = (SELECT COUNT(DISTINCT s.AttributeId) FROM ProductSpecificationAttribute psa
            JOIN sf_spec s ON s.OptionId = psa.SpecificationAttributeOptionId WHERE psa.ProductId = p.Id AND psa.AllowFiltering = 1))
        AND (Keywords = '' OR EXISTS (SELECT 1 FROM sf_kw k WHERE k.ProductId = p.Id))
        AND (PriceMin IS NULL OR p.Price >= PriceMin)
        AND (PriceMax IS NULL OR p.Price <= PriceMax);

    -- result sets
    SELECT IFNULL(MIN(p.Price), 0) AS PriceMin, IFNULL(MAX(p.Price), 0) AS PriceMax
    FROM sf_base b JOIN Product p ON p.Id = b.ProductId
    WHERE EnablePriceRangeFilter;

    SELECT sa.Id,
        IFNULL((SELECT lp.LocaleValue FROM LocalizedProperty lp WHERE lp.LocaleKeyGroup = 'SpecificationAttribute' AND lp.LocaleKey = 'Name'
            AND lp.EntityId = sa.Id AND lp.LanguageId = LanguageId AND lp.LocaleValue <> '' LIMIT 1), sa.Name) AS Name,
        sa.DisplayOrder
    FROM SpecificationAttribute sa
    WHERE EnableSpecificationsFilter AND sa.Id IN (SELECT o.SpecificationAttributeId FROM sf_base b
        JOIN ProductSpecificationAttribute psa ON psa.ProductId = b.ProductId
        JOIN SpecificationAttributeOption o ON o.Id = psa.SpecificationAttributeOptionId
        WHERE psa.AllowFiltering = 1)
    ORDER BY sa.DisplayOrder, Name;

    SELECT o.Id, o.SpecificationAttributeId,
        IFNULL((SELECT lp.LocaleValue FROM LocalizedProperty lp WHERE lp.LocaleKeyGroup = 'SpecificationAttributeOption' AND lp.LocaleKey = 'Name'
            AND lp.EntityId = o.Id AND lp.LanguageId = LanguageId AND lp.LocaleValue <> '' LIMIT 1), o.Name) AS Name,
        o.ColorSquaresRgb, o.DisplayOrder
    FROM SpecificationAttributeOption o
    WHERE EnableSpecificationsFilter AND o.Id IN (SELECT psa.SpecificationAttributeOptionId FROM sf_base b
        JOIN ProductSpecificationAttribute psa ON psa.ProductId = b.ProductId
        WHERE psa.AllowFiltering = 1)
    ORDER BY o.DisplayOrder, Name;

    SELECT pa.Id,
        IFNULL((SELECT lp.LocaleValue FROM LocalizedProperty lp WHERE lp.LocaleKeyGroup = 'ProductAttribute' AND lp.LocaleKey = 'Name'
            AND lp.EntityId = pa.Id AND lp.LanguageId = LanguageId AND lp.LocaleValue <> '' LIMIT 1), pa.Name) AS Name
    FROM ProductAttribute pa
    WHERE EnableAttributesFilter AND pa.Id IN (SELECT pam.ProductAttributeId FROM sf_base b
        JOIN ProductAttributeMapping pam ON pam.ProductId = b.ProductId
        JOIN ProductAttributeValue pav ON pav.ProductAttributeMappingId = pam.Id)
    ORDER BY Name;

    SELECT v.Id, v.ProductAttributeId,
        IFNULL((SELECT lp.LocaleValue FROM LocalizedProperty lp WHERE lp.LocaleKeyGroup = 'ProductAttributeValue' AND lp.LocaleKey = 'Name'
            AND lp.EntityId = v.Id AND lp.LanguageId = LanguageId AND lp.LocaleValue <> '' LIMIT 1), v.Name) AS Name
    FROM (SELECT pam.ProductAttributeId, pav.Name, MIN(pav.Id) AS Id, MIN(pav.DisplayOrder) AS DisplayOrder FROM ProductAttributeValue pav
        JOIN ProductAttributeMapping pam ON pam.Id = pav.ProductAttributeMappingId GROUP BY pam.ProductAttributeId, pav.Name) v
    WHERE EnableAttributesFilter AND EXISTS (SELECT 1 FROM sf_base b
        JOIN ProductAttributeMapping pam ON pam.ProductId = b.ProductId
        JOIN ProductAttributeValue pav ON pav.ProductAttributeMappingId = pam.Id
        WHERE pam.ProductAttributeId = v.ProductAttributeId AND pav.Name = v.Name)
    ORDER BY v.ProductAttributeId, v.DisplayOrder, Name;

    SELECT m.Id,
        IFNULL((SELECT lp.LocaleValue FROM LocalizedProperty lp WHERE lp.LocaleKeyGroup = 'Manufacturer' AND lp.LocaleKey = 'Name'
            AND lp.EntityId = m.Id AND lp.LanguageId = LanguageId AND lp.LocaleValue <> '' LIMIT 1), m.Name) AS Name
    FROM Manufacturer m
    WHERE EnableManufacturersFilter AND m.Published = 1 AND m.Deleted = 0 AND m.Id IN (SELECT pm.ManufacturerId FROM sf_base b
        JOIN ProductManufacturer pm ON pm.ProductId = b.ProductId)
    ORDER BY m.DisplayOrder, Name;

    SELECT c.Id,
        IFNULL((SELECT lp.LocaleValue FROM LocalizedProperty lp WHERE lp.LocaleKeyGroup = 'Category' AND lp.LocaleKey = 'Name'
            AND lp.EntityId = c.Id AND lp.LanguageId = LanguageId AND lp.LocaleValue <> '' LIMIT 1), c.Name) AS Name,
        c.DisplayOrder, c.ParentCategoryId
    FROM Category c
    WHERE EnableSubCategoriesFilter AND (EnableFilterForEachLevelSubCategory OR c.ParentCategoryId = CategoryId)
        AND c.Id IN (SELECT t.TopId FROM sf_tree t
            JOIN ProductCategory pc ON pc.CategoryId = t.CategoryId
            JOIN sf_base b ON b.ProductId = pc.ProductId)
    ORDER BY c.DisplayOrder, Name;

    SELECT v.Id,
        IFNULL((SELECT lp.LocaleValue FROM LocalizedProperty lp WHERE lp.LocaleKeyGroup = 'Vendor' AND lp.LocaleKey = 'Name'
            AND lp.EntityId = v.Id AND lp.LanguageId = LanguageId AND lp.LocaleValue <> '' LIMIT 1), v.Name) AS Name
    FROM Vendor v
    WHERE EnableVendorsFilter AND v.Active = 1 AND v.Deleted = 0 AND v.Id IN (SELECT p.VendorId FROM sf_base b
        JOIN Product p ON p.Id = b.ProductId)
    ORDER BY v.DisplayOrder, Name;
END
GO

DROP PROCEDURE IF EXISTS SpeedFiltersAuthorize
GO

CREATE PROCEDURE SpeedFiltersAuthorize(
    IN CategoryId INT,
    IN ManufacturerId INT,
    IN VendorId INT,
    IN StoreId INT,
    IN AllowedCustomerRoleIds LONGTEXT)
BEGIN
    SET CategoryId = IFNULL(CategoryId, 0), ManufacturerId = IFNULL(ManufacturerId, 0), VendorId = IFNULL(VendorId, 0),
        StoreId = IFNULL(StoreId, 0), AllowedCustomerRoleIds = REPLACE(IFNULL(AllowedCustomerRoleIds, ''), ' ', '');

    SELECT (CategoryId = 0 OR EXISTS (SELECT 1 FROM Category c
            WHERE c.Id = CategoryId AND c.Published = 1 AND c.Deleted = 0
                AND (StoreId = 0 OR c.LimitedToStores = 0 OR EXISTS (SELECT 1 FROM StoreMapping sm
                    WHERE sm.EntityName = 'Category' AND sm.EntityId = c.Id AND sm.StoreId = StoreId))
                AND (AllowedCustomerRoleIds = '' OR c.SubjectToAcl = 0 OR EXISTS (SELECT 1 FROM AclRecord a
                    WHERE a.EntityName = 'Category' AND a.EntityId = c.Id AND FIND_IN_SET(a.CustomerRoleId, AllowedCustomerRoleIds)))))
        AND (ManufacturerId = 0 OR EXISTS (SELECT 1 FROM Manufacturer m
            WHERE m.Id = ManufacturerId AND m.Published = 1 AND m.Deleted = 0
                AND (StoreId = 0 OR m.LimitedToStores = 0 OR EXISTS (SELECT 1 FROM StoreMapping sm
                    WHERE sm.EntityName = 'Manufacturer' AND sm.EntityId = m.Id AND sm.StoreId = StoreId))
                AND (AllowedCustomerRoleIds = '' OR m.SubjectToAcl = 0 OR EXISTS (SELECT 1 FROM AclRecord a
                    WHERE a.EntityName = 'Manufacturer' AND a.EntityId = m.Id AND FIND_IN_SET(a.CustomerRoleId, AllowedCustomerRoleIds)))))
        AND (VendorId = 0 OR EXISTS (SELECT 1 FROM Vendor v WHERE v.Id = VendorId AND v.Active = 1 AND v.Deleted = 0))
        AS IsAuthorized;
END
GO

DROP PROCEDURE IF EXISTS SpeedFiltersGetMissingFullTextIndexes
GO

CREATE PROCEDURE SpeedFiltersGetMissingFullTextIndexes()
BEGIN
    SELECT c.ColumnName
    FROM (SELECT 'Name' AS ColumnName UNION ALL SELECT 'ShortDescription' UNION ALL SELECT 'FullDescription') c
    WHERE NOT EXISTS (SELECT 1 FROM information_schema.STATISTICS s
        WHERE s.TABLE_SCHEMA = DATABASE() AND s.TABLE_NAME = 'Product' AND s.INDEX_TYPE = 'FULLTEXT'
            AND s.COLUMN_NAME = c.ColumnName);
END
GO
