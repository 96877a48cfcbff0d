/*
 * Serves the speed-filter endpoints of the public catalog. The id-based category, manufacturer and
 * vendor routes look up the entity and redirect to the matching SE-name route. FilterProducts
 * takes a posted filter request, resolves the entity it names, asks the speed filters factory for
 * the filtered model, and hands it to FilteredJson. FilteredJson renders the product and pager
 * partial views into a JSON reply. A single StringBuilder is created per request and passed to the
 * factory and then to FilteredJson, so the factory's trace and the render timings end up in one
 * debug log entry.
 */
using MelveVo.Plugin.Misc.SpeedFilters.Domain;
using MelveVo.Plugin.Misc.SpeedFilters.Factories;
using MelveVo.Plugin.Misc.SpeedFilters.Helpers;
using MelveVo.Plugin.Misc.SpeedFilters.Logger;
using MelveVo.Plugin.Misc.SpeedFilters.Models;
using MelveVo.Plugin.Misc.SpeedFilters.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Vendors;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Services.Vendors;
using Nop.Web.Factories;
using Nop.Web.Models.Catalog;
using Nop.Web.Models.Common;
using Nop.Web.Models.Media;
using System;
using System.Text;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.SpeedFilters.Controllers
{
	public class SpeedFiltersController : Nop.Web.Controllers.BasePublicController
	{
		private readonly ICatalogModelFactory _catalogModelFactory;
		private readonly ISpeedFiltersFactory _speedFiltersFactory;
		private readonly ICategoryService _categoryService;
		private readonly IManufacturerService _manufacturerService;
		private readonly IVendorService _vendorService;
		private readonly ILocalizationService _localizationService;
		private readonly IUrlRecordService _urlRecordService;

		/// <summary>
		/// Read once from settings in the constructor; every log write and timing step in this
		/// controller is skipped when it is false.
		/// </summary>
		bool isDebug;
		ZENDATRALogger _logger;
		SpeedFiltersSettings _settings;

		public SpeedFiltersController(
			ICatalogModelFactory catalogModelFactory,
			ISpeedFiltersFactory speedFiltersFactory,
			ICategoryService categoryService,
			IManufacturerService manufacturerService,
			IVendorService vendorService,
			ILocalizationService localizationService,
			IUrlRecordService urlRecordService,
			SpeedFiltersSettings	speedFiltersSettings)
		{
			_catalogModelFactory = catalogModelFactory;
			_speedFiltersFactory = speedFiltersFactory;
			_categoryService = categoryService;
			_manufacturerService = manufacturerService;
			_vendorService = vendorService;
			_localizationService = localizationService;
			_urlRecordService = urlRecordService;

			_settings = speedFiltersSettings;
			isDebug = _settings.showDebugInfo;
			_logger = new ZENDATRALogger(isDebug);
		}

		#region Utilities
		async Task WriteLog(string message)
		{
			if (isDebug)
				await _logger.LogMessageAsync(message);
		}

		/// <summary>
		/// Writes one summary line of the request's entity, paging, ordering and view fields, then
		/// the filter string, query string and URL parameter on their own lines, as a single log
		/// entry.
		/// </summary>
		async Task WriteLog(string controller, FilterRequestModel model)
		{
			if (isDebug)
			{
				var sb = new StringBuilder();
				sb.AppendLine($"C:{controller}, E:{model.EntityId}, EIDs: {model.EntityIds}, PN:{model.PageNumber}, PS:{model.PageSize}, OB:{model.OrderBy}, VM:{model.ViewMode}, LazyLoading: {model.LazyLoading}");
				sb.AppendLine("filterstring: " + model.FilterString);
				sb.AppendLine("querystring: " + model.QueryString);
				sb.AppendLine("url param: " + model.UrlParam);

				await WriteLog(sb.ToString());
			}
		}

		/// <summary>
		/// The model's error flag is checked first. On error, the timing trace is flushed and a
		/// failure JSON is returned without rendering any view. Otherwise datetime is the request
		/// start time from FilterProducts and is used for the total time, while oneStepDatetime
		/// times each render step.
		/// </summary>
		protected async Task<IActionResult> FilteredJson(SelectedSpeedFilterModel model, StringBuilder sb, FilterRequestModel filterModel, DateTime datetime)
		{
			if (model.hasError)
			{
				if (isDebug)
				{
					var dt = DateTime.Now - datetime;
					sb.AppendLine();
					sb.AppendLine($"Total Time : {dt.ToString()}");
					await WriteLog(sb.ToString());
				}

				var errText = model.ErrorMessage;
				// An error with a null, empty or whitespace-only message still returns a readable
				// text, taken from the localized reset-filters resource.
				if (string.IsNullOrWhiteSpace(errText))
					errText = await _localizationService.GetResourceAsync("ZENDATRA.SpeedFilters.Warning.ResetFilters");

				return Json(new { success = false, message = errText });
			}

			var oneStepDatetime = DateTime.Now;

			var updateproductsectionhtml = "";
			// The product block layout follows the LazyLoading flag sent with the request, while
			// the pager below follows the store setting UseLazyLoading, so the two can differ for
			// one response.
			if (filterModel.LazyLoading)
			{
				var viewPath = await ResolveViewPathHelper.GetViewPathAsync("SpeedFilters/ProductsLazyBlock");
				updateproductsectionhtml = await RenderPartialViewToStringAsync(viewPath, model);
			}
			else
			{
				var viewPath = await ResolveViewPathHelper.GetViewPathAsync("SpeedFilters/ProductsPlain");
				updateproductsectionhtml = await RenderPartialViewToStringAsync(viewPath, model);
			}

			if (isDebug)
			{
				var dt = DateTime.Now - oneStepDatetime;
				sb.AppendLine($"Products Section update Time : {dt.ToString()}");
				oneStepDatetime = DateTime.Now;
			}

			var updatepagerhtml = "";
			if (_settings.UseLazyLoading)
			{
				var viewPath = await ResolveViewPathHelper.GetViewPathAsync("SpeedFilters/PagerScroll");
				updatepagerhtml = await RenderPartialViewToStringAsync(viewPath, model);
			}
			else
			{
				var viewPath = await ResolveViewPathHelper.GetViewPathAsync("SpeedFilters/PagerPlainLinks");
				updatepagerhtml = await RenderPartialViewToStringAsync(viewPath, model);
			}

			if (isDebug)
			{
				var dt = DateTime.Now - oneStepDatetime;
				sb.AppendLine($"Pager update Time : {dt.ToString()}");
				oneStepDatetime = DateTime.Now;
			}

			if (isDebug)
			{
				var dt = DateTime.Now - datetime;
				sb.AppendLine($"Total Time : {dt.ToString()}");
				await WriteLog(sb.ToString());
			}

			// Null strings become "" so the client always gets string fields; updatecrumbshtml is
			// always empty, and the filterable id lists are passed from the model as they are.
			return Json(new
			{
				success = true,
				updateproductsectionhtml = updateproductsectionhtml ?? "",
				updatepagerhtml = updatepagerhtml ?? "",
				updatecrumbshtml = "",
				urlparam = filterModel.UrlParam ?? "",
				filterhash = filterModel.FilterString ?? "",
				filterableSpecIds = model.filterableSpecificationAttributeOptionIds,
				filterableAtrIds = model.filterableProductAttributeOptionIds,
				filterableManIds = model.filterableManufacturerIds,
				filterableVendIds = model.filterableVendorIds
			});
		}
		#endregion

		#region Methods binds to routes
		/// <summary>
		/// An unknown id gives a 404; otherwise the client is redirected to the SE-name route with
		/// the same page number.
		/// </summary>
		public async Task<IActionResult> CategoryPage(int id, int page)
		{
			var category = await _categoryService.GetCategoryByIdAsync(id);
			if (category == null)
				return InvokeHttp404();

			var sename = await _urlRecordService.GetSeNameAsync(category);
			return RedirectToRoute("CategorySESpeedFiltered", new { SeName = sename, page });
		}

		public async Task<IActionResult> ManufacturerPage(int id, int page)
		{
			var manufacturer = await _manufacturerService.GetManufacturerByIdAsync(id);
			if (manufacturer == null)
				return InvokeHttp404();

			var sename = await _urlRecordService.GetSeNameAsync(manufacturer);
			return RedirectToRoute("ManufacturerSESpeedFiltered", new { SeName = sename, page });
		}

		public async Task<IActionResult> VendorPage(int id, int page)
		{
			var vendor = await _vendorService.GetVendorByIdAsync(id);
			if (vendor == null)
				return InvokeHttp404();
			var sename = await _urlRecordService.GetSeNameAsync(vendor);
			return RedirectToRoute("VendorSESpeedFiltered", new { SeName = sename, page });
		}

		//search page
		public IActionResult SearchPage()
		{
			// Redirects to the Search action on this controller, with no route values carried
			// over.
			return RedirectToAction("Search", "SpeedFilters");
		}


		[HttpPost]
		public async Task<IActionResult> FilterProducts(FilterRequestModel filterModel)
		{
			// Start time for the whole request, passed down to FilteredJson to compute the total
			// time.
			var datetime = DateTime.Now;

			if (isDebug)
				await WriteLog(filterModel.EntityName, filterModel);


			Category category = null;
			Manufacturer manufacturer = null;
			Vendor vendor = null;
			var specIds = new System.Collections.Generic.List<int>();

			// Entity names are matched case-sensitively; any other name, including null, falls to
			// default and reaches the factory with null entities and an empty id list.
			switch (filterModel.EntityName)
			{
				case "category":
					category = await _categoryService.GetCategoryByIdAsync(filterModel.EntityId);
					// A soft-deleted category is treated the same as a missing one, and the client
					// is told to reset its filters.
					if (category == null || category.Deleted)
					{
						var errText = await _localizationService.GetResourceAsync("ZENDATRA.SpeedFilters.Warning.ResetFilters");
						return Json(new { success = false, message = errText });
					}
					break;
				case "manufacturer":
					manufacturer = await _manufacturerService.GetManufacturerByIdAsync(filterModel.EntityId);
					if (manufacturer == null || manufacturer.Deleted)
					{
						var errText = await _localizationService.GetResourceAsync("ZENDATRA.SpeedFilters.Warning.ResetFilters");
						return Json(new { success = false, message = errText });
					}
					break;
				case "vendor":
					vendor = await _vendorService.GetVendorByIdAsync(filterModel.EntityId);
					if (vendor == null || vendor.Deleted)
					{
						var errText = await _localizationService.GetResourceAsync("ZENDATRA.SpeedFilters.Warning.ResetFilters");
						return Json(new { success = false, message = errText });
					}
					break;
				case "search":
					// Comma-separated ids with blanks and non-numbers dropped, e.g. "3,,x,7" gives
					// [3, 7]; a null value gives an empty list.
					foreach (var el in (filterModel.EntityIds ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
						if (int.TryParse(el, out int i)) specIds.Add(i);
					break;
				default:
					break;
			}

			// Starts empty; the factory appends its own trace to it before FilteredJson adds the
			// render timings.
			var sb = new StringBuilder();
			var model = await _speedFiltersFactory.PrepareSelectedSpeedFilterModelAsync(
				filterModel,
				sb,
				category,
				manufacturer,
				vendor,
				specIds
				);

			return await FilteredJson(model, sb, filterModel, datetime);
		}

		//spec filter page
		public async Task<IActionResult> CustomSpecFilter(string specIds)
		{
			if (isDebug)
				await WriteLog("endpoint: " + specIds);

			// The raw specIds string from the route is handed to the factory unparsed.
			var model = await _speedFiltersFactory.PrepareCategoryModelAsync(specIds);

			// Resolved with GetThemesPathAsync, unlike the partial views in FilteredJson, which
			// use GetViewPathAsync.
			var viewPath = await ResolveViewPathHelper.GetThemesPathAsync("SpeedFilters/CustomSpecFilter");
			return View(viewPath, model);
		}

		#endregion
	}
}
