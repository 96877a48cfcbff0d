/*
 * Carries one filtering round trip. It holds the selections taken from a request (price range,
 * sub-categories, manufacturers, vendors, specification and attribute options, and the search
 * query) together with the resulting page of products and its pager. Every list starts empty and
 * searchModel starts as a new SearchModel; only PagerModel starts null.
 */
using MelveVo.Plugin.Misc.SpeedFilters.Domain;
using Nop.Web.Models.Catalog;
using Nop.Web.Models.Common;

namespace MelveVo.Plugin.Misc.SpeedFilters.Models
{
    /// <summary>
    /// Represents the filters selected by a customer and the products they select
    /// </summary>
    public record SelectedSpeedFilterModel
    {
        /// <summary>
        /// BlockId names the block that an option Id belongs to, so selections from several blocks
        /// can share one list.
        /// </summary>
        public class FilterElement
        {
            public int BlockId { get; set; }
            public int Id { get; set; }
        }

        public bool hasError { get; set; }
        public string ErrorMessage { get; set; }
        public bool showEmptyResult { get; set; }

        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public int OrderBy { get; set; }
        public string ViewMode { get; set; }

        public int categoryId { get; set; }
        public PriceRange priceRange { get; set; } = new();
        public IList<int> subCategoriesIds { get; set; } = new List<int>();
        public IList<int> manufacturerIds { get; set; } = new List<int>();
        public IList<int> vendorIds { get; set; } = new List<int>();
        public IList<FilterElement> specFilterIds { get; set; } = new List<FilterElement>();
        public IList<FilterElement> attrFilterIds { get; set; } = new List<FilterElement>();
        public SearchModel searchModel { get; set; } = new();

        public List<ProductOverviewModel> Products { get; set; } = new();
        public PagerModel PagerModel { get; set; }
        public IList<int> filterableSpecificationAttributeOptionIds { get; set; } = new List<int>();
        public IList<int> filterableProductAttributeOptionIds { get; set; } = new List<int>();
        public IList<int> filterableManufacturerIds { get; set; } = new List<int>();
        public IList<int> filterableVendorIds { get; set; } = new List<int>();
    }

    /// <summary>
    /// Represents a selected price range
    /// </summary>
    public class PriceRange
    {
        /// <summary>
        /// Both bounds are nullable, so a bound that was not given stays null instead of becoming
        /// 0, which is a real price.
        /// </summary>
        public decimal? From { get; set; }
        public decimal? To { get; set; }
    }
}
