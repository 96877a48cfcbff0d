namespace MelveVo.Plugin.Misc.SpeedFilters.Domain
{
    /// <summary>
    /// Prefixes of the blocks in the filter string
    /// </summary>
    public static class GlobalConsDefinitions
    {
        public const string SubcategoriesPrefix = "categories";
        public const string ManufacturersPrefix = "manufacturers";
        public const string VendorsPrefix = "vendors";
        public const string SpecFilterPrefix = "specifications";
        public const string AttrFilterPrefix = "attributes";
    }
}
