/*
 * Serves the product filtering of catalog pages: an AJAX post names a category, manufacturer,
 * vendor or set of specification ids, the matching entity is loaded, and the filters factory
 * builds the selected-filter model. FilteredJson then renders that model into two HTML fragments
 * and returns them as JSON. A StringBuilder created per request is passed first through the
 * factory and then through FilteredJson, gathering timing lines that are written once through the
 * ZENDATRALogger when debug info is on. Other actions redirect id-based page URLs to named SEO
 * routes, or render a category view for a custom specification filter.
 */
using System.Text;
using MelveVo.Plugin.Misc.SpeedFilters.Factories;
using MelveVo.Plugin.Misc.SpeedFilters.Helpers;
using MelveVo.Plugin.Misc.SpeedFilters.Logger;
using MelveVo.Plugin.Misc.SpeedFilters.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Vendors;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Seo;
using Nop.Services.Vendors;
using Nop.Web.Controllers;
using Nop.Web.Factories;
using Nop.Web.Framework.Controllers;
using Nop.Web.Models.Catalog;

namespace MelveVo.Plugin.Misc.SpeedFilters.Controllers
{
    /// <summary>
    /// The primary constructor parameters are copied into fields, but speedFiltersSettings is also
    /// read directly in FilteredJson for UseLazyLoading, so the settings object stays in use after
    /// construction.
    /// </summary>
    public class SpeedFiltersController(
        ZENDATRALogger zendatraLogger,
        ICatalogModelFactory catalogModelFactory,
        ISpeedFiltersFactory speedFiltersFactory,
        ICategoryService categoryService,
        IManufacturerService manufacturerService,
        IVendorService vendorService,
        ILocalizationService localizationService,
        IUrlRecordService urlRecordService,
        SpeedFiltersSettings speedFiltersSettings) : BasePublicController
    {
        #region Fields
        private readonly ICatalogModelFactory _catalogModelFactory = catalogModelFactory;
        private readonly ISpeedFiltersFactory _speedFiltersFactory = speedFiltersFactory;
        private readonly ICategoryService _categoryService = categoryService;
        private readonly IManufacturerService _manufacturerService = manufacturerService;
        private readonly IVendorService _vendorService = vendorService;
        private readonly ILocalizationService _localizationService = localizationService;
        private readonly IUrlRecordService _urlRecordService = urlRecordService;
        /// <summary>
        /// Read once when the controller is created, so every action of one controller instance
        /// sees the same value even if the setting changes during the request.
        /// </summary>
        private bool _debugInfo = speedFiltersSettings.showDebugInfo;

        //custom log
        private readonly ZENDATRALogger _zendatraLogger = zendatraLogger;
        #endregion

        #region Protected
        private async Task LogMessageAsync(string message)
        {
            // Returns early so the logger is never called when debug info is off; the other log
            // calls all go through here.
            if (!_debugInfo)
                return;

            await _zendatraLogger.LogMessageAsync(message);
        }

        private async Task LogRequestAsync(string controller, FilterRequestModel model)
        {
            // Checked again here so the log text is not built at all when debug info is off, even
            // though the caller also checks.
            if (!_debugInfo) 
                return;

            var sb = new StringBuilder();
            // EntityIds is logged as the raw comma-separated string, before FilterProducts parses
            // it.
            sb.AppendLine($"{controller}: json data " +
                $"EntityId = {model.EntityId}, EntityIds = {model.EntityIds}, " +
                $"PageNumber = {model.PageNumber}, PageSize = {model.PageSize}, " +
                $"OrderBy = {model.OrderBy}, ViewMode = {model.ViewMode}, LazyLoading = {model.LazyLoading}");
            sb.AppendLine($"FilterString = {model.FilterString}");
            sb.AppendLine($"QueryString = {model.QueryString}");
            sb.AppendLine($"UrlParam = {model.UrlParam}");
            await LogMessageAsync(sb.ToString());

        }

        /// <summary>
        /// Returns the filtering result as JSON
        /// </summary>
        protected async Task<IActionResult> FilteredJson(SelectedSpeedFilterModel model, StringBuilder sb, FilterRequestModel filterModel, DateTime datetime)
        {
            // On a factory error, the time since the request started is appended and the whole
            // buffer is logged, including whatever the factory already wrote.
            if (model.hasError)
            {

                if (_debugInfo)
                {
                    var value = DateTime.Now - datetime;
                    sb.AppendLine();
                    sb.AppendLine($"Ошибка: {value}");
                    await LogMessageAsync(sb.ToString());
                }
                var error = model.ErrorMessage;
                // Falls back to the generic localized failure text when the factory set no message
                // of its own.
                if (string.IsNullOrWhiteSpace(error))
                    error = await _localizationService
                        .GetResourceAsync("MelveVo.SpeedFilters.Products.Fail");
                return Json(new { success = false, message = error });
            }

            // Separate stopwatch start, so each render step is timed on its own while datetime
            // still gives the total.
            var oneStepDatetime = DateTime.Now;

            string updateproductsectionhtml = "";
            // The product section template follows the LazyLoading flag sent with this request.
            if (filterModel.LazyLoading)
            {
                var path = await ResolveViewPathHelper.GetViewPathAsync("FilteredProductsLazyLoadingJson");
                updateproductsectionhtml = await RenderPartialViewToStringAsync(path, model);
            }
            else
            {
                var path = await ResolveViewPathHelper.GetViewPathAsync("_FilteredProductsByPager");
                updateproductsectionhtml = await RenderPartialViewToStringAsync(path, model);
            }

            if (_debugInfo)
            {
                var value = DateTime.Now - oneStepDatetime;
                sb.AppendLine($"Обработка pro_filteredProductsSection: {value}");
                oneStepDatetime = DateTime.Now;
            }


            string updatepagerhtml = "";
            // The pager template follows the store setting, not the request flag, so the two can
            // differ: a request with LazyLoading true under a setting of false gets the
            // lazy-loading product markup with the numbered pager markup.
            if (speedFiltersSettings.UseLazyLoading)
            {
                var path = await ResolveViewPathHelper.GetViewPathAsync("_FilteredProductsLazyLoading");
                updatepagerhtml = await RenderPartialViewToStringAsync(path, model);
            }
            else
            {
                var path = await ResolveViewPathHelper.GetViewPathAsync("_FilteredProductsPager");
                updatepagerhtml = await RenderPartialViewToStringAsync(path, model);
            }
            

            if (_debugInfo)
            {
                var value = DateTime.Now - oneStepDatetime;
                sb.AppendLine($"Обработка pro_filteredPagerSection: {value}");
                oneStepDatetime = DateTime.Now;
            }

            // The total is measured from the start of FilterProducts, so it includes entity lookup
            // and factory time; the buffer is logged once here on success.
            if (_debugInfo)
            {
                var value = DateTime.Now - datetime;
                sb.AppendLine($"Запрос отработан и вернул json на клиент общее время: {value}");
                await LogMessageAsync(sb.ToString());
            }

            // updateproductselectorshtml is always an empty string; urlparam and filterstring echo
            // the request, and the four filterable lists come from the model so the caller can
            // tell which options still match.
            return Json(new
            {
                success = true,
                updateproductsectionhtml = updateproductsectionhtml ?? "",
                updatepagerhtml = updatepagerhtml ?? "",
                updateproductselectorshtml = "",
                urlparam = filterModel.UrlParam ?? "",
                filterstring = filterModel.FilterString ?? "",
                filterableSpecification = model.filterableSpecificationAttributeOptionIds,
                filterableAttribute = model.filterableProductAttributeOptionIds,
                filterableManufacturer = model.filterableManufacturerIds,
                filterableVendor = model.filterableVendorIds,
            });
        }
        #endregion

        #region Pages
        /// <summary>
        /// For SEO URLs on Category Filtering
        /// </summary>
        public async Task<IActionResult> CategoryPage(int id, int page)
        {
            //get category
            Category category = await _categoryService.GetCategoryByIdAsync(id);

            //check if the category exists
            if (category is null)
                return InvokeHttp404();

            //get search engine name
            string seName = await _urlRecordService.GetSeNameAsync(category, null, true, true);
            // The page number travels as the pagenumber route value, and the redirect goes to the
            // category's search engine name instead of its numeric id.
            return RedirectToRoute("MelveVo.SpeedFilters.Category.SeoUrl", new { SeName = seName, pagenumber = page });
        }

        /// <summary>
        /// For SEO URLs on Manufacturer Filtering
        /// </summary>
        public async Task<IActionResult> ManufacturerPage(int id, int page)
        {
            //get manufacturer
            Manufacturer manufacturer = await _manufacturerService.GetManufacturerByIdAsync(id);

            //check if the manufacturer exists
            if (manufacturer is null)
                return InvokeHttp404();

            //get search engine name
            string seName = await _urlRecordService.GetSeNameAsync(manufacturer, null, true, true);
            // Same pattern as CategoryPage, using the manufacturer route and search engine name.
            return RedirectToRoute("MelveVo.SpeedFilters.Manufacturer.SeoUrl", new { SeName = seName, pagenumber = page });
        }

        /// <summary>
        /// For SEO URLs on Vendor Filtering
        /// </summary>
        public async Task<IActionResult> VendorPage(int id, int page)
        {
            //get vendor
            Vendor vendor = await _vendorService.GetVendorByIdAsync(id);

            //check if the vendor exists
            if (vendor is null)
                return InvokeHttp404();

            //get search engine name
            string seName = await _urlRecordService.GetSeNameAsync(vendor, null, true, true);
            // Same pattern as CategoryPage, using the vendor route and search engine name.
            return RedirectToRoute("MelveVo.SpeedFilters.Vendor.SeoUrl", new { SeName = seName, pagenumber = page });
        }

        /// <summary>
        /// For SEO URLs on on-site search results
        /// </summary>
        public IActionResult SearchPage()
        {
            // No route values are passed, so the incoming query string is not carried over to
            // Catalog/Search.
            return RedirectToAction("Search", "Catalog");
        }
        #endregion

        #region Filtering by AJAX
        /// <summary>
        /// Accepts POST only; filterModel is bound from the posted request data.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> FilterProducts(FilterRequestModel filterModel)
        {
            // Captured before any work, so the total time logged by FilteredJson covers the whole
            // action.
            var datetime = DateTime.Now;
            if (_debugInfo)
                await LogRequestAsync(filterModel.EntityName, filterModel);

            // Try get entity based on the EntityName/EntityId
            Category? category = null;
            Manufacturer? manufacturer = null;
            Vendor? vendor = null;
            List<int> specIds = [];
            // EntityName selects which entity is loaded. Any other name falls through with all
            // three entities null and specIds empty, and the factory still runs.
            switch (filterModel.EntityName)
            {
                case "category":
                    category = await _categoryService.GetCategoryByIdAsync(filterModel.EntityId);
                    // A missing or soft-deleted category ends the request here with the failure
                    // JSON; the factory is not called and no timing log is written.
                    if (category == null || category.Deleted)
                    {
                        var error = await _localizationService
                        .GetResourceAsync("MelveVo.SpeedFilters.Products.Fail");
                        return Json(new { success = false, message = error });
                    }
                    break;
                case "manufacturer":
                    manufacturer = await _manufacturerService.GetManufacturerByIdAsync(filterModel.EntityId);
                    // Same early failure as for a category, for a missing or soft-deleted
                    // manufacturer.
                    if (manufacturer == null || manufacturer.Deleted)
                    {
                        var error = await _localizationService
                        .GetResourceAsync("MelveVo.SpeedFilters.Products.Fail");
                        return Json(new { success = false, message = error });
                    }
                    break;
                case "vendor":
                    vendor = await _vendorService.GetVendorByIdAsync(filterModel.EntityId);
                    // Same early failure as for a category, for a missing or soft-deleted vendor.
                    if (vendor == null || vendor.Deleted)
                    {
                        var error = await _localizationService
                        .GetResourceAsync("MelveVo.SpeedFilters.Products.Fail");
                        return Json(new { success = false, message = error });
                    }
                    break;

                case "specificationAttribute":
                    // Null EntityIds is treated as empty. For "3,,x,7" the empty entry is dropped
                    // and "x" fails TryParse, leaving [3, 7].
                    foreach (var id in (filterModel.EntityIds ?? "")
                        .Split(",", StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (int.TryParse(id, out int foundId))
                            specIds.Add(foundId);
                    }
                    break;
                default:
                    break;
            }

            // Buffer for debug lines; the factory writes into it first and FilteredJson appends
            // the render timings before logging it.
            var sb = new StringBuilder();
            var model = await _speedFiltersFactory.PrepareSelectedSpeedFilterModelAsync
                (filterModel, sb, category, manufacturer, vendor, specIds);

            return await FilteredJson(model, sb, filterModel, datetime);
        }
        #endregion

        #region Special Filters
        /// <summary>
        /// The raw specIds string is logged and handed to the factory unparsed; unlike
        /// FilterProducts, the result is a full view rather than JSON.
        /// </summary>
        public async Task<IActionResult> CustomSpecFilter(string specIds)
        {
            if (_debugInfo) 
                await LogMessageAsync("Данные для кастомного фильтра " + specIds);
            var model = await _speedFiltersFactory.PrepareCategoryModelAsync(specIds);

            // The view path comes from GetThemesPathAsync, not GetViewPathAsync as used for the
            // partial views above.
            var path = await ResolveViewPathHelper.GetThemesPathAsync("Speedfilters.CategorySpeedFilter");
            return View(path, model);
        }
        #endregion
    }
}
