/*
 * Renders the storefront filter widget for category, manufacturer, vendor, search and
 * products-by-specification pages. InvokeAsync reads the controller and action from the route and
 * returns empty content whenever the plugin or that page type is switched off, the page's entity
 * id is missing or zero, or the id is in a comma-separated skip list. It then collects the one
 * input that fits the page: an entity id, search options from the query string, or a list of
 * specification ids. It passes them to the speed filters service to build the model. The component
 * then sets the skip-first-loading flag, drops models with nothing to show, converts and formats
 * the price range in the working currency, and renders the view at a theme-resolved path.
 */
using MelveVo.Plugin.Misc.SpeedFilters.Domain;
using MelveVo.Plugin.Misc.SpeedFilters.Helpers;
using MelveVo.Plugin.Misc.SpeedFilters.Logger;
using MelveVo.Plugin.Misc.SpeedFilters.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Web.Framework.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.SpeedFilters.Components
{
    [ViewComponent(Name = "SpeedFilters")]
    public class SpeedFiltersViewComponent : NopViewComponent
    {
        #region Fields

        private readonly ISpeedFiltersService _SpeedFiltersService;

        private readonly IWorkContext _workContext;

        private readonly ISettingService _settingService;
        private readonly IPriceFormatter _priceFormatter;
        private readonly ICurrencyService _currencyService;
        private readonly CatalogSettings _catalogSettings;
        private readonly SpeedFiltersSettings _SpeedFiltersSettings;
        /// <summary>
        /// Copied from showDebugInfo in the constructor; it gates every debug log write in this
        /// component.
        /// </summary>
        private bool logDebug;
        /// <summary>
        /// Built per component instance with the same debug flag, not taken from dependency
        /// injection.
        /// </summary>
        private readonly ZENDATRALogger _FNSlogger;
        /// <summary>
        /// Stays false until _setSkipFirstLoadingSettingAsync runs just before the model is checked
        /// for content.
        /// </summary>
        private bool _skipFirstLoadingForFilters;


        #endregion

        #region Ctor
        /// <summary>
        /// Besides storing the injected services, reads the debug setting once and creates the
        /// logger from it.
        /// </summary>
        public SpeedFiltersViewComponent(
            ISpeedFiltersService speedFiltersService,
            IWorkContext workContext,
            IPriceFormatter priceFormatter,
            ICurrencyService currencyService,
            ISettingService settingService,
            CatalogSettings catalogSettings,
            SpeedFiltersSettings speedFiltersSettings

        )
        {
            _SpeedFiltersService = speedFiltersService;
            _workContext = workContext;
            _settingService = settingService;
            _priceFormatter = priceFormatter;
            _currencyService = currencyService;
            _catalogSettings = catalogSettings;
            _SpeedFiltersSettings = speedFiltersSettings;

            logDebug = _SpeedFiltersSettings.showDebugInfo;
            _FNSlogger = new ZENDATRALogger(logDebug);


        }


        #endregion


        #region private methods

        /// <summary>
        /// Writes to the plugin log only when debug info is on, so callers may call it
        /// unconditionally.
        /// </summary>
        private async Task _FNSlogMessAsync(string message)
        {
            if (logDebug)
            {
                await _FNSlogger.LogMessageAsync(message);
            }
        }

        /// <summary>
        /// Any default sorting other than Position sets the flag to true. With Position, the flag
        /// is true only when the setting stored under SettingName is true and the one under
        /// catSettingName is false. Missing settings read as false, so a store with neither stored
        /// gets false.
        /// </summary>
        private async Task _setSkipFirstLoadingSettingAsync()
        {
            if (_SpeedFiltersSettings.DefaultProductSorting == ProductSortingEnum.Position)
            {
                _skipFirstLoadingForFilters = false;
                if (await _settingService.GetSettingByKeyAsync(SpeedFiltersSavepriDefaults.SettingName, false))
                {
                    if (!await _settingService.GetSettingByKeyAsync(SpeedFiltersSavepriDefaults.catSettingName, false))
                    {
                        _skipFirstLoadingForFilters = true;
                    }
                }
            }
            else
            {
                _skipFirstLoadingForFilters = true;
            }
        }

        /// <summary>
        /// Returns true when the id appears in the comma-separated list. An empty list or an id of
        /// 0 gives false. Example: list "5, 12,,x" and id 12 split into "5", "12", "x" after
        /// trimming; "x" fails to parse and is skipped, and 12 matches, giving true.
        /// </summary>
        private bool _skipFilterOn(int skipEntityId, string skipEntityIds)
        {
            if (string.IsNullOrEmpty(skipEntityIds))
            {
                return false;
            }
            if (skipEntityId == 0)
            {
                return false;
            }
            var skipCategoryIdArr = skipEntityIds
                .Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim());

            foreach (var skipCategoryString in skipCategoryIdArr)
            {
                var catForCheck = 0;
                if (int.TryParse(skipCategoryString, out catForCheck) && catForCheck == skipEntityId)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Formats the whole-number price in the working currency, then cuts the last three
        /// characters when a '.' or ',' sits third from the end, that is, before two trailing
        /// decimal digits. Example: "$1,250.00" has length 9 and its last '.' at index 6, which
        /// equals 9 - 3, so the result is "$1,250". When anything follows the decimals, such as a
        /// trailing symbol, nothing is cut.
        /// </summary>
        private async Task<string> _getFormatedPriceAsync(int price)
        {
            var formattedPrice_wNoSeparators = await _priceFormatter.FormatPriceAsync((decimal)price);

            if (formattedPrice_wNoSeparators.Length > 3)
            {
                //get rid off separators and end zeroes
                if (formattedPrice_wNoSeparators.LastIndexOf('.') == formattedPrice_wNoSeparators.Length - 3 ||
                    formattedPrice_wNoSeparators.LastIndexOf(',') == formattedPrice_wNoSeparators.Length - 3)
                {
                    formattedPrice_wNoSeparators = formattedPrice_wNoSeparators.Substring(0, formattedPrice_wNoSeparators.Length - 3);
                }
            }

            return formattedPrice_wNoSeparators;
        }

        #endregion

        #region Method
        /// <summary>
        /// Every early exit returns Content(""), so the zone renders nothing instead of an error.
        /// Only one page branch below can match, because each compares the action with a different
        /// value.
        /// </summary>
        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            if (!_SpeedFiltersSettings.EnableSpeedFilters)
            {
                return Content("");
            }

            var controller = "";
            var action = "";
            var routeData = this.RouteData;
            // A missing route value yields null, and a non-string value makes the cast throw.
            // Either way both names end up empty and the method exits below.
            try
            {
                controller = (string)routeData.Values["controller"];
                action = (string)routeData.Values["action"];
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

            if (logDebug)
            {
                await _FNSlogMessAsync($"controller={controller}, action={action}");
            }

            var categoryId = 0;
            var manufacturerId = 0;
            var vendorId = 0;
            SearchModel searchModel = new SearchModel();
            var specIds = new List<int>();

            // Every branch compares the controller name with this value and the action name with
            // its own literal, using case-sensitive ==.
            string strActionNameForCategoryPage = "category";
            string strActionNameForProductsByspecificationIds = "productsbyspecificationids";


            #region category

            // The category id must be a boxed int in the route values. Any other type throws on
            // the cast and is treated as 0, which suppresses the widget.
            if (controller == strActionNameForCategoryPage && action == "category")
            {
                if (!_SpeedFiltersSettings.EnableFiltersForCategory)
                {
                    return Content("");
                }

                try
                {
                    categoryId = (int)routeData.Values["categoryId"];
                }
                catch
                {
                    categoryId = 0;
                }

                if (categoryId == 0)
                {
                    return Content("");
                }

                // A category listed in the skip setting gets no widget even when category filters
                // are enabled.
                if (!string.IsNullOrWhiteSpace(_SpeedFiltersSettings.SkipFiltersforCategories))
                {
                    if (_skipFilterOn(categoryId, _SpeedFiltersSettings.SkipFiltersforCategories))
                    {
                        return Content("");
                    }
                }
            }

            #endregion

            #region Manufacturer

            // Follows the category branch: the setting must be on, the route id must be a non-zero
            // int, and the id must not be in the manufacturer skip list.
            if (controller == strActionNameForCategoryPage && action == "manufacturer")
            {
                if (!_SpeedFiltersSettings.EnableFiltersForManufacturer)
                {
                    return Content("");
                }

                try
                {
                    manufacturerId = (int)routeData.Values["manufacturerId"];
                }
                catch
                {
                    manufacturerId = 0;
                }

                if (manufacturerId == 0)
                {
                    return Content("");
                }

                if (!string.IsNullOrWhiteSpace(_SpeedFiltersSettings.SkipFiltersforManufacturers))
                {
                    if (_skipFilterOn(manufacturerId, _SpeedFiltersSettings.SkipFiltersforManufacturers))
                    {
                        return Content("");
                    }
                }
            }

            #endregion

            #region Vendor

            // Same checks as the manufacturer branch, using the vendor id and the vendor skip
            // list.
            if (controller == strActionNameForCategoryPage && action == "vendor")
            {
                if (!_SpeedFiltersSettings.EnableFiltersForVendor)
                {
                    return Content("");
                }

                try
                {
                    vendorId = (int)routeData.Values["vendorId"];
                }
                catch
                {
                    vendorId = 0;
                }

                if (vendorId == 0)
                {
                    return Content("");
                }

                if (!string.IsNullOrWhiteSpace(_SpeedFiltersSettings.SkipFiltersforVendors))
                {
                    if (_skipFilterOn(vendorId, _SpeedFiltersSettings.SkipFiltersforVendors))
                    {
                        return Content("");
                    }
                }
            }

            #endregion

            #region Search - update 4.3.4

            // Search pages need a "q" parameter whose trimmed length reaches the catalog's minimum
            // search term length. For example, with a minimum of 3, "  ab " trims to "ab" of
            // length 2, and no widget is shown.
            if (controller == strActionNameForCategoryPage && action == "search")
            {
                if (!_SpeedFiltersSettings.EnableFiltersForSearchPage)
                {
                    return Content("");
                }

                if (!HttpContext.Request.Query.ContainsKey("q"))
                {
                    return Content("");
                }

                var strQueryForSearch = HttpContext.Request.Query["q"].ToString() ?? "";
                strQueryForSearch = strQueryForSearch.Trim();

                var searchTermMinLenght = _catalogSettings.ProductSearchTermMinimumLength;

                if (strQueryForSearch.Length < searchTermMinLenght)
                {
                    return Content("");
                }

                searchModel.Enabled = true;
                searchModel.QueryStringForSearch = strQueryForSearch;

                // The advanced options are read only when "advs" is present. Flags count only when
                // they equal "true" ignoring case. An empty or unparsable cid, mid, pf or pt
                // leaves that search model value at its default.
                if (HttpContext.Request.Query.ContainsKey("advs"))//extended search = advs query string parameter
                {
                    var strAdvancedSearch = HttpContext.Request.Query["advs"].ToString() ?? "";
                    if (strAdvancedSearch.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                    {
                        searchModel.AdvancedSearch = true;
                    }

                    var strSearchIncludingSubCategories = HttpContext.Request.Query["isc"].ToString() ?? "";
                    if (strSearchIncludingSubCategories.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                    {
                        searchModel.IncludeSubCategories = true;
                    }

                    var strSearchInDescriptions = HttpContext.Request.Query["sid"].ToString() ?? "";
                    if (strSearchInDescriptions.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                    {
                        searchModel.SearchInDescriptions = true;
                    }

                    if (HttpContext.Request.Query.ContainsKey("cid"))
                    {
                        if (!string.IsNullOrWhiteSpace(HttpContext.Request.Query["cid"].ToString()))
                        {
                            var intcid = 0;
                            if (int.TryParse(HttpContext.Request.Query["cid"].ToString(), out intcid))
                            {
                                searchModel.CategoryId = intcid;
                            }
                        }
                    }

                    if (HttpContext.Request.Query.ContainsKey("mid"))
                    {
                        if (!string.IsNullOrWhiteSpace(HttpContext.Request.Query["mid"].ToString()))
                        {
                            var intmid = 0;
                            if (int.TryParse(HttpContext.Request.Query["mid"].ToString(), out intmid))
                            {
                                searchModel.ManufacturerId = intmid;
                            }
                        }
                    }
                    if (HttpContext.Request.Query.ContainsKey("pf"))
                    {
                        if (!string.IsNullOrWhiteSpace(HttpContext.Request.Query["pf"].ToString()))
                        {
                            decimal decpf;
                            // decimal.TryParse here uses the current culture, so the decimal
                            // separator accepted depends on the request culture.
                            if (decimal.TryParse(HttpContext.Request.Query["pf"].ToString(), out decpf))
                            {
                                searchModel.PriceMin = decpf;
                            }
                        }
                    }

                    if (HttpContext.Request.Query.ContainsKey("pt"))
                    {
                        if (!string.IsNullOrWhiteSpace(HttpContext.Request.Query["pt"].ToString()))
                        {
                            decimal decpt;
                            if (decimal.TryParse(HttpContext.Request.Query["pt"].ToString(), out decpt))
                            {
                                searchModel.PriceMax = decpt;
                            }
                        }
                    }
                }

                // RawUrl keeps only the query string without the '?'. For example,
                // "/search?q=shoe&advs=true" becomes "q=shoe&advs=true". Without a '?', the whole
                // path is kept.
                searchModel.RawUrl = this.Request.Path + this.Request.QueryString;
                if (string.IsNullOrWhiteSpace(searchModel.RawUrl)) searchModel.RawUrl = "";
                if (searchModel.RawUrl.IndexOf('?') > 0)
                {
                    var index = searchModel.RawUrl.IndexOf('?');
                    searchModel.RawUrl = (searchModel.RawUrl).Substring(index + 1);
                }
            }

            #endregion

            #region ProductsBySpecAttr

            // Reads the specification ids from the comma-separated route value. A missing value
            // makes Split throw, and the empty catch swallows it. Non-numeric entries are skipped,
            // so "3,a,7" gives [3, 7]. If no ids remain, nothing is rendered.
            if (controller == strActionNameForCategoryPage && action == strActionNameForProductsByspecificationIds)
            {
                try
                {
                    string strspecIds = (string)routeData.Values["specificationIds"];

                    if (logDebug)
                    {
                        await _FNSlogMessAsync($@"specIds={strspecIds}");
                    }

                    var parsSpecIds = strspecIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var specId in parsSpecIds)
                    {
                        var specIdInt = 0;
                        if (int.TryParse(specId, out specIdInt))
                        {
                            specIds.Add(specIdInt);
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

            #endregion

            // Catches requests for any other controller or action, where nothing above set an
            // input, so the service is never called without one.
            if (categoryId == 0 && manufacturerId == 0 && vendorId == 0 && !searchModel.Enabled && !specIds.Any())
            {
                return Content("");
            }

            //let's get data now
            var model = await _SpeedFiltersService.GetSpeedFiltersAsync(categoryId, manufacturerId, vendorId, searchModel, specIds);

            // A null model or one flagged with an error is hidden rather than rendered partly
            // filled.
            if (model == null || model.hasError)
            {
                return Content("");
            }

            // Must run before the emptiness check below, because that check reads
            // SkipFirstLoadingForFilters from the model.
            await _setSkipFirstLoadingSettingAsync();
            model.SkipFirstLoadingForFilters = _skipFirstLoadingForFilters;

            //no filters in model -> nothing to show
            if (!model.specificationAttributes.Any()
                && !model.specificationAttributeOptions.Any()
                && !model.productAttributes.Any()
                && !model.productAttributesOptions.Any()
                && !model.sfManufacturers.Any()
                && !model.sfVendors.Any()
                && !model.SubCategories.Any()
                && (int)model.PriceMinBase == (int)model.PriceMaxBase
                && !model.SkipFirstLoadingForFilters
                )
            {
                // Reached only when every filter list is empty and the base prices are equal after
                // truncation. For example, 10.2 and 10.9 both truncate to 10. Even then, a true
                // skip-first-loading flag keeps the widget, so it can load its filters later.
                return Content("");
            }

            // The base prices are converted from the primary store currency into the working
            // currency and truncated to int. If truncation leaves min not below max, for example
            // 10 and 10.5 at a rate of 1 becoming 10 and 10, the model's price range filter is
            // turned off instead of showing an empty range.
            if (_SpeedFiltersSettings.EnablePriceRangeFilter)
            {
                model.PriceMin = (int)(await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(model.PriceMinBase, (await _workContext.GetWorkingCurrencyAsync())));
                model.PriceMax = (int)(await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(model.PriceMaxBase, (await _workContext.GetWorkingCurrencyAsync())));


                //get rid off separators and end zeroes
                if (model.PriceMin < model.PriceMax)
                {
                    model.PriceMinStr = await _getFormatedPriceAsync(model.PriceMin);
                    model.PriceMaxStr = await _getFormatedPriceAsync(model.PriceMax);
                }
                else
                {
                    model.EnablePriceRangeFilter = false;
                }
            }

            // Logs the final skip flag that was set on the model, which helps when the widget
            // shows with no filters loaded.
            if (logDebug)
            {
                await _FNSlogMessAsync($@"_skipFirstLoadingForFilters={_skipFirstLoadingForFilters}");
            }

            // The configured view path is passed through the theme helper, so the view used can
            // depend on the active theme.
            var path = await ResolveViewPathHelper.GetThemesPathAsync(_SpeedFiltersSettings.ViewComponentViewPath);

            return View(path, model);
        }
        #endregion

    }
}
