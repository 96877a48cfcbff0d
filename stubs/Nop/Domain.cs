// Stand-ins for the host's Nop.Core.Domain types: the properties that the plug-in reads. Entities map by
// name to the tables and columns of the stand-in database (stubs/sql/schema.sql).
using LinqToDB.Mapping;
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Localization
{
    /// <summary>An entity with properties that have values per language</summary>
    public interface ILocalizedEntity
    {
    }

    public class Language : BaseEntity
    {
        public string Name { get; set; }
        public string LanguageCulture { get; set; }
    }

    public class LocaleStringResource : BaseEntity
    {
        public int LanguageId { get; set; }
        public string ResourceName { get; set; }
        public string ResourceValue { get; set; }
    }

    public class LocalizedProperty : BaseEntity
    {
        public int EntityId { get; set; }
        public int LanguageId { get; set; }
        public string LocaleKeyGroup { get; set; }
        public string LocaleKey { get; set; }
        public string LocaleValue { get; set; }
    }
}

namespace Nop.Core.Domain.Seo
{
    /// <summary>An entity with a search-engine name</summary>
    public interface ISlugSupported
    {
    }

    public class UrlRecord : BaseEntity
    {
        public int EntityId { get; set; }
        public string EntityName { get; set; }
        public string Slug { get; set; }
        public bool IsActive { get; set; }
        public int LanguageId { get; set; }
    }
}

namespace Nop.Core.Domain.Catalog
{
    using Nop.Core.Domain.Localization;
    using Nop.Core.Domain.Seo;

    public enum ProductType
    {
        SimpleProduct = 5,
        GroupedProduct = 10
    }

    public enum ProductSortingEnum
    {
        Position = 0,
        NameAsc = 5,
        NameDesc = 6,
        PriceAsc = 10,
        PriceDesc = 11,
        CreatedOn = 15
    }

    public class Product : BaseEntity, ILocalizedEntity, ISlugSupported
    {
        public int ProductTypeId { get; set; }
        [NotColumn]
        public ProductType ProductType { get => (ProductType)ProductTypeId; set => ProductTypeId = (int)value; }
        public int ParentGroupedProductId { get; set; }
        public bool VisibleIndividually { get; set; }
        public string Name { get; set; }
        public string ShortDescription { get; set; }
        public string FullDescription { get; set; }
        public string Sku { get; set; }
        public int VendorId { get; set; }
        public bool AllowCustomerReviews { get; set; }
        public int ApprovedRatingSum { get; set; }
        public int ApprovedTotalReviews { get; set; }
        public bool SubjectToAcl { get; set; }
        public bool LimitedToStores { get; set; }
        public bool IsShipEnabled { get; set; }
        public bool IsFreeShipping { get; set; }
        public bool IsRental { get; set; }
        public int ManageInventoryMethodId { get; set; }
        public int StockQuantity { get; set; }
        public bool DisableBuyButton { get; set; }
        public bool DisableWishlistButton { get; set; }
        public bool AvailableForPreOrder { get; set; }
        public DateTime? PreOrderAvailabilityStartDateTimeUtc { get; set; }
        public bool CallForPrice { get; set; }
        public decimal Price { get; set; }
        public decimal OldPrice { get; set; }
        public bool CustomerEntersPrice { get; set; }
        public bool MarkAsNew { get; set; }
        public DateTime? MarkAsNewStartDateTimeUtc { get; set; }
        public DateTime? MarkAsNewEndDateTimeUtc { get; set; }
        public int DisplayOrder { get; set; }
        public bool Published { get; set; }
        public bool Deleted { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class Category : BaseEntity, ILocalizedEntity, ISlugSupported
    {
        public string Name { get; set; }
        public int ParentCategoryId { get; set; }
        public int PageSize { get; set; }
        public bool AllowCustomersToSelectPageSize { get; set; }
        public string PageSizeOptions { get; set; }
        public bool SubjectToAcl { get; set; }
        public bool LimitedToStores { get; set; }
        public bool Published { get; set; }
        public bool Deleted { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class Manufacturer : BaseEntity, ILocalizedEntity, ISlugSupported
    {
        public string Name { get; set; }
        public int PageSize { get; set; }
        public bool AllowCustomersToSelectPageSize { get; set; }
        public string PageSizeOptions { get; set; }
        public bool SubjectToAcl { get; set; }
        public bool LimitedToStores { get; set; }
        public bool Published { get; set; }
        public bool Deleted { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class ProductCategory : BaseEntity
    {
        public int ProductId { get; set; }
        public int CategoryId { get; set; }
        public bool IsFeaturedProduct { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class ProductManufacturer : BaseEntity
    {
        public int ProductId { get; set; }
        public int ManufacturerId { get; set; }
        public bool IsFeaturedProduct { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class SpecificationAttribute : BaseEntity, ILocalizedEntity
    {
        public string Name { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class SpecificationAttributeOption : BaseEntity, ILocalizedEntity
    {
        public int SpecificationAttributeId { get; set; }
        public string Name { get; set; }
        public string ColorSquaresRgb { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class ProductSpecificationAttribute : BaseEntity
    {
        public int ProductId { get; set; }
        public int SpecificationAttributeOptionId { get; set; }
        public bool AllowFiltering { get; set; }
        public bool ShowOnProductPage { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class ProductAttribute : BaseEntity, ILocalizedEntity
    {
        public string Name { get; set; }
    }

    public class ProductAttributeMapping : BaseEntity
    {
        public int ProductId { get; set; }
        public int ProductAttributeId { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class ProductAttributeValue : BaseEntity, ILocalizedEntity
    {
        public int ProductAttributeMappingId { get; set; }
        public string Name { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class ProductTag : BaseEntity
    {
        public string Name { get; set; }
    }

    public class ProductProductTagMapping : BaseEntity
    {
        public int ProductId { get; set; }
        public int ProductTagId { get; set; }
    }

    /// <summary>
    /// Reviews keep only their rating here. nopCommerce's review also has the product, customer,
    /// store, approval flag and text.
    /// </summary>
    public class ProductReview : BaseEntity
    {
        public int Rating { get; set; }
    }

    /// <summary>
    /// Tier prices carry no product, store, role or date range here, so nothing in this class ties
    /// a tier to a product. nopCommerce's tier price has all of these.
    /// </summary>
    public class TierPrice : BaseEntity
    {
        public int Quantity { get; set; }
        public decimal Price { get; set; }
    }

    public class CatalogSettings : ISettings
    {
        public bool IgnoreAcl { get; set; }
        public bool IgnoreStoreLimitations { get; set; }
        public bool IgnoreDiscounts { get; set; }
        public bool IgnoreFeaturedProducts { get; set; }
        public bool IncludeFeaturedProductsInNormalLists { get; set; }
        public bool ShowProductsFromSubcategories { get; set; }
        public int ProductSearchTermMinimumLength { get; set; } = 3;
        public string DefaultViewMode { get; set; } = "grid";
        public bool AllowProductSorting { get; set; } = true;
        public List<int> ProductSortingEnumDisabled { get; set; } = new();
        public Dictionary<int, int> ProductSortingEnumDisplayOrder { get; set; } = new();
        public bool SearchPageAllowCustomersToSelectPageSize { get; set; } = true;
        public string SearchPagePageSizeOptions { get; set; } = "6, 3, 9, 18";
        public int SearchPageProductsPerPage { get; set; } = 6;
        public string DefaultCategoryPageSizeOptions { get; set; } = "6, 3, 9";
        public string DefaultManufacturerPageSizeOptions { get; set; } = "6, 3, 9";
        public bool UseAjaxCatalogProductsLoading { get; set; }
        public bool ShowProductReviewsPerStore { get; set; }
        public bool DisplayAllPicturesOnCatalogPages { get; set; }
        public bool CompareProductsEnabled { get; set; } = true;
        public bool DisplayTaxShippingInfoProductBoxes { get; set; }
    }
}

namespace Nop.Core.Domain.Vendors
{
    using Nop.Core.Domain.Localization;
    using Nop.Core.Domain.Seo;

    public class Vendor : BaseEntity, ILocalizedEntity, ISlugSupported
    {
        public string Name { get; set; }
        public int PageSize { get; set; }
        public bool AllowCustomersToSelectPageSize { get; set; }
        public string PageSizeOptions { get; set; }
        public bool Active { get; set; }
        public bool Deleted { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class VendorSettings : ISettings
    {
        public bool AllowSearchByVendor { get; set; }
        public string DefaultVendorPageSizeOptions { get; set; } = "6, 3, 9";
    }
}

namespace Nop.Core.Domain.Security
{
    public class AclRecord : BaseEntity
    {
        public int EntityId { get; set; }
        public string EntityName { get; set; }
        public int CustomerRoleId { get; set; }
    }
}

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }

    public class StoreMapping : BaseEntity
    {
        public int EntityId { get; set; }
        public string EntityName { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Customers
{
    /// <summary>
    /// The customer has only its id here, unlike nopCommerce's entity, which also holds email, user
    /// name, activity and other fields.
    /// </summary>
    public class Customer : BaseEntity
    {
    }

    public class CustomerCustomerRoleMapping : BaseEntity
    {
        public int CustomerId { get; set; }
        public int CustomerRoleId { get; set; }
    }
}

namespace Nop.Core.Domain.Directory
{
    public class Currency : BaseEntity
    {
        public string CurrencyCode { get; set; }
        public string DisplayLocale { get; set; }
        public decimal Rate { get; set; } = 1;
    }
}

namespace Nop.Core.Domain.Configuration
{
    public class Setting : BaseEntity
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Cms
{
    public class WidgetSettings : ISettings
    {
        public List<string> ActiveWidgetSystemNames { get; set; } = new();
    }
}

namespace Nop.Core.Domain.Media
{
    /// <summary>
    /// Pictures hold only their alt and title text here. nopCommerce's picture also has its MIME
    /// type, SEO file name and new-picture flag.
    /// </summary>
    public class Picture : BaseEntity
    {
        public string AltAttribute { get; set; }
        public string TitleAttribute { get; set; }
    }

    public class MediaSettings : ISettings
    {
        public int ProductThumbPictureSize { get; set; } = 415;
    }
}

namespace Nop.Core.Domain.Orders
{
    public class OrderSettings : ISettings
    {
        public bool AllowAdminsToBuyCallForPriceProducts { get; set; } = true;
    }
}
