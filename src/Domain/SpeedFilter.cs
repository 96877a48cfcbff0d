/*
 * Holds everything a catalog page needs to draw its filter blocks: the entity being browsed, the
 * price bounds, the default view, sort and page-size options, and flat lists of specification,
 * attribute, manufacturer, vendor and sub-category entries. The nested classes are plain rows with
 * no references to each other, so grouping options under their parents is done by comparing ids.
 * Clone gives a separate top-level object that shares its lists with the original.
 */
namespace MelveVo.Plugin.Misc.SpeedFilters.Domain
{
    /// <summary>
    /// Represents the filter blocks of a catalog page
    /// </summary>
    public class SpeedFilter
    {
        public class sfSpecificationAttribute
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public int DisplayOrder { get; set; }
        }

        public class sfSpecificationAttributeOption
        {
            public int Id { get; set; }
            public int SpecificationAttributeId { get; set; }
            public string Name { get; set; }
            public string ColorSquaresRgb { get; set; }
            public int DisplayOrder { get; set; }
        }

        public class sfProductAttribute
        {
            public int Id { get; set; }
            public string Name { get; set; }
        }

        public class sfProductAttributeOption
        {
            public int Id { get; set; }
            public int ProductAttributeId { get; set; }
            public string Name { get; set; }
        }

        public class sfManufacturer
        {
            public int Id { get; set; }
            public string Name { get; set; }
        }

        public class sfVendor
        {
            public int Id { get; set; }
            public string Name { get; set; }
        }

        public class sfSubCategory
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public int DisplayOrder { get; set; }
            public int ParentCategoryId { get; set; }
        }

        public class sfSubCategoryOption
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public int ParentCategoryId { get; set; }
        }

        public bool hasError { get; set; }
        public string ErrorMessage { get; set; }

        public int categoryId { get; set; }
        public int manufacturerId { get; set; }
        public int vendorId { get; set; }
        /// <summary>
        /// specIds and the lists below start empty rather than null, so they can be read or
        /// appended to without a null check.
        /// </summary>
        public IList<int> specIds { get; set; } = new List<int>();
        public bool isSearchPage { get; set; }

        public string EntityName { get; set; }
        public int EntityId { get; set; }
        public string EntityIds { get; set; }

        public bool EnablePriceRangeFilter { get; set; }
        public bool UseLazyLoading { get; set; }
        public bool SkipFirstLoadingForFilters { get; set; }
        /// <summary>
        /// The Base values are decimals, PriceMin and PriceMax are ints, and the Str values are
        /// strings. Nothing here keeps them in step, so whoever fills the object must set each form
        /// it needs.
        /// </summary>
        public decimal PriceMinBase { get; set; }
        public decimal PriceMaxBase { get; set; }
        public int PriceMin { get; set; }
        public int PriceMax { get; set; }
        public string PriceMinStr { get; set; }
        public string PriceMaxStr { get; set; }

        public string DefaultViewMode { get; set; }
        public int DefaultSortOption { get; set; }
        public int DefaultPageSize { get; set; }

        /// <summary>
        /// Options are matched to their attribute by id: an sfSpecificationAttributeOption with
        /// SpecificationAttributeId 3 belongs to the sfSpecificationAttribute whose Id is 3.
        /// </summary>
        public List<sfSpecificationAttribute> specificationAttributes { get; set; } = new();
        public List<sfSpecificationAttributeOption> specificationAttributeOptions { get; set; } = new();
        public List<sfProductAttribute> productAttributes { get; set; } = new();
        public List<sfProductAttributeOption> productAttributesOptions { get; set; } = new();
        public List<sfManufacturer> sfManufacturers { get; set; } = new();
        public List<sfVendor> sfVendors { get; set; } = new();
        public List<sfSubCategory> SubCategories { get; set; } = new();
        public List<sfSubCategoryOption> SubCategoryOptions { get; set; } = new();

        /// <summary>
        /// Produces a copy, so that changing it leaves the cached instance as it is
        /// </summary>
        public SpeedFilter Clone()
        {
            // MemberwiseClone copies each field's value. The copy's scalar and string properties
            // can then be set independently, but specIds and every list are the same instances as
            // in the original, so adding to one shows in both.
            return (SpeedFilter)MemberwiseClone();
        }
    }
}
