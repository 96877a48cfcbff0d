/*
 * Holds the plug-in's settings through the host's ISettings mechanism, which saves and loads each
 * public property as its own setting, and holds the resource key that InstallLocaleResources gives
 * the text "All". Unset values fall back to the C# defaults (false, null, 0), except the three
 * filter-condition strings, which start as "OR".
 */
using MelveVo.Plugin.Misc.SpeedFilters.Domain;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;

namespace MelveVo.Plugin.Misc.SpeedFilters
{
    /// <summary>
    /// Represents the plug-in settings
    /// </summary>
    public class SpeedFiltersSettings : ISettings
    {
        public bool EnableSpeedFilters { get; set; }
        public bool IgnoreDiscountsForCatalog { get; set; }
        public bool UseLazyLoading { get; set; }
        /// <summary>
        /// UseNativeProductOverviewMethod and Version have no field in SpeedFiltersSettingsModel,
        /// so that form never carries them.
        /// </summary>
        public bool UseNativeProductOverviewMethod { get; set; }
        public bool PrepareSpecificationAttributes { get; set; }
        public string WidgetZone { get; set; }
        public string FiltersType { get; set; }

        public bool EnableFiltersForCategory { get; set; }
        public string SkipFiltersforCategories { get; set; }
        public bool EnableFiltersForManufacturer { get; set; }
        public string SkipFiltersforManufacturers { get; set; }
        public bool EnableFiltersForVendor { get; set; }
        public string SkipFiltersforVendors { get; set; }
        public bool EnableFiltersForSearchPage { get; set; }

        public bool EnablePriceRangeFilter { get; set; }
        public bool DefaultClosePriceRange { get; set; }
        public bool EnableSpecificationsFilter { get; set; }
        public bool DefaultCloseSpecifications { get; set; }
        public bool EnableAttributesFilter { get; set; }
        public bool DefaultCloseAttributes { get; set; }
        public bool EnableManufacturersFilter { get; set; }
        public bool DefaultCloseManufacturers { get; set; }
        public bool EnableVendorsFilter { get; set; }
        public bool DefaultCloseVendors { get; set; }
        public bool EnableSubCategoriesFilter { get; set; }
        public bool EnableFilterForEachLevelSubCategory { get; set; }
        public bool DefaultCloseSubCategories { get; set; }

        public string SelectorForListPanel { get; set; }
        public string SelectorForGridPanel { get; set; }
        public string SelectorForPager { get; set; }
        public string SelectorForSortOptions { get; set; }
        public string SelectorForViewOptions { get; set; }
        public string SelectorForProductPageSize { get; set; }
        public string ProductSelectorsSelector { get; set; }
        public string SelectorForScrolling { get; set; }
        /// <summary>
        /// When unset, this is the ProductSortingEnum member with value 0; the admin model holds
        /// the same choice as a string.
        /// </summary>
        public ProductSortingEnum DefaultProductSorting { get; set; }
        public bool ScrollAfterFiltration { get; set; }

        /// <summary>
        /// These initializers apply only where no stored value exists. A stored value replaces
        /// them, and nothing here limits the text to particular words.
        /// </summary>
        public string FiltersConditionSpecifications { get; set; } = "OR";
        public string FiltersConditionAttributes { get; set; } = "OR";
        public string FiltersConditionBetweenBlocks { get; set; } = "OR";
        public bool AllowSelectFiltersInOneBlock { get; set; }
        public bool HideUnStockProducts { get; set; }
        public bool UseFullTextSearch { get; set; }
        /// <summary>
        /// When unset, this is the FulltextSearchMode member with value 0; the admin model holds it
        /// as an int.
        /// </summary>
        public FulltextSearchMode FullTextMode { get; set; }

        /// <summary>
        /// SerialNumber and showDebugInfo are kept as ordinary settings and have no store-override
        /// flag in the admin model.
        /// </summary>
        public string SerialNumber { get; set; }
        public bool showDebugInfo { get; set; }
        public int Version { get; set; }
    }

    /// <summary>
    /// Represents the plug-in defaults
    /// </summary>
    public static class SpeedFiltersDefaults
    {
        /// <summary>
        /// Resource name of the title of the current category in the sub-categories block
        /// </summary>
        public const string ResourceString = "MelveVo.SpeedFilters.SubCategories.All";
    }
}
