/*
 * Renders a storefront filter widget only on catalog category, manufacturer, vendor and search
 * pages and on the plugin's custom specification-filter route. InvokeAsync reads the controller
 * and action from route data, then applies settings switches, a license status check and per-page
 * skip lists, returning empty content whenever a gate fails. Requests that pass collect a
 * category, manufacturer or vendor id, a search model parsed from the query string, or a list of
 * specification ids. It hands these to the filter service, converts the returned price bounds into
 * the working currency and renders the view resolved for the current theme.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Catalog;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Vendors;
using Nop.Services.Directory;
using MelveVo.Plugin.Misc.SpeedFilters.Services;
using MelveVo.Plugin.Misc.SpeedFilters.Domain;
using MelveVo.Plugin.Misc.SpeedFilters.Helpers;
using MelveVo.Plugin.Misc.SpeedFilters.Logger;
using Nop.Services.Logging;
using Nop.Web.Framework.Components;
using System.Linq;

namespace MelveVo.Plugin.Misc.SpeedFilters.Components;

[ViewComponent(Name = "SpeedFilters")]
public class SpeedFiltersViewComponent : NopViewComponent
{
    private readonly ISpeedFiltersService _speedFiltersService;
    private readonly IWorkContext _workContext;
    private readonly ISettingService _settingService;
    private readonly IPriceFormatter _priceFormatter;
    private readonly ICurrencyService _currencyService;
    private readonly CatalogSettings _catalogSettings;
    private readonly VendorSettings _vendorSettings;
    private readonly SpeedFiltersSettings _speedFiltersSettings;
    private readonly TestDataPlugin _vsn;
    /// <summary>
    /// Read once from settings in the constructor, so debug output follows the settings instance
    /// injected when the component is built.
    /// </summary>
    private readonly bool _showDebuginfo;
    private readonly ZENDATRALogger _zendatraLogger;
    private readonly ILogger _logger;
    /// <summary>
    /// Never set to true within this class; its value is copied onto each model, where true would
    /// let an otherwise empty filter set still render.
    /// </summary>
    private bool _skipFirstLoadingForFilters = false;

    public SpeedFiltersViewComponent(ISpeedFiltersService speedFiltersService, IWorkContext workContext,
        IPriceFormatter priceFormatter, ICurrencyService currencyService, ISettingService settingService, CatalogSettings catalogSettings, VendorSettings vendorSettings,
        SpeedFiltersSettings speedFiltersSettings, TestDataPlugin vsn, ZENDATRALogger zendatraLogger, ILogger logger)
    {
        _speedFiltersService = speedFiltersService;
        _workContext = workContext;
        _settingService = settingService;
        _priceFormatter = priceFormatter;
        _currencyService = currencyService;
        _catalogSettings = catalogSettings;
        _vendorSettings = vendorSettings;
        _speedFiltersSettings = speedFiltersSettings;
        _vsn = vsn;
        _showDebuginfo = _speedFiltersSettings.showDebugInfo;
        _zendatraLogger = zendatraLogger;
        _logger = logger;
    }

    /// <summary>
    /// Writes to the plugin logger only when debug info is enabled; otherwise the call does
    /// nothing.
    /// </summary>
    private async Task DebugMessageAsync(string message)
    {
        if (_showDebuginfo)
        {
            await _zendatraLogger.LogMessageAsync(message);
        }
    }

    /// <summary>
    /// Formats a whole-number price and drops a two-digit decimal tail, e.g. "$1,250.00" has '.' at
    /// Length-3 and becomes "$1,250", and "12,00" becomes "12". Strings of three characters or
    /// fewer are returned unchanged.
    /// </summary>
    private async Task<string> FormatPriceInAnyWayAsync(int price)
    {
        string res = await _priceFormatter.FormatPriceAsync(price);
        if (res.Length > 3)
        {
            // Either separator counts, so both dot and comma decimal cultures are trimmed;
            // comparing with Length-3 means exactly two characters follow the separator.
            if (res.LastIndexOf('.') == res.Length - 3 || res.LastIndexOf(',') == res.Length - 3)
            {
                res = res.Substring(0, res.Length - 3);
            }
        }
        return res;
    }

    /// <summary>
    /// True when actualV appears in a comma-separated id list; entries are trimmed and unparsable
    /// ones ignored, e.g. 7 against " 3, x,7" returns true. An empty list or an id of 0 returns
    /// false.
    /// </summary>
    private bool CheckIfContains(int actualV, string valuesStr)
    {
        if (String.IsNullOrEmpty(valuesStr))
            return false;

        if (actualV == 0)
            return false;

        var values = valuesStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

        return values.Select(x => x.Trim()).Any(s => {
            int prevIdTocheck = 0;
            if (int.TryParse(s, out prevIdTocheck) && prevIdTocheck == actualV)
            {
                return true;
            }
            return false;
        });
    }

    /// <summary>
    /// Every early return yields empty content, so the widget zone renders nothing for pages or
    /// settings that do not qualify.
    /// </summary>
    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        if (!_speedFiltersSettings.EnableSpeedFilters)
        {
            return Content("");
        }
        string controller = "";
        string action = "";
        var routeData = RouteData;
        // A route value that is not a string makes the cast throw; the catch turns that into empty
        // names, which end the call just below.
        try
        {
            controller = (string)routeData.Values[@"controller"];
            action = (string)routeData.Values[@"action"];
        }
        catch
        {
            controller = "";
            action = "";
        }
        if (string.IsNullOrEmpty(controller) || string.IsNullOrEmpty(action))
        {
            return Content("");
        }
        // Only these five controller and action pairs pass; the empty branch simply falls through
        // to the rest of the method.
        if ((controller == @"Catalog" && (action == @"Category" || action == @"Manufacturer" || action == @"Vendor" || action == @"Search")) || (controller == @"SpeedFilters" && action == @"CustomSpecFilter"))
        {

        }
        else
        {
            return Content("");
        }
        await DebugMessageAsync(@"当前页面: 控制器: " + controller + @" 操作: " + action);
        LicenseStatus ls;
        // Any failure while reading the license status hides the widget; the error is logged, and
        // a failure in logging itself is swallowed so it cannot escape.
        try
        {
            ls = await _vsn.GetLicenseStatusAsync();
        }
        catch (Exception ex)
        {
            try
            {
                await _logger.ErrorAsync(ex.Message, ex, null);
            }
            catch
            {
            }
            return Content("");
        }
        // Expired and trial-expired statuses hide the widget; any other status continues.
        if (ls == LicenseStatus.Expired || ls == LicenseStatus.TrialExpired)
        {
            await DebugMessageAsync(@"许可证状态: " + ls + @" 请申请许可证!");
            return Content("");
        }
        int categoryId = 0;
        int manufacturerId = 0;
        int vendorId = 0;
        SearchModel searchModel = new SearchModel();
        List<int> specIds = new List<int>();
        // A category id that is missing, not a boxed int, or 0 hides the widget, as does an id
        // listed in SkipFiltersforCategories.
        if (controller == @"Catalog" && action == @"Category")
        {
            if (!_speedFiltersSettings.EnableFiltersForCategory)
            {
                return Content("");
            }
            try
            {
                categoryId = (int)routeData.Values[@"categoryId"];
            }
            catch
            {
                categoryId = 0;
            }
            if (categoryId == 0)
            {
                return Content("");
            }
            if (!String.IsNullOrWhiteSpace(_speedFiltersSettings.SkipFiltersforCategories))
            {
                if (CheckIfContains(categoryId, _speedFiltersSettings.SkipFiltersforCategories))
                {
                    return Content("");
                }
            }
        }
        // Same rules as categories, using the manufacturer switch, route value and skip list.
        if (controller == @"Catalog" && action == @"Manufacturer")
        {
            if (!_speedFiltersSettings.EnableFiltersForManufacturer)
            {
                return Content("");
            }
            try
            {
                manufacturerId = (int)routeData.Values[@"manufacturerId"];
            }
            catch
            {
                manufacturerId = 0;
            }
            if (manufacturerId == 0)
            {
                return Content("");
            }
            if (!String.IsNullOrWhiteSpace(_speedFiltersSettings.SkipFiltersforManufacturers))
            {
                if (CheckIfContains(manufacturerId, _speedFiltersSettings.SkipFiltersforManufacturers))
                {
                    return Content("");
                }
            }
        }
        // Same rules as categories, using the vendor switch, route value and skip list.
        if (controller == @"Catalog" && action == @"Vendor")
        {
            if (!_speedFiltersSettings.EnableFiltersForVendor)
            {
                return Content("");
            }
            try
            {
                vendorId = (int)routeData.Values[@"vendorId"];
            }
            catch
            {
                vendorId = 0;
            }
            if (vendorId == 0)
            {
                return Content("");
            }
            if (!String.IsNullOrWhiteSpace(_speedFiltersSettings.SkipFiltersforVendors))
            {
                if (CheckIfContains(vendorId, _speedFiltersSettings.SkipFiltersforVendors))
                {
                    return Content("");
                }
            }
        }
        if (controller == @"Catalog" && action == @"Search")
        {
            if (!_speedFiltersSettings.EnableFiltersForSearchPage)
            {
                return Content("");
            }
            //simple check that request contains query string with keys
            if (!HttpContext.Request.Query.ContainsKey(@"q"))
            {
                return Content("");
            }
            searchModel = SearchModel.FromQueryString(HttpContext.Request.QueryString.Value, _vendorSettings.AllowSearchByVendor);
            // A search term shorter than the catalog minimum hides the widget instead of building
            // filters for a search that would not run.
            if (searchModel.QueryStringForSearch.Length < _catalogSettings.ProductSearchTermMinimumLength)
            {
                return Content("");
            }
            searchModel.Enabled = true;
            // RawUrl is cut down to its query part, e.g. "/search?q=tv&pagesize=12" becomes
            // "q=tv&pagesize=12"; without a '?' after position 0 it keeps the path unchanged.
            searchModel.RawUrl = Request.Path + Request.QueryString;
            if (String.IsNullOrWhiteSpace(searchModel.RawUrl))
            {
                searchModel.RawUrl = "";
            }
            int index;
            if (searchModel.RawUrl.IndexOf('?') > 0)
            {
                index = searchModel.RawUrl.IndexOf('?');
                searchModel.RawUrl = searchModel.RawUrl.Substring(index + 1);
            }
        }
        if (controller == @"SpeedFilters" && action == @"CustomSpecFilter")
        {
            int id;
            try
            {
                // The comma-separated ids are parsed one by one and unparsable entries are
                // skipped; a missing value throws inside the try and leaves the list empty, which
                // then hides the widget.
                string strspecIds = (string)routeData.Values[@"specIds"];
                if (_showDebuginfo)
                {
                    await DebugMessageAsync(@"规范属性筛选: " + strspecIds);
                }
                foreach (var s in strspecIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (Int32.TryParse(s, out id))
                    {
                        specIds.Add(id);
                    }
                }
            }
            catch
            {

            }
            if (!specIds.Any())
            {
                return Content("");
            }
        }
        // Final guard that at least one source of filter input was found before the service is
        // called.
        if (categoryId == 0 && manufacturerId == 0 && vendorId == 0 && !searchModel.Enabled && !specIds.Any())
        {
            return Content("");
        }
        SpeedFilter model = await _speedFiltersService.GetSpeedFiltersAsync(categoryId, manufacturerId, vendorId, searchModel, specIds);
        // A null model or one flagged with an error hides the widget.
        if (model == null || model.hasError)
        {
            return Content("");
        }
        //load filters if model.PriceMin =PriceMax
        model.SkipFirstLoadingForFilters = _skipFirstLoadingForFilters;
        // Hides the widget when every filter list is empty and the base price bounds truncate to
        // the same integer, e.g. 10.2 and 10.9 both give 10, unless SkipFirstLoadingForFilters is
        // set.
        if (!model.specificationAttributes.Any() && !model.specificationAttributeOptions.Any()
        && !model.productAttributes.Any() && !model.productAttributesOptions.Any()
        && !model.sfManufacturers.Any() && !model.sfVendors.Any() && !model.SubCategories.Any() && (int)model.PriceMinBase == (int)model.PriceMaxBase
        && !model.SkipFirstLoadingForFilters)
        {
            return Content("");
        }
        if (_speedFiltersSettings.EnablePriceRangeFilter)
        {
            // Both bounds are converted to the working currency and truncated to int; when the
            // range filter setting is off, these fields are left as the service returned them.
            model.PriceMin = (int)await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(model.PriceMinBase, await _workContext.GetWorkingCurrencyAsync());
            model.PriceMax = (int)await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(model.PriceMaxBase, await _workContext.GetWorkingCurrencyAsync());
            // Formatted labels are set only for a real range; equal bounds after truncation, such
            // as 10.4 and 10.9 both giving 10, switch the price range filter off on the model.
            if (model.PriceMin < model.PriceMax)
            {
                model.PriceMinStr = await FormatPriceInAnyWayAsync(model.PriceMin);
                model.PriceMaxStr = await FormatPriceInAnyWayAsync(model.PriceMax);
            }
            else
            {
                model.EnablePriceRangeFilter = false;
            }
        }
        if (_showDebuginfo)
        {
            await DebugMessageAsync(@"SkipFirstLoadingForFilters=" + _skipFirstLoadingForFilters);
        }
        // The view path comes from the theme helper, so a theme-specific SpeedFilters view can be
        // chosen.
        return await base.ViewAsync(await ResolveViewPathHelper.GetThemesPathAsync(@"SpeedFilters"), model);
    }
}
