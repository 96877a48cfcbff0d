/*
 * Plugs the speed-filter feature into a nopCommerce store as a widget, an admin menu entry and an
 * installable plugin. Widget zones come from the injected settings, so the filter view component
 * is rendered only in the zone those settings name, and only while filters are enabled. Install
 * writes a full default settings record, registers the plugin as an active widget and adds locale
 * resources. Uninstall reverses those steps, and update migrates stored settings below version 302
 * through the data provider. The menu, install, uninstall and update methods resolve their
 * services from the engine context at call time rather than through the constructor.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Nop.Services.Cms;
using Nop.Services.Plugins;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Common;
using System.Linq;
using MelveVo.Plugin.Misc.SpeedFilters.Logger;
using Nop.Core.Infrastructure;
using Nop.Services.Security;
using Nop.Web.Framework.Menu;
using System;

namespace MelveVo.Plugin.Misc.SpeedFilters
{
    /// <summary>
    /// Combines the misc, widget and admin-menu plugin roles, so one class answers the platform for
    /// configuration, widget rendering and menu building.
    /// </summary>
    public class SpeedFiltersPlugin : BasePlugin, IMiscPlugin, IWidgetPlugin, IAdminMenuPlugin
    {
        private readonly IWebHelper _webHelper;
        private readonly SpeedFiltersSettings _speedFiltersSettings;

        public SpeedFiltersPlugin(IWebHelper webHelper
            , SpeedFiltersSettings speedFiltersSettings)
        {
            _webHelper = webHelper;
            _speedFiltersSettings = speedFiltersSettings;
        }

        public override string GetConfigurationPageUrl()
        {
            // The admin path is appended straight onto the store location with no separator added,
            // so it relies on that location's own form to produce a valid URL.
            return $"{_webHelper.GetStoreLocation()}Admin/SpeedFilters/Configure";
        }

        public Task<IList<string>> GetWidgetZonesAsync()
        {
            // The list is empty when filters are disabled or the zone setting is null or
            // whitespace, so the platform renders the widget nowhere; otherwise it holds exactly
            // the one configured zone.
            var result = new List<string>();

            if (_speedFiltersSettings.EnableSpeedFilters && !string.IsNullOrWhiteSpace(_speedFiltersSettings.WidgetZone))
            {
                result.Add(_speedFiltersSettings.WidgetZone);
            }

            return Task.FromResult<IList<string>>(result);
        }

        public Type GetWidgetViewComponent(string widgetZone)
        {
            // The zone argument is ignored: every zone returned by GetWidgetZonesAsync gets the
            // same view component.
            return typeof(Components.SpeedFiltersViewComponent);
        }

        public bool HideInWidgetList => false;


        #region Menu

        public async Task ManageSiteMapAsync(SiteMapNode rootNode)
        {
            // Users without the manage-settings permission get no menu changes at all, not even a
            // Catalog node.
            if (!await EngineContext.Current.Resolve<IPermissionService>().AuthorizeAsync(StandardPermissionProvider.ManageSettings))
                return;

            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            // Looks for an existing Catalog node by system name; when none is found, a new
            // top-level node is created and appended to the root so the plugin entry still has a
            // parent.
            var catalogNode = rootNode.ChildNodes.FirstOrDefault(x => x.SystemName == "Catalog");
            if (catalogNode == null)
            {
                catalogNode = new SiteMapNode
                {
                    Title = await localizationService.GetResourceAsync("Menu.Catalog"),
                    ControllerName = "",
                    ActionName = "",
                    Visible = true,
                    RouteValues = new RouteValueDictionary() { { "area", null } },
                    SystemName = "CatalogMenu",
                    IconClass = "fa-object-ungroup",

                };
                rootNode.ChildNodes.Add(catalogNode);
            }

            // The entry links by an explicit root-relative URL with empty controller and action
            // names, pointing at the same configure page that GetConfigurationPageUrl builds.
            var menuItem = new SiteMapNode
            {
                Title = await localizationService.GetResourceAsync("plugins.misc.melvevo.speedfilters"),
                ControllerName = "",
                ActionName = "",
                Url = "/Admin/SpeedFilters/Configure",
                Visible = true,
                RouteValues = new RouteValueDictionary() { { "area", null } },
                SystemName = "SpeedFilters.Configuration",
                IconClass = "fa-angle-double-right"
            };
            catalogNode.ChildNodes.Add(menuItem);
            // Re-sorts all Catalog children alphabetically by localized title after adding, so the
            // plugin entry's position depends on its title in the current language and the
            // existing entries are reordered as well.
            catalogNode.ChildNodes = catalogNode.ChildNodes.OrderBy(p => p.Title).ToList();

        }

        #endregion


        #region Methods

        /// <summary>
        /// Install plugin
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public override async Task InstallAsync()
        {
            var settingService = EngineContext.Current.Resolve<ISettingService>();

            // Saves a complete default settings record, including Version 302, which matches the
            // threshold UpdateAsync checks, so a fresh install does not trigger that migration.
            await settingService.SaveSettingAsync(new SpeedFiltersSettings
            {
                EnableSpeedFilters = true,
                IgnoreDiscountsForCatalog=true,
                WidgetZone = "filter_left",
                FiltersType = "ajax",
                EnableFiltersForCategory = true,
                SkipFiltersforCategories = "",
                EnableFiltersForManufacturer = true,
                SkipFiltersforManufacturers = "",
                EnableFiltersForVendor = true,
                SkipFiltersforVendors = "",
                EnableFiltersForSearchPage= true,
                EnablePriceRangeFilter = true,
                EnableSpecificationsFilter = true,
                EnableAttributesFilter = true,
                EnableManufacturersFilter = true,
                EnableVendorsFilter = true,
                DefaultClosePriceRange = false,
                DefaultCloseSpecifications = false,
                DefaultCloseAttributes = false,
                DefaultCloseManufacturers = false,
                DefaultCloseVendors = false,
                SelectorForListPanel = ".product-grid",
                SelectorForGridPanel = ".product-lists",
                SelectorForPager = "ul.pagination",
                SelectorForSortOptions = "#products-orderby",
                SelectorForViewOptions = "#products-viewmode",
                SelectorForProductPageSize = "#products-pagesize",
                ProductSelectorsSelector = ".product-title",
                SelectorForScrolling = ".product-title",
                DefaultProductSorting = Nop.Core.Domain.Catalog.ProductSortingEnum.Position,
                ScrollAfterFiltration=false,
                FiltersConditionSpecifications = "OR",
                FiltersConditionAttributes = "OR",
                FiltersConditionBetweenBlocks = "OR",
                PrepareSpecificationAttributes = false,
                AllowSelectFiltersInOneBlock = true,
                UseFullTextSearch = false,
                FullTextMode = Domain.FulltextSearchMode.ExactMatch,
                SerialNumber = "",
                showDebugInfo = false,
                Version = 302

            });

            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            // The containment check keeps the system name from being added twice if install runs
            // again, and widget settings are saved only when the list actually changed.
            if (!widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                widgetSettings.ActiveWidgetSystemNames.Add(PluginDescriptor.SystemName);
                await settingService.SaveSettingAsync(widgetSettings);
            }
            // Locale resources are added before the base install runs, after both settings records
            // are in place.
            await InstallLocaleResources.InstallAsync();
            await base.InstallAsync();
        }

        /// <summary>
        /// Uninstall plugin
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public override async Task UninstallAsync()
        {
            // Locale resources under the given prefix are removed first, then settings, reversing
            // the install order.
            await InstallLocaleResources.UnInstallAsync("MelveVo.SpeedFilters");

            var settingService = EngineContext.Current.Resolve<ISettingService>();
            // Deletes the whole stored SpeedFiltersSettings record, not just individual values.
            await settingService.DeleteSettingAsync<SpeedFiltersSettings>();

            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            // Widget settings are saved only when the system name was present and has been
            // removed.
            if (widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                widgetSettings.ActiveWidgetSystemNames.Remove(PluginDescriptor.SystemName);
                await settingService.SaveSettingAsync(widgetSettings);
            }


            await base.UninstallAsync();
        }

        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            var speedFiltersProvider = EngineContext.Current.Resolve<Data.SpeedFiltersProvider>();
            var pluginSettings = EngineContext.Current.Resolve<SpeedFiltersSettings>();

            // Example: a stored Version of 301 is raised to 302, the provider's update runs with
            // 302, and the settings are saved so the next update call sees 302 and skips this
            // block; at 302 or above nothing here runs.
            if (pluginSettings.Version < 302)
            {
                pluginSettings.Version = 302;
                await speedFiltersProvider.UpdateAsync(pluginSettings.Version);
                // Saving only after the awaited provider update means that if that update throws,
                // the raised version is not persisted.
                await settingService.SaveSettingAsync(pluginSettings);
            }


            await base.UpdateAsync(currentVersion, targetVersion);
        }
        #endregion
    }
}
