/*
 * Carries the admin settings form. Nearly every setting has a bool twin with the _OverrideForStore
 * suffix, following the host's store-scope pattern: the twin marks a value as set for the store in
 * ActiveStoreScopeConfiguration rather than taken from all stores. The IList<SelectListItem>
 * properties supply the dropdown choices and start empty, so a dropdown shows nothing until they
 * are filled. The names match SpeedFiltersSettings, though two types differ, as noted below.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

namespace MelveVo.Plugin.Misc.SpeedFilters.Models.Admin
{
    /// <summary>
    /// Represents the settings page model
    /// </summary>
    public record SpeedFiltersSettingsModel
    {
        /// <summary>
        /// By the host's convention, 0 means the settings for all stores, in which case the
        /// _OverrideForStore flags have no store to apply to.
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }
        /// <summary>
        /// These four fields and the full-text fields at the end have no _OverrideForStore twin.
        /// </summary>
        public bool IsRegisted { get; set; }
        public string StoreUrl { get; set; }
        public string SerialNumber { get; set; }
        public bool showDebugInfo { get; set; }

        public bool EnableSpeedFilters { get; set; }
        public bool EnableSpeedFilters_OverrideForStore { get; set; }
        public bool UseLazyLoading { get; set; }
        public bool UseLazyLoading_OverrideForStore { get; set; }
        public bool IgnoreDiscountsForCatalog { get; set; }
        public bool IgnoreDiscountsForCatalog_OverrideForStore { get; set; }
        public bool PrepareSpecificationAttributes { get; set; }
        public bool PrepareSpecificationAttributes_OverrideForStore { get; set; }
        public string WidgetZone { get; set; }
        public bool WidgetZone_OverrideForStore { get; set; }
        /// <summary>
        /// The chosen zone is held as text in WidgetZone, so it must match the Value of one of
        /// these items to show as selected.
        /// </summary>
        public IList<SelectListItem> AvailableWidgets { get; set; } = new List<SelectListItem>();
        public string FiltersType { get; set; }
        public bool FiltersType_OverrideForStore { get; set; }
        public IList<SelectListItem> AvailableFiltersTypes { get; set; } = new List<SelectListItem>();

        public bool EnableFiltersForCategory { get; set; }
        public bool EnableFiltersForCategory_OverrideForStore { get; set; }
        /// <summary>
        /// The Skip... properties are free text; this model does not check the format of what they
        /// hold.
        /// </summary>
        public string SkipFiltersforCategories { get; set; }
        public bool SkipFiltersforCategories_OverrideForStore { get; set; }
        public bool EnableFiltersForManufacturer { get; set; }
        public bool EnableFiltersForManufacturer_OverrideForStore { get; set; }
        public string SkipFiltersforManufacturers { get; set; }
        public bool SkipFiltersforManufacturers_OverrideForStore { get; set; }
        public bool EnableFiltersForVendor { get; set; }
        public bool EnableFiltersForVendor_OverrideForStore { get; set; }
        public string SkipFiltersforVendors { get; set; }
        public bool SkipFiltersforVendors_OverrideForStore { get; set; }
        public bool EnableFiltersForSearchPage { get; set; }
        public bool EnableFiltersForSearchPage_OverrideForStore { get; set; }

        public bool EnablePriceRangeFilter { get; set; }
        public bool EnablePriceRangeFilter_OverrideForStore { get; set; }
        public bool DefaultClosePriceRange { get; set; }
        public bool DefaultClosePriceRange_OverrideForStore { get; set; }
        public bool EnableSpecificationsFilter { get; set; }
        public bool EnableSpecificationsFilter_OverrideForStore { get; set; }
        public bool DefaultCloseSpecifications { get; set; }
        public bool DefaultCloseSpecifications_OverrideForStore { get; set; }
        public bool EnableAttributesFilter { get; set; }
        public bool EnableAttributesFilter_OverrideForStore { get; set; }
        public bool DefaultCloseAttributes { get; set; }
        public bool DefaultCloseAttributes_OverrideForStore { get; set; }
        public bool EnableManufacturersFilter { get; set; }
        public bool EnableManufacturersFilter_OverrideForStore { get; set; }
        public bool DefaultCloseManufacturers { get; set; }
        public bool DefaultCloseManufacturers_OverrideForStore { get; set; }
        public bool EnableVendorsFilter { get; set; }
        public bool EnableVendorsFilter_OverrideForStore { get; set; }
        public bool DefaultCloseVendors { get; set; }
        public bool DefaultCloseVendors_OverrideForStore { get; set; }
        public bool EnableSubCategoriesFilter { get; set; }
        public bool EnableSubCategoriesFilter_OverrideForStore { get; set; }
        public bool EnableFilterForEachLevelSubCategory { get; set; }
        public bool EnableFilterForEachLevelSubCategory_OverrideForStore { get; set; }
        public bool DefaultCloseSubCategories { get; set; }
        public bool DefaultCloseSubCategories_OverrideForStore { get; set; }

        /// <summary>
        /// The Selector... strings are plain text, with no validation in this model.
        /// </summary>
        public string SelectorForListPanel { get; set; }
        public bool SelectorForListPanel_OverrideForStore { get; set; }
        public string SelectorForGridPanel { get; set; }
        public bool SelectorForGridPanel_OverrideForStore { get; set; }
        public string SelectorForPager { get; set; }
        public bool SelectorForPager_OverrideForStore { get; set; }
        public string SelectorForSortOptions { get; set; }
        public bool SelectorForSortOptions_OverrideForStore { get; set; }
        public string SelectorForViewOptions { get; set; }
        public bool SelectorForViewOptions_OverrideForStore { get; set; }
        public string SelectorForProductPageSize { get; set; }
        public bool SelectorForProductPageSize_OverrideForStore { get; set; }
        public string ProductSelectorsSelector { get; set; }
        public bool ProductSelectorsSelector_OverrideForStore { get; set; }
        public string SelectorForScrolling { get; set; }
        public bool SelectorForScrolling_OverrideForStore { get; set; }
        /// <summary>
        /// Held as a string here but as ProductSortingEnum in SpeedFiltersSettings, so the chosen
        /// item's Value must convert back to a member of that enum.
        /// </summary>
        public string DefaultProductSorting { get; set; }
        public bool DefaultProductSorting_OverrideForStore { get; set; }
        public IList<SelectListItem> DefaultProductSortingValues { get; set; } = new List<SelectListItem>();
        public bool ScrollAfterFiltration { get; set; }
        public bool ScrollAfterFiltration_OverrideForStore { get; set; }

        /// <summary>
        /// These three condition strings have no default here, unlike in SpeedFiltersSettings,
        /// where they start as "OR", so an unfilled one is null.
        /// </summary>
        public string FiltersConditionSpecifications { get; set; }
        public bool FiltersConditionSpecifications_OverrideForStore { get; set; }
        public IList<SelectListItem> AvailableFiltersConditionSpecifications { get; set; } = new List<SelectListItem>();
        public string FiltersConditionAttributes { get; set; }
        public bool FiltersConditionAttributes_OverrideForStore { get; set; }
        public IList<SelectListItem> AvailableFiltersConditionAttributes { get; set; } = new List<SelectListItem>();
        public bool AllowSelectFiltersInOneBlock { get; set; }
        public bool AllowSelectFiltersInOneBlock_OverrideForStore { get; set; }
        public string FiltersConditionBetweenBlocks { get; set; }
        public bool FiltersConditionBetweenBlocks_OverrideForStore { get; set; }
        public IList<SelectListItem> AvailableFiltersConditionBetweenBlocks { get; set; } = new List<SelectListItem>();
        public bool HideUnStockProducts { get; set; }
        public bool HideUnStockProducts_OverrideForStore { get; set; }

        public bool UseFullTextSearch { get; set; }
        /// <summary>
        /// An int here, while SpeedFiltersSettings declares FulltextSearchMode, so the value must
        /// be converted in both directions.
        /// </summary>
        public int FullTextMode { get; set; }
        /// <summary>
        /// Unlike the other choice lists, this is a SelectList with no initializer, so it stays
        /// null until it is assigned.
        /// </summary>
        public SelectList FullTextModeValues { get; set; }
    }
}
