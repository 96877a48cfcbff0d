/*
 * Builds and saves the admin settings page of a product-filter plugin, on top of the platform's
 * settings, permission, localization and notification services. The GET Configure action loads the
 * settings for the active store scope, copies them into a view model and adds the dropdown
 * options, including widget zones read from an XML file. For a single-store scope it also records
 * which settings have their own store value. The POST action writes the posted values back, clears
 * the settings caches, refreshes the registration helper and then renders the page again through
 * the GET action. Two more actions clear the plugin's log file or send it as a download.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using MelveVo.Plugin.Misc.SpeedFilters.Domain;
using MelveVo.Plugin.Misc.SpeedFilters.Infrastructure.Cache;
using MelveVo.Plugin.Misc.SpeedFilters.Logger;
using MelveVo.Plugin.Misc.SpeedFilters.Models.Admin;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Infrastructure;
using Nop.Services;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.SpeedFilters.Controllers;

/// <summary>
/// Only admins reach this controller, in the admin area, and each action also checks the
/// ManageSettings permission before doing anything else.
/// </summary>
[AuthorizeAdmin]
[Area(AreaNames.ADMIN)]
public class SpeedFiltersSettingsController : BasePluginController
{
    /// <summary>
    /// Loads, saves and checks settings per store. SettingExistsAsync fills the override flags, and
    /// the two save methods write the POST values.
    /// </summary>
    private readonly ISettingService _settingService;
    private readonly IPermissionService _permissionService;
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    /// <summary>
    /// Supplies the store scope picked in the admin panel. Zero stands for the all-stores scope,
    /// and both Configure actions read the same scope.
    /// </summary>
    private readonly IStoreContext _storeContext;
    private readonly ILogger _logger;
    /// <summary>
    /// Used only after a save, to drop cache entries whose keys start with the settings prefix.
    /// </summary>
    private readonly IStaticCacheManager _cacheManager;
    /// <summary>
    /// Created with new in the constructor rather than injected. It gives the IsExpired, IsRegisted
    /// and StoreUrl values shown on the page and is refreshed after every save.
    /// </summary>
    private readonly TestDataPlugin _dataPlugin;
    /// <summary>
    /// Log file helper, also created directly, that the ClearLogFile and GetLogFile actions read or
    /// empty.
    /// </summary>
    private readonly ZENDATRALogger _logFile;

    /// <summary>
    /// The platform container injects the services. The two plugin helpers are built here, so each
    /// controller instance gets its own pair.
    /// </summary>
    public SpeedFiltersSettingsController(ISettingService settingService, IPermissionService permissionService,
        ILocalizationService localizationService, INotificationService notificationService,
        IStoreContext storeContext, ILogger logger, IStaticCacheManager cacheManager)
    {
        _settingService = settingService;
        _permissionService = permissionService;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _storeContext = storeContext;
        _logger = logger;
        _cacheManager = cacheManager;
        _dataPlugin = new TestDataPlugin();
        _logFile = new ZENDATRALogger(false);
    }

    #region Utilities
    /// <summary>
    /// Adds an error message for the next rendered page. encode is passed on as is to the
    /// notification service.
    /// </summary>
    private void ErrorNotification(string msg, bool encode = true)
    {
        _notificationService.ErrorNotification(msg, encode);
    }

    /// <summary>
    /// Success counterpart of ErrorNotification, used once after the settings are saved.
    /// </summary>
    private void SuccessNotification(string msg, bool encode = true)
    {
        _notificationService.SuccessNotification(msg, encode);
    }

    /// <summary>
    /// Fills the widget zone dropdown from GetWidgetZonesAsync. Text and Value are the same string,
    /// so the posted WidgetZone is exactly the zone name read from the file. Items are appended,
    /// never cleared, so calling this twice on one model would list every zone twice.
    /// </summary>
    private async Task PrepareAvailableWidgetsAsync(SpeedFiltersSettingsModel model)
    {
        if (model == null)
            throw new ArgumentNullException(nameof(model));
        IList<string> widgetZones = await GetWidgetZonesAsync();
        foreach (string s in widgetZones)
            model.AvailableWidgets.Add(new SelectListItem
            {
                Text = s,
                Value = s
            });
    }

    /// <summary>
    /// Reads zone names from zones.txt, parsed as XML. Each text node becomes one entry in document
    /// order; for example,
    /// &lt;zones&gt;&lt;zone&gt;a&lt;/zone&gt;&lt;zone&gt;b&lt;/zone&gt;&lt;/zones&gt; gives ["a",
    /// "b"]. Indentation between tags comes through as whitespace nodes rather than text, so it is
    /// not added, and CDATA content is skipped too. Any failure, such as a missing file or
    /// malformed XML, is logged and ends the read, and the method returns whatever zones it
    /// gathered before that point, possibly none.
    /// </summary>
    private async Task<IList<string>> GetWidgetZonesAsync()
    {
        IList<string> zones = new List<string>();
        // The path is mapped to a physical location through the platform file provider, relative
        // to the plugin's log folder.
        string path = EngineContext.Current.Resolve<INopFileProvider>().MapPath($"{PluginLog.Folder}/zones.txt");
        try
        {
            using XmlTextReader reader = new(path);
            // With no resolver, the reader does not fetch external DTDs or entities referenced by
            // the file.
            reader.XmlResolver = null;
            while (reader.Read())
            {
                // Only Text nodes add anything. The Element and EndElement cases do nothing, and
                // other node types fall through the switch with no effect.
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            break;
                        }
                    case XmlNodeType.Text:
                        {
                            zones.Add(reader.Value);

                            break;
                        }
                    case XmlNodeType.EndElement:
                        {
                            break;
                        }
                }
            }
        }
        catch (Exception ex)
        {
            // The logger is resolved from the engine container here. If none is returned, the
            // exception is dropped without a log entry and the partial list is still returned.
            var logService = EngineContext.Current.Resolve<ILogger>();
            if (logService != null)
            {
                await logService.ErrorAsync(ex.Message, ex);
            }
        }
        return zones;
    }

    /// <summary>
    /// Returns viewName unchanged, so View receives the full relative path given by the caller.
    /// </summary>
    private string GetViewPath(string viewName)
    {
        return "" + viewName + "";
    }

    /// <summary>
    /// Adds at most one error notification. An expired state wins and returns early, so the
    /// not-registered message appears only when the helper is not expired.
    /// </summary>
    private async Task NotifyLicenseStatusAsync()
    {
        if (_dataPlugin.IsExpired)
        {
            ErrorNotification(await _localizationService.GetResourceAsync("MelveVo.ZENDATRAStandart.License.ConsidTheTime"));
            return;
        }
        if (!_dataPlugin.IsRegisted)
        {
            ErrorNotification(await _localizationService.GetResourceAsync("MelveVo.ZENDATRAStandart.License.NotRegistered"));
        }
    }
    #endregion

    /// <summary>
    /// Renders the settings page. Both POST outcomes also come back through this method, so
    /// everything here runs again after every save or validation failure.
    /// </summary>
    public async Task<IActionResult> Configure()
    {
        // Users without ManageSettings get the platform access-denied view, and nothing else runs.
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        #region updateResources
        // The locale resources are refreshed each time the page is built, before any resource
        // string is read for notifications.
        await InstallLocaleResources.UpdateAsync();
        #endregion

        // LoadSettingAsync returns the store's own values where they exist and the all-stores
        // values for the rest, so the form shows what is in effect for the chosen scope.
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var speedFiltersSettings = await _settingService.LoadSettingAsync<SpeedFiltersSettings>(storeId);

        // Copies the stored values straight into the model. FullTextMode becomes an int so the
        // dropdown built below can bind it by numeric value.
        var model = new SpeedFiltersSettingsModel
        {
            ActiveStoreScopeConfiguration = storeId,
            SerialNumber = speedFiltersSettings.SerialNumber,
            showDebugInfo = speedFiltersSettings.showDebugInfo,
            EnableSpeedFilters = speedFiltersSettings.EnableSpeedFilters,
            UseLazyLoading = speedFiltersSettings.UseLazyLoading,
            IgnoreDiscountsForCatalog = speedFiltersSettings.IgnoreDiscountsForCatalog,
            PrepareSpecificationAttributes = speedFiltersSettings.PrepareSpecificationAttributes,

            WidgetZone = speedFiltersSettings.WidgetZone,
            FiltersType = speedFiltersSettings.FiltersType,

            EnableFiltersForCategory = speedFiltersSettings.EnableFiltersForCategory,
            SkipFiltersforCategories = speedFiltersSettings.SkipFiltersforCategories,

            EnableFiltersForManufacturer = speedFiltersSettings.EnableFiltersForManufacturer,
            SkipFiltersforManufacturers = speedFiltersSettings.SkipFiltersforManufacturers,

            EnableFiltersForVendor = speedFiltersSettings.EnableFiltersForVendor,
            SkipFiltersforVendors = speedFiltersSettings.SkipFiltersforVendors,

            EnableFiltersForSearchPage = speedFiltersSettings.EnableFiltersForSearchPage,

            EnablePriceRangeFilter = speedFiltersSettings.EnablePriceRangeFilter,
            DefaultClosePriceRange = speedFiltersSettings.DefaultClosePriceRange,

            EnableSpecificationsFilter = speedFiltersSettings.EnableSpecificationsFilter,
            DefaultCloseSpecifications = speedFiltersSettings.DefaultCloseSpecifications,

            EnableAttributesFilter = speedFiltersSettings.EnableAttributesFilter,
            DefaultCloseAttributes = speedFiltersSettings.DefaultCloseAttributes,

            EnableManufacturersFilter = speedFiltersSettings.EnableManufacturersFilter,
            DefaultCloseManufacturers = speedFiltersSettings.DefaultCloseManufacturers,

            EnableVendorsFilter = speedFiltersSettings.EnableVendorsFilter,
            DefaultCloseVendors = speedFiltersSettings.DefaultCloseVendors,

            EnableSubCategoriesFilter = speedFiltersSettings.EnableSubCategoriesFilter,
            EnableFilterForEachLevelSubCategory = speedFiltersSettings.EnableFilterForEachLevelSubCategory,
            DefaultCloseSubCategories = speedFiltersSettings.DefaultCloseSubCategories,

            SelectorForListPanel = speedFiltersSettings.SelectorForListPanel,
            SelectorForGridPanel = speedFiltersSettings.SelectorForGridPanel,
            SelectorForPager = speedFiltersSettings.SelectorForPager,
            SelectorForSortOptions = speedFiltersSettings.SelectorForSortOptions,
            SelectorForViewOptions = speedFiltersSettings.SelectorForViewOptions,
            SelectorForProductPageSize = speedFiltersSettings.SelectorForProductPageSize,
            ProductSelectorsSelector = speedFiltersSettings.ProductSelectorsSelector,
            SelectorForScrolling = speedFiltersSettings.SelectorForScrolling,

            FiltersConditionSpecifications = speedFiltersSettings.FiltersConditionSpecifications,
            FiltersConditionAttributes = speedFiltersSettings.FiltersConditionAttributes,
            AllowSelectFiltersInOneBlock = speedFiltersSettings.AllowSelectFiltersInOneBlock,
            FiltersConditionBetweenBlocks = speedFiltersSettings.FiltersConditionBetweenBlocks,

            HideUnStockProducts = speedFiltersSettings.HideUnStockProducts,
            UseFullTextSearch = speedFiltersSettings.UseFullTextSearch,
            FullTextMode = (int)speedFiltersSettings.FullTextMode
        };

        // Builds the full-text mode options from the enum, with the current mode as the chosen
        // item.
        model.FullTextModeValues = await speedFiltersSettings.FullTextMode.ToSelectListAsync();

        // Adds one option per sort enum member. Value is the member name, which the POST action
        // turns back with Enum.Parse, while Text is a readable form of the same name from
        // ConvertEnum. Only the stored sorting gets Selected.
        foreach (var sortingEnum in Enum.GetValues(typeof(ProductSortingEnum)).Cast<ProductSortingEnum>())
        {
            model.DefaultProductSortingValues.Add(
                new SelectListItem
                {
                    Text = CommonHelper.ConvertEnum(sortingEnum.ToString()),
                    Value = sortingEnum.ToString(),
                    Selected = sortingEnum == speedFiltersSettings.DefaultProductSorting
                });
        }

        // Set after the initializer, next to the sorting list. It could sit in the initializer
        // just as well.
        model.ScrollAfterFiltration = speedFiltersSettings.ScrollAfterFiltration;

        // The zone list is read from disk on each render, so edits to zones.txt show up without a
        // restart.
        await PrepareAvailableWidgetsAsync(model);

        // Fixed choices. The chosen string ("AJAX" or "jQuery") is saved as is in FiltersType.
        model.AvailableFiltersTypes.Add(new SelectListItem { Text = "AJAX", Value = "AJAX" });
        model.AvailableFiltersTypes.Add(new SelectListItem { Text = "jQuery", Value = "jQuery" });

        // Specification, attribute and between-block conditions each get the same two choices, and
        // the chosen text ("AND" or "OR") is stored unchanged.
        model.AvailableFiltersConditionSpecifications.Add(new SelectListItem { Text = "AND", Value = "AND" });
        model.AvailableFiltersConditionSpecifications.Add(new SelectListItem { Text = "OR", Value = "OR" });

        model.AvailableFiltersConditionAttributes.Add(new SelectListItem { Text = "AND", Value = "AND" });
        model.AvailableFiltersConditionAttributes.Add(new SelectListItem { Text = "OR", Value = "OR" });

        model.AvailableFiltersConditionBetweenBlocks.Add(new SelectListItem { Text = "AND", Value = "AND" });
        model.AvailableFiltersConditionBetweenBlocks.Add(new SelectListItem { Text = "OR", Value = "OR" });

        // The override checkboxes only mean something for a single store. At scope 0 they all keep
        // their default false, and the view has nothing to override.
        if (storeId > 0)
        {
            // Each flag is true when the store has its own value for that setting, rather than
            // falling back to the all-stores value. UseFullTextSearch, FullTextMode, showDebugInfo
            // and SerialNumber get no flag, since they are always saved for all stores.
            model.EnableSpeedFilters_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.EnableSpeedFilters, storeId);
            model.UseLazyLoading_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.UseLazyLoading, storeId);
            model.IgnoreDiscountsForCatalog_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.IgnoreDiscountsForCatalog, storeId);
            model.PrepareSpecificationAttributes_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.PrepareSpecificationAttributes, storeId);
            model.WidgetZone_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.WidgetZone, storeId);
            model.FiltersType_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.FiltersType, storeId);
            model.EnableFiltersForCategory_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.EnableFiltersForCategory, storeId);
            model.SkipFiltersforCategories_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.SkipFiltersforCategories, storeId);
            model.EnableFiltersForManufacturer_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.EnableFiltersForManufacturer, storeId);
            model.SkipFiltersforManufacturers_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.SkipFiltersforManufacturers, storeId);
            model.EnableFiltersForVendor_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.EnableFiltersForVendor, storeId);
            model.SkipFiltersforVendors_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.SkipFiltersforVendors, storeId);
            model.EnableFiltersForSearchPage_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.EnableFiltersForSearchPage, storeId);
            model.EnablePriceRangeFilter_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.EnablePriceRangeFilter, storeId);
            model.DefaultClosePriceRange_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.DefaultClosePriceRange, storeId);
            model.EnableSpecificationsFilter_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.EnableSpecificationsFilter, storeId);
            model.DefaultCloseSpecifications_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.DefaultCloseSpecifications, storeId);
            model.EnableAttributesFilter_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.EnableAttributesFilter, storeId);
            model.DefaultCloseAttributes_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.DefaultCloseAttributes, storeId);
            model.EnableManufacturersFilter_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.EnableManufacturersFilter, storeId);
            model.DefaultCloseManufacturers_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.DefaultCloseManufacturers, storeId);
            model.EnableVendorsFilter_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.EnableVendorsFilter, storeId);
            model.DefaultCloseVendors_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.DefaultCloseVendors, storeId);
            model.EnableSubCategoriesFilter_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.EnableSubCategoriesFilter, storeId);
            model.EnableFilterForEachLevelSubCategory_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.EnableFilterForEachLevelSubCategory, storeId);
            model.DefaultCloseSubCategories_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.DefaultCloseSubCategories, storeId);
            model.SelectorForListPanel_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.SelectorForListPanel, storeId);
            model.SelectorForGridPanel_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.SelectorForGridPanel, storeId);
            model.SelectorForPager_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.SelectorForPager, storeId);
            model.SelectorForSortOptions_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.SelectorForSortOptions, storeId);
            model.SelectorForViewOptions_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.SelectorForViewOptions, storeId);
            model.SelectorForProductPageSize_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.SelectorForProductPageSize, storeId);
            model.ProductSelectorsSelector_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.ProductSelectorsSelector, storeId);
            model.SelectorForScrolling_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.SelectorForScrolling, storeId);
            model.DefaultProductSorting_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.DefaultProductSorting, storeId);
            model.ScrollAfterFiltration_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.ScrollAfterFiltration, storeId);
            model.FiltersConditionSpecifications_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.FiltersConditionSpecifications, storeId);
            model.FiltersConditionAttributes_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.FiltersConditionAttributes, storeId);
            model.AllowSelectFiltersInOneBlock_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.AllowSelectFiltersInOneBlock, storeId);
            model.FiltersConditionBetweenBlocks_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.FiltersConditionBetweenBlocks, storeId);
            model.HideUnStockProducts_OverrideForStore =
                await _settingService.SettingExistsAsync(speedFiltersSettings, x => x.HideUnStockProducts, storeId);
        }

        // Registration data from the helper is shown on the page as read-only information, apart
        // from the stored settings.
        model.IsRegisted = _dataPlugin.IsRegisted;
        model.StoreUrl = _dataPlugin.StoreUrl;

        // The notifications are queued before View is returned, so they show on this same render.
        await NotifyLicenseStatusAsync();
        return View(GetViewPath("MelveVo.Plugin.Misc.SpeedFilters/Admin/Views/Configure.cshtml"), model);
    }

    /// <summary>
    /// Runs only when the posted form contains the "save" button's value. Other submits of the same
    /// form are not bound to this action.
    /// </summary>
    [HttpPost]
    [FormValueRequired("save")]
    public async Task<IActionResult> Configure(SpeedFiltersSettingsModel model)
    {
        // The permission is checked again for POST, since it can be called directly without first
        // loading the page.
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        // On a validation failure, the page is rebuilt from the stored settings, so the values the
        // user just posted are not shown again.
        if (!ModelState.IsValid)
            return await Configure();

        //load settings for a chosen store scope
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // The settings are loaded for the same scope the GET showed, then overwritten field by
        // field from the model before anything is saved.
        var speedFiltersSettings = await _settingService.LoadSettingAsync<SpeedFiltersSettings>(storeId);

        speedFiltersSettings.showDebugInfo = model.showDebugInfo;
        // Null or empty becomes an empty string, and anything else is trimmed; for example, "  123
        // " is stored as "123".
        speedFiltersSettings.SerialNumber = string.IsNullOrEmpty(model.SerialNumber) ? "" : model.SerialNumber.Trim();
        speedFiltersSettings.EnableSpeedFilters = model.EnableSpeedFilters;
        speedFiltersSettings.UseLazyLoading = model.UseLazyLoading;
        speedFiltersSettings.IgnoreDiscountsForCatalog = model.IgnoreDiscountsForCatalog;
        speedFiltersSettings.PrepareSpecificationAttributes = model.PrepareSpecificationAttributes;
        speedFiltersSettings.WidgetZone = model.WidgetZone;
        speedFiltersSettings.FiltersType = model.FiltersType;
        speedFiltersSettings.EnableFiltersForCategory = model.EnableFiltersForCategory;
        speedFiltersSettings.SkipFiltersforCategories = model.SkipFiltersforCategories;
        speedFiltersSettings.EnableFiltersForManufacturer = model.EnableFiltersForManufacturer;
        speedFiltersSettings.SkipFiltersforManufacturers = model.SkipFiltersforManufacturers;
        speedFiltersSettings.EnableFiltersForVendor = model.EnableFiltersForVendor;
        speedFiltersSettings.SkipFiltersforVendors = model.SkipFiltersforVendors;
        speedFiltersSettings.EnableFiltersForSearchPage = model.EnableFiltersForSearchPage;
        speedFiltersSettings.EnablePriceRangeFilter = model.EnablePriceRangeFilter;
        speedFiltersSettings.DefaultClosePriceRange = model.DefaultClosePriceRange;
        speedFiltersSettings.EnableSpecificationsFilter = model.EnableSpecificationsFilter;
        speedFiltersSettings.DefaultCloseSpecifications = model.DefaultCloseSpecifications;
        speedFiltersSettings.EnableAttributesFilter = model.EnableAttributesFilter;
        speedFiltersSettings.DefaultCloseAttributes = model.DefaultCloseAttributes;
        speedFiltersSettings.EnableManufacturersFilter = model.EnableManufacturersFilter;
        speedFiltersSettings.DefaultCloseManufacturers = model.DefaultCloseManufacturers;
        speedFiltersSettings.EnableVendorsFilter = model.EnableVendorsFilter;
        speedFiltersSettings.DefaultCloseVendors = model.DefaultCloseVendors;
        speedFiltersSettings.EnableSubCategoriesFilter = model.EnableSubCategoriesFilter;
        speedFiltersSettings.EnableFilterForEachLevelSubCategory = model.EnableFilterForEachLevelSubCategory;
        speedFiltersSettings.DefaultCloseSubCategories = model.DefaultCloseSubCategories;
        speedFiltersSettings.SelectorForListPanel = model.SelectorForListPanel;
        speedFiltersSettings.SelectorForGridPanel = model.SelectorForGridPanel;
        speedFiltersSettings.SelectorForPager = model.SelectorForPager;
        speedFiltersSettings.SelectorForSortOptions = model.SelectorForSortOptions;
        speedFiltersSettings.SelectorForViewOptions = model.SelectorForViewOptions;
        speedFiltersSettings.SelectorForProductPageSize = model.SelectorForProductPageSize;
        speedFiltersSettings.ProductSelectorsSelector = model.ProductSelectorsSelector;
        speedFiltersSettings.SelectorForScrolling = model.SelectorForScrolling;
        // An empty or missing value keeps the sorting already stored. Otherwise the posted name
        // must match an enum member exactly, since Enum.Parse is case-sensitive here and throws
        // ArgumentException for any other text.
        if (!string.IsNullOrEmpty(model.DefaultProductSorting))
        {
            speedFiltersSettings.DefaultProductSorting = (ProductSortingEnum)Enum.Parse(typeof(ProductSortingEnum), model.DefaultProductSorting);
        }
        speedFiltersSettings.ScrollAfterFiltration = model.ScrollAfterFiltration;
        speedFiltersSettings.FiltersConditionSpecifications = model.FiltersConditionSpecifications;
        speedFiltersSettings.FiltersConditionAttributes = model.FiltersConditionAttributes;
        speedFiltersSettings.AllowSelectFiltersInOneBlock = model.AllowSelectFiltersInOneBlock;
        speedFiltersSettings.FiltersConditionBetweenBlocks = model.FiltersConditionBetweenBlocks;
        speedFiltersSettings.HideUnStockProducts = model.HideUnStockProducts;

        speedFiltersSettings.UseFullTextSearch = model.UseFullTextSearch;
        // The posted int is cast with no range check, so a number outside the enum is stored as it
        // arrives.
        speedFiltersSettings.FullTextMode = (FulltextSearchMode)model.FullTextMode;

        // These four are saved with store id 0 whatever the current scope, so they always apply to
        // all stores. Passing false skips the per-call cache clear, and the cache is cleared once
        // after all saves instead.
        await _settingService.SaveSettingAsync(speedFiltersSettings, x => x.UseFullTextSearch, 0, false); 
        await _settingService.SaveSettingAsync(speedFiltersSettings, x => x.FullTextMode, 0, false);
        await _settingService.SaveSettingAsync(speedFiltersSettings, x => x.showDebugInfo, 0, false);
        await _settingService.SaveSettingAsync(speedFiltersSettings, x => x.SerialNumber, 0, false);
        
        // At scope 0 each value is saved as the all-stores default. For one store, it is saved as
        // that store's value when its override box is ticked, and otherwise the store's own value
        // is removed so the default applies. Each call again defers the cache clear.
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.EnableSpeedFilters, model.EnableSpeedFilters_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.UseLazyLoading, model.UseLazyLoading_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.IgnoreDiscountsForCatalog, model.IgnoreDiscountsForCatalog_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.PrepareSpecificationAttributes, model.PrepareSpecificationAttributes_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.WidgetZone, model.WidgetZone_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.FiltersType, model.FiltersType_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.EnableFiltersForCategory, model.EnableFiltersForCategory_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.SkipFiltersforCategories, model.SkipFiltersforCategories_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.EnableFiltersForManufacturer, model.EnableFiltersForManufacturer_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.SkipFiltersforManufacturers, model.SkipFiltersforManufacturers_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.EnableFiltersForVendor, model.EnableFiltersForVendor_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.SkipFiltersforVendors, model.SkipFiltersforVendors_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.EnableFiltersForSearchPage, model.EnableFiltersForSearchPage_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.EnablePriceRangeFilter, model.EnablePriceRangeFilter_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.DefaultClosePriceRange, model.DefaultClosePriceRange_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.EnableSpecificationsFilter, model.EnableSpecificationsFilter_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.DefaultCloseSpecifications, model.DefaultCloseSpecifications_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.EnableAttributesFilter, model.EnableAttributesFilter_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.DefaultCloseAttributes, model.DefaultCloseAttributes_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.EnableManufacturersFilter, model.EnableManufacturersFilter_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.DefaultCloseManufacturers, model.DefaultCloseManufacturers_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.EnableVendorsFilter, model.EnableVendorsFilter_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.DefaultCloseVendors, model.DefaultCloseVendors_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.EnableSubCategoriesFilter, model.EnableSubCategoriesFilter_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.EnableFilterForEachLevelSubCategory, model.EnableFilterForEachLevelSubCategory_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.DefaultCloseSubCategories, model.DefaultCloseSubCategories_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.SelectorForListPanel, model.SelectorForListPanel_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.SelectorForGridPanel, model.SelectorForGridPanel_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.SelectorForPager, model.SelectorForPager_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.SelectorForSortOptions, model.SelectorForSortOptions_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.SelectorForViewOptions, model.SelectorForViewOptions_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.SelectorForProductPageSize, model.SelectorForProductPageSize_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.ProductSelectorsSelector, model.ProductSelectorsSelector_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.SelectorForScrolling, model.SelectorForScrolling_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.DefaultProductSorting, model.DefaultProductSorting_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.ScrollAfterFiltration, model.ScrollAfterFiltration_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.FiltersConditionSpecifications, model.FiltersConditionSpecifications_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.FiltersConditionAttributes, model.FiltersConditionAttributes_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.AllowSelectFiltersInOneBlock, model.AllowSelectFiltersInOneBlock_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.FiltersConditionBetweenBlocks, model.FiltersConditionBetweenBlocks_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(speedFiltersSettings, x => x.HideUnStockProducts, model.HideUnStockProducts_OverrideForStore, storeId, false);

        //now clear settings cache
        await _settingService.ClearCacheAsync();
        //cache
        await _cacheManager.RemoveByPrefixAsync("Nop.setting.");

        // Runs only after every value, including SerialNumber, has been saved and both the
        // settings cache and cached entries with the settings prefix have been cleared.
        await _dataPlugin.RefreshRegisterAsync();

        // Queued before the page is rebuilt, so it appears with any registration errors that
        // Configure adds.
        SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Misc.MelveVo.SpeedFilters.Saved"));
        // Renders the page directly instead of redirecting, so the browser keeps the POST URL. The
        // GET logic reloads the settings just saved and checks permission once more.
        return await Configure();
    }

    /// <summary>
    /// Empties the plugin log file through the helper and sends the user back to the settings page.
    /// The only awaited step is the permission check.
    /// </summary>
    public async Task<IActionResult> ClearLogFile()
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        _logFile.ClearLogFile();
        return RedirectToAction("Configure", "SpeedFiltersSettings", new { area = AreaNames.ADMIN });
    }

    /// <summary>
    /// Sends the log file as a plain-text download named after the log file's path. If the helper
    /// returns no content (null), the user is redirected to the settings page instead.
    /// </summary>
    public async Task<IActionResult> GetLogFile()
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        // The whole file is read into memory before it is returned, so the download holds the log
        // as it was at that moment.
        var logFileContent = await _logFile.ReadAllBytesAsync();
        if (logFileContent != null)
            return File(logFileContent, MimeTypes.TextPlain, Path.GetFileName(_logFile.GetLogFilePath()));

        return RedirectToAction("Configure", "SpeedFiltersSettings", new { area = AreaNames.ADMIN });
    }
}
