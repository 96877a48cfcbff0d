/*
 * Keeps the plug-in's English resource strings in the host's localization store. Install and
 * update both write the whole table with add-or-update, and uninstall removes the same keys and
 * then everything under a given prefix. The localization service is resolved from the host's
 * engine at call time, so the engine must be running before any of these is called.
 */
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.SpeedFilters.Logger
{
    /// <summary>
    /// Adds, removes and refreshes the plug-in's resource strings
    /// </summary>
    public static class InstallLocaleResources
    {
        /// <summary>
        /// The plug-in's resource strings (English)
        /// </summary>
        public static IDictionary<string, string> Resources => new Dictionary<string, string>
        {
            ["plugins.misc.melvevo.speedfilters"] = "Speed Filters",
            ["plugins.misc.speedfilters.adminerror"] = "Speed Filters is not registered for this store.",
            ["MelveVo.ZENDATRAStandart.License.NotRegistered"] = "Speed Filters is not registered for this store.",
            ["MelveVo.ZENDATRAStandart.License.ConsidTheTime"] = "The Speed Filters licence has expired.",
            ["Plugins.Misc.MelveVo.SpeedFilters.Saved"] = "The settings have been saved.",
            ["Plugins.Misc.MelveVo.SpeedFilters.Configure.WidgetZone.Fail"] = "Choose a widget zone.",
            ["MelveVo.SpeedFilters.Products.Fail"] = "The products could not be loaded.",
            ["Speedfilters.NotAuthorized"] = "You are not allowed to see these products.",
            [SpeedFiltersDefaults.ResourceString] = "All",
            ["MelveVo.SpeedFilters.PriceRange"] = "Price",
            ["MelveVo.SpeedFilters.PriceRange.From"] = "From",
            ["MelveVo.SpeedFilters.PriceRange.To"] = "To",
            ["MelveVo.SpeedFilters.Manufacturers"] = "Manufacturers",
            ["MelveVo.SpeedFilters.Vendors"] = "Vendors",
            ["MelveVo.SpeedFilters.Products.NoResult"] = "No products match the selected filters.",
            ["MelveVo.SpeedFilters.Products.LoadMore"] = "Load more",
        };

        public static async Task InstallAsync()
        {
            // Add-or-update replaces the text of keys that already exist, so running it again
            // refreshes the values instead of adding them twice.
            await EngineContext.Current.Resolve<ILocalizationService>().AddOrUpdateLocaleResourceAsync(Resources);
        }

        public static async Task UpdateAsync()
        {
            await InstallAsync();
        }

        public static async Task UnInstallAsync(string prefix)
        {
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            // Resources builds a new dictionary on each read, so this key list is a fresh copy.
            // Deleting by explicit keys also covers keys that do not start with the prefix.
            await localizationService.DeleteLocaleResourcesAsync(Resources.Keys.ToList());
            await localizationService.DeleteLocaleResourcesAsync(prefix);
        }
    }
}
