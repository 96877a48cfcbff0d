/*
 * Turns a filter request into a page of filtered catalog products, and a list of specification
 * option ids into a catalog page. The public PrepareSelectedSpeedFilterModelAsync parses the
 * filter and query strings into a SelectedSpeedFilterModel through GetFilterValue and its list,
 * complex and price helpers. It then picks the category, manufacturer, vendor, specification or
 * search context, checks access and page size, converts the price bounds and calls
 * ISpeedFiltersService.GetFilteredProductsAsync. The products it returns become overview models
 * with price, picture, specification and review parts. Debug text is gathered in a StringBuilder
 * and written through FNSLogger only when showDebugInfo was set at construction.
 */
using MelveVo.Plugin.Misc.SpeedFilters.Domain;
using MelveVo.Plugin.Misc.SpeedFilters.Infrastructure;
using MelveVo.Plugin.Misc.SpeedFilters.Logger;
using MelveVo.Plugin.Misc.SpeedFilters.Models;
using MelveVo.Plugin.Misc.SpeedFilters.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Vendors;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Security;
using Nop.Services.Tax;
using Nop.Web.Factories;
using Nop.Web.Infrastructure.Cache;
using Nop.Web.Models.Catalog;
using Nop.Web.Models.Common;
using Nop.Web.Models.Media;
using Nop.Web.Framework.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.SpeedFilters.Factories
{
    public partial class SpeedFiltersFactory : ISpeedFiltersFactory
    {
        /// <summary>
        /// Name of the price entry in the filter string; GetPriceRangeFromQS looks it up through
        /// GetFilterValue.
        /// </summary>
        private const string _FILER_PRICE = "price";
        private readonly IActionContextAccessor _actionContextAccessor;
        private readonly IProductModelFactory _productModelFactory;
        private readonly ICatalogModelFactory _catalogModelFactory;
        private readonly ISpecificationAttributeService _specificationAttributeService;
        private readonly ISpeedFiltersService _speedFiltersService;
        private readonly ILocalizationService _localizationService;
        private readonly ICustomerService _customerService;
        private readonly ICurrencyService _currencyService;
        private readonly IPictureService _pictureService;
        private readonly IProductService _productService;
        private readonly IPermissionService _permissionService;
        private readonly ITaxService _taxService;
        private readonly IPriceCalculationService _priceCalculationService;
        private readonly IWorkContext _workContext;
        private readonly IStoreContext _storeContext;
        private readonly IWebHelper _webHelper;
        private readonly IStaticCacheManager _staticCacheManager;
        private readonly IPriceFormatter _priceFormatter;
        private readonly IUrlHelperFactory _urlHelperFactory;
        private readonly CatalogSettings _catalogSettings;
        private readonly VendorSettings _vendorSettings;
        private readonly MediaSettings _mediaSettings;
        private readonly OrderSettings _orderSettings;
        private readonly SpeedFiltersSettings _speedFiltersSettings;
        /// <summary>
        /// Copied once from the settings in the constructor. Changing the setting later does not
        /// affect an instance that already exists. Every timing and debug branch in this class
        /// tests this field.
        /// </summary>
        private bool _showDebugInfo;
        /// <summary>
        /// Created in the constructor with the same debug flag. DebugMessage is the only caller
        /// shown.
        /// </summary>
        private readonly FNSLogger FNSLogger;

        /// <summary>
        /// Stores the injected services and settings. It also reads showDebugInfo here, so the flag
        /// and the logger are fixed for the lifetime of this instance.
        /// </summary>
        public SpeedFiltersFactory(IActionContextAccessor actionContextAccessor,
            IProductModelFactory productModelFactory,
            ICatalogModelFactory catalogModelFactory,
            ISpecificationAttributeService specificationAttributeService,
            ISpeedFiltersService speedFiltersService,
            ILocalizationService localizationService,
            ICustomerService customerService,
            ICurrencyService currencyService,
            IPictureService pictureService,
            IProductService productService,
            IPermissionService permissionService,
            ITaxService taxService,
            IPriceCalculationService priceCalculationService,
            IWorkContext workContext,
            IStoreContext storeContext,
            IWebHelper webHelper,
            IStaticCacheManager staticCacheManager,
            IPriceFormatter priceFormatter,
            IUrlHelperFactory urlHelperFactory,
            CatalogSettings catalogSettings,
            VendorSettings vendorSettings,
            MediaSettings mediaSettings,
            OrderSettings orderSettings,
            SpeedFiltersSettings speedFiltersSettings
            )
        {
            _actionContextAccessor = actionContextAccessor;
            _productModelFactory = productModelFactory;
            _catalogModelFactory = catalogModelFactory;
            _specificationAttributeService = specificationAttributeService;
            _speedFiltersService = speedFiltersService;
            _localizationService = localizationService;
            _customerService = customerService;
            _currencyService = currencyService;
            _pictureService = pictureService;
            _productService = productService;
            _taxService = taxService;
            _permissionService = permissionService;
            _priceCalculationService = priceCalculationService;
            _workContext = workContext;
            _storeContext = storeContext;
            _webHelper = webHelper;
            _staticCacheManager = staticCacheManager;
            _priceFormatter = priceFormatter;
            _urlHelperFactory = urlHelperFactory;
            _catalogSettings = catalogSettings;
            _vendorSettings = vendorSettings;
            _mediaSettings = mediaSettings;
            _orderSettings = orderSettings;
            _speedFiltersSettings = speedFiltersSettings;
            _showDebugInfo = _speedFiltersSettings.showDebugInfo;

            // The logger gets the same flag that DebugMessage checks before writing.
            FNSLogger = new FNSLogger(_showDebugInfo);
        }

        /// <summary>
        /// Writes a message only when debug output is on, so callers can build their debug text and
        /// hand it over unconditionally.
        /// </summary>
        private async Task DebugMessage(string message)
        {
            if (_showDebugInfo)
            {
                await FNSLogger.LogMessageAsync(message);
            }
        }

        /// <summary>
        /// Appends a readable dump of the parsed filter model to sb. It reads priceRange, every id
        /// list and searchModel without null checks, so it must run after
        /// PrepareSelectedSpeedFilterModelAsync(model, filterModel) has filled them. The search
        /// details are written only when search is enabled, and the advanced fields only for an
        /// advanced search.
        /// </summary>
        private void DebugPrintModel(SelectedSpeedFilterModel model, StringBuilder sb)
        {
            sb.AppendLine($"model.PageNumber: {model.PageNumber}, model.OrderBy: {model.OrderBy}, model.ViewMode: {model.ViewMode}, model.PageSize: {model.PageSize}");

            sb.AppendLine($"model.priceRange: {model.priceRange.From}-{model.priceRange.To}");
            sb.Append("model.manufacturerIds ");
            foreach (var manufacturerId in model.manufacturerIds)
            {
                sb.Append($"{manufacturerId} ");
            }
            sb.AppendLine("");
            sb.Append("model.subCategoriesIds ");
            foreach (var categoryId in model.subCategoriesIds)
            {
                sb.Append($"{categoryId} ");
            }
            sb.AppendLine("");
            sb.Append("model.vendorIds ");
            foreach (var vendorId in model.vendorIds)
            {
                sb.Append($"{vendorId} ");
            }
            sb.AppendLine("");
            sb.AppendLine("model.specFilterIds");
            foreach (var kv in model.specFilterIds)
            {
                sb.AppendLine($"model.specFilterIds.SpecId: {kv.BlockId}, model.specFilterIds.OptionId: {kv.Id}");
            }
            sb.AppendLine("model.attrFilterIds");
            foreach (var kv in model.attrFilterIds)
            {
                sb.AppendLine($"model.attrFilterIds.AttrId: {kv.BlockId}, model.attrFilterIds.AttrOptionId: {kv.Id}");
            }
            if (model.searchModel.Enabled)
            {
                sb.AppendLine("model.searchModel");
                sb.AppendLine($"model.searchModel.QueryString: {model.searchModel.QueryStringForSearch}");
                sb.AppendLine($"model.searchModel.AdvancedSearch: {model.searchModel.AdvancedSearch}");
                if (model.searchModel.AdvancedSearch)
                {
                    sb.AppendLine($"model.searchModel.CategoryId: {model.searchModel.CategoryId}");
                    sb.AppendLine($"model.searchModel.IncludeSubCategories: {model.searchModel.IncludeSubCategories}");
                    sb.AppendLine($"model.searchModel.ManufacturerId: {model.searchModel.ManufacturerId}");
                    sb.AppendLine($"model.searchModel.SearchInDescriptions: {model.searchModel.SearchInDescriptions}");
                    sb.AppendLine($"model.searchModel.PriceMin: {model.searchModel.PriceMin}");
                    sb.AppendLine($"model.searchModel.PriceMax: {model.searchModel.PriceMax}");
                }
            }
        }

        /// <summary>
        /// Finds the value of one named entry in a filter or query string. It searches, ignoring
        /// case, for the name followed by the splitter, takes the text after it up to the next
        /// bracket splitter (or to the end), and converts it with CommonHelper.To&lt;T&gt;. A
        /// missing string, a missing name or an empty value gives default(T), which is null for
        /// string and false for bool. Only the first occurrence of the prefix is used.
        /// </summary>
        private T GetFilterValue<T>(string filterstring, string filtername)
        {
            if (string.IsNullOrWhiteSpace(filterstring))
            {
                return default;
            }
            string val = null;
            // The splitter is part of the prefix, so the name must be followed directly by it to
            // match.
            var prefix = filtername.Trim().ToLower() + _SPLITTER;
            var k = filterstring.Trim().ToLower().IndexOf(prefix);
            if (k != -1)
            {
                // The substring is taken from filterstring as passed in, while the position was
                // found in its trimmed, lowercased copy.
                val = filterstring.Substring(k + prefix.Length);
                k = val.IndexOf(_SPLITTER_BRACKET);
                if (k != -1)
                {
                    val = val.Substring(0, k);
                }
            }
            if (!string.IsNullOrEmpty(val))
            {
                // CommonHelper.To<T> performs the type conversion here. For example, a value of
                // true becomes a bool with GetFilterValue<bool>.
                return CommonHelper.To<T>(val);
            }
            return default;
        }

        /// <summary>
        /// Reads the price entry as "from-to", split on a literal '-', and parses each part as a
        /// decimal in the en-US culture. Example: "10-50" gives From 10 and To 50. "10" gives From
        /// 10 only. "-50" gives To 50 only, because the empty first part is skipped. "10-20-30" has
        /// three parts and gives neither bound.
        /// </summary>
        private PriceRange GetPriceRangeFromQS(string filterstring)
        {
            string StrFilter = GetFilterValue<string>(filterstring, _FILER_PRICE);
            decimal? from = null;
            decimal? to = null;
            if (!string.IsNullOrEmpty(StrFilter))
            {
                string[] range = StrFilter.Trim().Split('-');
                // A single part is a lower bound only. With NumberStyles.Number and en-US,
                // "1,000.50" parses as 1000.50.
                if (range.Length == 1 && !string.IsNullOrEmpty(range[0]) && !string.IsNullOrEmpty(range[0].Trim()) && decimal.TryParse(range[0].Trim(), System.Globalization.NumberStyles.Number, new System.Globalization.CultureInfo("EN-us"), out var price))
                {
                    from = price;
                }
                if (range.Length == 2)
                {
                    if (!string.IsNullOrEmpty(range[0]) && !string.IsNullOrEmpty(range[0].Trim()) && decimal.TryParse(range[0].Trim(), System.Globalization.NumberStyles.Number, new System.Globalization.CultureInfo("EN-us"), out var priceFrom))
                    {
                        from = priceFrom;
                    }
                    if (!string.IsNullOrEmpty(range[1]) && !string.IsNullOrEmpty(range[1].Trim()) && decimal.TryParse(range[1].Trim(), System.Globalization.NumberStyles.Number, new System.Globalization.CultureInfo("EN-us"), out var priceTo))
                    {
                        to = priceTo;
                    }
                }

            }
            // Always returns an object, never null, even when both bounds are unset; later code
            // depends on that.
            return new PriceRange() { From = from, To = to };
        }

        /// <summary>
        /// Parses a list of positive integer ids from one named filter entry. The whole string is
        /// lowercased first. The value is split on the comma splitter with empty parts dropped, and
        /// only parts that parse as int and are greater than zero are kept, in order and with
        /// duplicates. Example: parts 3, 7, 0 and x give [3, 7]. An empty or missing entry gives an
        /// empty list, never null.
        /// </summary>
        private IList<int> getListFilterValue(string filterstring, string name)
        {
            IList<int> idList = new List<int>();
            if (string.IsNullOrWhiteSpace(filterstring))
            {
                return idList;
            }
            filterstring = filterstring.ToLower().Trim();

            string FilterIds = GetFilterValue<string>(filterstring, name.ToLower());
            if (!string.IsNullOrEmpty(FilterIds))
            {
                string[] Arr = FilterIds.Trim().Split(new string[] { _SPLITTER_COMMA }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string id in Arr)
                {
                    if (!string.IsNullOrWhiteSpace(id))
                    {
                        int idValue = 0;
                        if (int.TryParse(id.Trim(), out idValue))
                        {
                            if (idValue > 0)
                            {
                                idList.Add(idValue);
                            }
                        }
                    }
                }
            }
            return idList;
        }

        /// <summary>
        /// Parses a named entry whose comma-separated parts each have the form blockId!option ids,
        /// where the option ids are joined by the minus splitter. Example: the parts
        /// 12!5&lt;minus&gt;8 and 4!9 give (12,5), (12,8) and (4,9). A part with no '!' or a block
        /// id that is not an int is skipped. The block id itself is not checked for sign, but
        /// option ids must be greater than zero. The trace is built every time but logged only in
        /// debug mode.
        /// </summary>
        private async Task<IList<SelectedSpeedFilterModel.FilterElement>> getComplexFilterValue(string filterString, string name)
        {
            IList<SelectedSpeedFilterModel.FilterElement> attributeFilterIds = new List<SelectedSpeedFilterModel.FilterElement>();
            if (string.IsNullOrWhiteSpace(filterString))
            {
                return attributeFilterIds;
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"{name}: {filterString}");

            filterString = filterString.ToLower().Trim();
            var FilterIds = GetFilterValue<string>(filterString, name.ToLower());
            sb.AppendLine($"FilterIds: {FilterIds}");
            if (!string.IsNullOrEmpty(FilterIds))
            {
                string[] Arr = FilterIds.Trim().Split(new string[] { _SPLITTER_COMMA }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string partArr in Arr)
                {
                    sb.AppendLine($"arr: {partArr}");
                    // Only the first '!' separates the block id; any later '!' stays in the option
                    // text and makes those ids fail to parse.
                    var idx = partArr.IndexOf('!');
                    int blockId = 0;
                    if (idx != -1 && int.TryParse(partArr.Substring(0, idx), out blockId))
                    {
                        string[] Arr2 = partArr.Substring(idx + 1).Trim().Split(new string[] { _SPLITTER_MINUS }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string id in Arr2)
                        {
                            if (!string.IsNullOrWhiteSpace(id))
                            {
                                var optionId = 0;
                                if (int.TryParse(id.Trim(), out optionId))
                                {
                                    if (optionId > 0)
                                    {
                                        attributeFilterIds.Add(new SelectedSpeedFilterModel.FilterElement() { BlockId = blockId, Id = optionId });
                                    }
                                    // This trace line is written even for option ids of zero or
                                    // below, which were not added to the result.
                                    sb.AppendLine($"filed1: {blockId}, filed2: {optionId}");
                                }
                            }
                        }
                    }
                    sb.AppendLine("");
                }
            }
            await DebugMessage(sb.ToString());
            return attributeFilterIds;
        }

        /// <summary>
        /// Fills the model from the request. It parses price, categories, manufacturers, vendors,
        /// specifications and attributes from FilterString, and the search settings from
        /// QueryString. showEmptyResult starts false and becomes true as soon as any filter yields
        /// a value. It writes into model.searchModel without creating it, so the model must come
        /// with one.
        /// </summary>
        private async Task PrepareSelectedSpeedFilterModelAsync(SelectedSpeedFilterModel model, FilterRequestModel filterModel)
        {
            model.showEmptyResult = false;
            var filterString = filterModel.FilterString;
            // These request values overwrite whatever the caller placed in the model beforehand.
            model.OrderBy = filterModel.OrderBy;
            model.ViewMode = filterModel.ViewMode;
            model.PageSize = filterModel.PageSize;
            model.PageNumber = filterModel.PageNumber;

            model.priceRange = GetPriceRangeFromQS(filterString);
            if (model.priceRange.From.HasValue || model.priceRange.To.HasValue)
            {
                model.showEmptyResult = true;
            }

            model.subCategoriesIds = getListFilterValue(filterString, "categories");
            if (model.subCategoriesIds.Count > 0)
            {
                model.showEmptyResult = true;
            }

            model.manufacturerIds = getListFilterValue(filterString, "manufacturers");
            if (model.manufacturerIds.Count > 0)
            {
                model.showEmptyResult = true;
            }

            model.vendorIds = getListFilterValue(filterString, "vendors");
            if (model.vendorIds.Count > 0)
            {
                model.showEmptyResult = true;
            }

            model.specFilterIds = await getComplexFilterValue(filterString, "specifications");
            if (model.specFilterIds.Count > 0)
            {
                model.showEmptyResult = true;
            }

            model.attrFilterIds = await getComplexFilterValue(filterString, "attributes");
            if (model.attrFilterIds.Count > 0)
            {
                model.showEmptyResult = true;
            }

            var queryString = filterModel.QueryString;
            var searchTerms = GetFilterValue<string>(queryString, "query");
            if (string.IsNullOrWhiteSpace(searchTerms))
            {
                // An empty string rather than null is stored. The public method reads its Length
                // when deciding whether a search term is long enough.
                model.searchModel.QueryStringForSearch = "";
            }
            else
            {
                // The term is URL-decoded after lookup, so encoded characters such as %20 reach
                // the search as plain text.
                model.searchModel.QueryStringForSearch = WebUtility.UrlDecode(searchTerms.Trim());
                model.searchModel.Enabled = true;
            }

            // A missing or unconvertible advancedsearch entry yields false, and none of the
            // advanced fields below are read.
            model.searchModel.AdvancedSearch = GetFilterValue<bool>(queryString, "advancedsearch");
            if (model.searchModel.AdvancedSearch)
            {
                model.searchModel.Enabled = true;
                model.searchModel.IncludeSubCategories = GetFilterValue<bool>(queryString, "includesubcategories");
                model.searchModel.SearchInDescriptions = GetFilterValue<bool>(queryString, "searchindescriptions");

                var value = GetFilterValue<string>(queryString, "categoryid");
                if (!string.IsNullOrWhiteSpace(value) && int.TryParse(value, out var categoryId))
                {
                    // An advanced-search category id replaces any category id already in the
                    // model. The public method may later overwrite it again with the route
                    // category.
                    model.categoryId = categoryId;
                }

                value = GetFilterValue<string>(queryString, "manufacturerid");
                // The manufacturer is added to the filter list unless it is already there, so it
                // narrows results together with any manufacturers chosen in the filters.
                if (!string.IsNullOrWhiteSpace(value) && int.TryParse(value, out var manufacturerId) && !model.manufacturerIds.Contains(manufacturerId))
                {
                    model.manufacturerIds.Add(manufacturerId);
                }

                value = GetFilterValue<string>(queryString, "pricefrom");
                if (!string.IsNullOrWhiteSpace(value) && decimal.TryParse(value, out var priceFrom))
                {
                    // The search bound only tightens the range: the larger lower bound wins.
                    // Example: filter price 10-100 with pricefrom 20 gives From 20, but pricefrom
                    // 5 leaves From 10. decimal.TryParse here uses the current culture, unlike the
                    // price filter.
                    if (!model.priceRange.From.HasValue || model.priceRange.From.Value < priceFrom)
                    {
                        model.priceRange.From = priceFrom;
                    }
                }

                value = GetFilterValue<string>(queryString, "priceto");
                if (!string.IsNullOrWhiteSpace(value) && decimal.TryParse(value, out var priceTo))
                {
                    // Likewise the smaller upper bound wins. With To 100, priceto 80 gives 80, and
                    // priceto 120 keeps 100.
                    if (!model.priceRange.To.HasValue || model.priceRange.To.Value > priceTo)
                    {
                        model.priceRange.To = priceTo;
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the slug for a product in the list returned with the products. It scans
        /// linearly and uses the first entry with that product id. It returns "" for product id 0,
        /// a null list, no match or a blank slug.
        /// </summary>
        protected  string GetSEOName(int productId, IList<ProductSEOModel> productsSEOSlug)
        {
            if (productId == 0 || productsSEOSlug == null)
            {
                return "";
            }

            var lang = productsSEOSlug.FirstOrDefault(l => l.ProductId == productId);
            if (lang != null && !string.IsNullOrWhiteSpace(lang.SeName))
            {
                return lang.SeName;
            }
            return ""; ;
        }

        /// <summary>
        /// Builds one overview model per product, in input order. Each model gets its base fields,
        /// a price part, a picture part, an optional specification part and a review part.
        /// subProducts is passed down so grouped products can price their associated items without
        /// another query. When debug is on, each step's elapsed time is appended to debug, which
        /// must then be non-null.
        /// </summary>
        protected async Task<IEnumerable<ProductOverviewModel>> PrepareMSQLProductOverviewModelsAsync(IEnumerable<Product> products,
            IList<Product> subProducts, IList<ProductSEOModel> productsSEOSlug, StringBuilder debug)
        {
            if (products == null)
                throw new ArgumentNullException(nameof(products));

            var models = new List<ProductOverviewModel>();
            foreach (var product in products)
            {
                var dtb = DateTime.Now;
                if (_showDebugInfo)
                {
                    debug.AppendLine($"id: {product.Id}");
                }
                var model = new ProductOverviewModel
                {
                    Id = product.Id,
                    Sku = product.Sku,
                    Name = product.Name,
                    ShortDescription = product.ShortDescription,
                    FullDescription = product.FullDescription,
                    SeName = GetSEOName(product.Id, productsSEOSlug),
                    ProductType = product.ProductType,
                    MarkAsNew = product.MarkAsNew &&
                        (!product.MarkAsNewStartDateTimeUtc.HasValue || product.MarkAsNewStartDateTimeUtc.Value < DateTime.UtcNow) &&
                        (!product.MarkAsNewEndDateTimeUtc.HasValue || product.MarkAsNewEndDateTimeUtc.Value > DateTime.UtcNow)
                };

                model.ProductPrice = await PrepareProductOverviewPriceModelAsync(product, subProducts, debug);

                if (_showDebugInfo)
                {
                    TimeSpan TimeResult = DateTime.Now - dtb;
                    debug.AppendLine($"PrepareProductOverviewPriceModel():Time: {TimeResult.ToString()}");
                    dtb = DateTime.Now;
                }

                model.PictureModels = await PrepareProductOverviewPicturesModelAsync(product);

                if (_showDebugInfo)
                {
                    TimeSpan TimeResult = DateTime.Now - dtb;
                    debug.AppendLine($"PrepareProductOverviewPictures():Time: {TimeResult.ToString()}");
                    dtb = DateTime.Now;
                }

                // Specification attributes are prepared only when this plugin setting is enabled,
                // because it is a separate call per product.
                if (_speedFiltersSettings.prepareSpecificationAttributes)
                {
                    model.ProductSpecificationModel = await _productModelFactory.PrepareProductSpecificationModelAsync(product);

                    if (_showDebugInfo)
                    {
                        TimeSpan TimeResult = DateTime.Now - dtb;
                        debug.AppendLine($"PrepareProductSpecificationModelAsync():Time: {TimeResult.ToString()}");
                        dtb = DateTime.Now;
                    }

                }

                model.ReviewOverviewModel = await PrepareProductReviewOverviewModelAsync(product);

                if (_showDebugInfo)
                {
                    TimeSpan TimeResult = DateTime.Now - dtb;
                    debug.AppendLine($"PrepareProductReviewOverviewModel():Time: {TimeResult.ToString()}");
                    dtb = DateTime.Now;
                }

                models.Add(model);
            }

            return models;
        }

        /// <summary>
        /// Entry point that turns a filter request into a page of products. Steps, in order: parse
        /// the request, pick the context and route action, enforce a minimum search-term length,
        /// authorize, fix page number and size, convert the price bounds, query the service, build
        /// the product models, and copy the filterable ids and pager. An early error return leaves
        /// Products and PagerModel unset with hasError true. sb must be non-null when debug is on.
        /// </summary>
        public virtual async Task<SelectedSpeedFilterModel> PrepareSelectedSpeedFilterModelAsync(FilterRequestModel filterModel,
            StringBuilder sb,
            Category category = null, 
            Manufacturer manufacturer = null, 
            Vendor vendor = null, IList<int> specIds = null)
        {
            var timeResult = DateTime.UtcNow;
            var model = new SelectedSpeedFilterModel()
            {
                OrderBy = (int)_speedFiltersSettings.DefaultProductSorting,
                ViewMode = _catalogSettings.DefaultViewMode,
            };
            // This parsing step assigns OrderBy and ViewMode from the request, replacing the
            // defaults set just above.
            await PrepareSelectedSpeedFilterModelAsync(model, filterModel);

            if (_showDebugInfo)
            {
                sb.AppendLine($"lang: {(await _workContext.GetWorkingLanguageAsync()).LanguageCulture}");
                DebugPrintModel(model, sb);
            }
            string routeActionName = "";
            var id = 0;
            // Context priority is category, then manufacturer, then vendor, then specification
            // ids, then plain search. Only the first one supplied is used. The id chosen here
            // becomes the pager route id; it stays 0 for specification and search pages.
            if (category != null)
            {
                id = category.Id;
                model.categoryId = category.Id;
                routeActionName = "SpeedFilterCategoryAjax";
            }
            else if (manufacturer != null)
            {
                id = manufacturer.Id;
                // The manufacturer is added to any manufacturer ids already parsed, so the page is
                // narrowed to its products plus those ids.
                model.manufacturerIds.Add(manufacturer.Id);
                routeActionName = "SpeedFilterManufacturerAjax";
            }
            else if (vendor != null)
            {
                id = vendor.Id; ;
                model.vendorIds.Add(vendor.Id);
                routeActionName = "SpeedFilterVendorAjax";
            }
            else if (specIds != null && specIds.Any())
            {
                routeActionName = "SpeedFilterSpecAjax";
            }
            else
            {
                // A plain search needs a term of at least ProductSearchTermMinimumLength
                // characters. Example: with a minimum of 3, "ab" returns an error model before any
                // query runs.
                if (model.searchModel.QueryStringForSearch.Length < _catalogSettings.ProductSearchTermMinimumLength)
                {
                    model.hasError = true;
                    model.ErrorMessage = string.Format(await _localizationService.GetResourceAsync("FNSSELECTEDFILTER.Search.SearchTermMinimumLengthIsNCharacters"),
                        _catalogSettings.ProductSearchTermMinimumLength);
                    return model;
                };
                routeActionName = "SpeedFilterSpecAjax";
            }

            var customerRolesIds = await _customerService.GetCustomerRoleIdsAsync(
                await _workContext.GetCurrentCustomerAsync());
            // Missing entities are passed as id 0. A failed check returns an access-denied error
            // model before paging or querying.
            if (! await _speedFiltersService.AuthorizeAsync(category?.Id ?? 0, manufacturer?.Id ?? 0,
                vendor?.Id ?? 0, customerRolesIds))
            {
                model.hasError = true;
                model.ErrorMessage = await _localizationService.GetResourceAsync("FNSSELECTEDFILTER.ACCESSDENIED.DESCRIPTION");
                return model;
            };
            // Page numbers are one-based here; zero or negative becomes 1. pageIndex below is
            // PageNumber minus 1.
            if (model.PageNumber <= 0) model.PageNumber = 1;
            // A requested page size is kept only if it is one of the allowed options for the
            // context. A search page also accepts SearchPageProductsPerPage itself. Any other
            // value is reset to 0 so the defaults below apply.
            if (model.PageSize > 0)
            {
                bool selectable;
                if (category != null)
                {
                    selectable = IsSelectablePageSize(model.PageSize, category.AllowCustomersToSelectPageSize, category.PageSizeOptions, _catalogSettings.DefaultCategoryPageSizeOptions);
                }
                else if (manufacturer != null)
                {
                    selectable = IsSelectablePageSize(model.PageSize, manufacturer.AllowCustomersToSelectPageSize, manufacturer.PageSizeOptions, _catalogSettings.DefaultManufacturerPageSizeOptions);
                }
                else if (vendor != null)
                {
                    selectable = IsSelectablePageSize(model.PageSize, vendor.AllowCustomersToSelectPageSize, vendor.PageSizeOptions, _vendorSettings.DefaultVendorPageSizeOptions);
                }
                else
                {
                    selectable = model.PageSize == _catalogSettings.SearchPageProductsPerPage ||
                        IsSelectablePageSize(model.PageSize, _catalogSettings.SearchPageAllowCustomersToSelectPageSize, _catalogSettings.SearchPagePageSizeOptions, null);
                }
                if (!selectable)
                {
                    model.PageSize = 0;
                }
            }
            if (model.PageSize <= 0)
            {
                // Search and specification pages keep SearchPageProductsPerPage. Category,
                // manufacturer and vendor pages take their size from WorkWithModelPageSize.
                // Example: a category that allows selection with options "6, 3, 9" and a request
                // for 5 gets 6.
                model.PageSize = _catalogSettings.SearchPageProductsPerPage;
                if (category != null)
                {
                    model.PageSize = WorkWithModelPageSize(category.PageSize, category.AllowCustomersToSelectPageSize, category.PageSizeOptions, _catalogSettings.DefaultCategoryPageSizeOptions);
                }
                else if (manufacturer != null)
                {
                    model.PageSize = WorkWithModelPageSize(manufacturer.PageSize, manufacturer.AllowCustomersToSelectPageSize, manufacturer.PageSizeOptions, _catalogSettings.DefaultManufacturerPageSizeOptions);
                }
                else if (vendor != null)
                {
                    model.PageSize = WorkWithModelPageSize(vendor.PageSize, vendor.AllowCustomersToSelectPageSize, vendor.PageSizeOptions, _vendorSettings.DefaultVendorPageSizeOptions);
                }
            }

            var selectedPriceRange = model.priceRange;

            decimal? minPriceConverted = null, maxPriceConverted = null;

            if (selectedPriceRange != null)
            {
                if (selectedPriceRange.From.HasValue)
                {
                    var minPrice = selectedPriceRange.From.Value;
                    // Bounds entered in the working currency are converted to the primary store
                    // currency before they are passed as priceMin and priceMax. An unset bound
                    // stays null.
                    minPriceConverted = await _currencyService.ConvertToPrimaryStoreCurrencyAsync(minPrice, await _workContext.GetWorkingCurrencyAsync());
                }

                if (selectedPriceRange.To.HasValue)
                {
                    var maxPrice = selectedPriceRange.To.Value;
                    maxPriceConverted = await _currencyService.ConvertToPrimaryStoreCurrencyAsync(maxPrice, 
                        await _workContext.GetWorkingCurrencyAsync());
                }

            }

            var pageIndex = model.PageNumber - 1;
            var pageSize = model.PageSize;

            var oneStepDatetime = DateTime.Now;
            // The single query returns the page of products, the associated sub-products, the SEO
            // slugs, the filterable option, manufacturer and vendor ids, and an error flag. The
            // products value is used below as a paged list.
            var (products, specSubproducts, productsSlug, filterableSpecificationAttribureOptionIds,
                  filterableProductAttribureOptionIds,
                  filterableManufacturerIds, filterableVendorIds, hasErrorTuple) =
                                            await _speedFiltersService.GetFilteredProductsAsync(
                categoryId: model.categoryId,
                manufacturerIds: model.manufacturerIds,
                subCategoriesIds: model.subCategoriesIds,
                vendorsIds: model.vendorIds,
                specIds: specIds,
                currentStoreId: (await _storeContext.GetCurrentStoreAsync()).Id,
                languageId: (await _workContext.GetWorkingLanguageAsync()).Id,
                customerRolesIds: customerRolesIds,
                showProductsFromSubcategories: _catalogSettings.ShowProductsFromSubcategories,
                pageIndex: pageIndex,
                pageSize: pageSize,
                featuredProducts: !_catalogSettings.IncludeFeaturedProductsInNormalLists ? false : null,
                searchQueryString: model.searchModel.QueryStringForSearch,
                searchInDescriptions: model.searchModel.SearchInDescriptions,
                priceMin: minPriceConverted,
                priceMax: maxPriceConverted,
                specificationSubproductIds: model.specFilterIds,
                attributeSubproductIds: model.attrFilterIds,
                orderBy: (ProductSortingEnum)model.OrderBy);
            if (_showDebugInfo)
            {
                TimeSpan TimeResult = DateTime.Now - oneStepDatetime;
                sb.AppendLine($"SpeedFiltersService.GetFilteredProductsAsync(): TimeExecution={TimeResult.ToString()}");
                oneStepDatetime = DateTime.Now;
            }
            // The service's error flag replaces the model's. When it is set, the model is returned
            // without products, filterable ids or pager.
            model.hasError = hasErrorTuple;
            if (model.hasError)
            {
                return model;
            }

            model.Products = (await PrepareMSQLProductOverviewModelsAsync(
                products: products, subProducts: specSubproducts, 
                productsSEOSlug: productsSlug, sb)).ToList();
            if (_showDebugInfo)
            {
                TimeSpan TimeResult = DateTime.Now - oneStepDatetime;
                sb.AppendLine($"PrepareProductOverviewModels():Time={TimeResult.ToString()}");
                oneStepDatetime = DateTime.Now;
            }


            model.filterableSpecificationAttributeOptionIds = filterableSpecificationAttribureOptionIds;
            model.filterableProductAttributeOptionIds = filterableProductAttribureOptionIds;
            model.filterableManufacturerIds = filterableManufacturerIds;
            model.filterableVendorIds = filterableVendorIds;

            model.PagerModel = new PagerModel(_localizationService)
            {
                PageSize = products.PageSize,
                TotalRecords = products.TotalCount,
                PageIndex = products.PageIndex,
                ShowTotalSummary = false,
                RouteActionName = routeActionName,
                UseRouteLinks = true,
                RouteValues = (IRouteValues)new ProductsRouteValues() { Id = id, PageNumber = products.PageIndex }
            };
            if (_showDebugInfo)
            {
                TimeSpan TimeResult = DateTime.Now - timeResult;
                sb.AppendLine();
                sb.AppendLine($"Prepare result model:Time={TimeResult.ToString()}");
                // All debug text gathered in sb, including that from the product models, is logged
                // once here.
                await DebugMessage(sb.ToString());
            }
            return model;
        }

        /// <summary>
        /// Builds a category-like page for a comma-separated list of specification option ids.
        /// specIds must not be null, since it is split directly. Each id that parses and resolves
        /// to an option and its attribute, both with non-blank localized names, is kept. Its option
        /// name is grouped under the attribute name. The product search and paging use the search
        /// page settings and return only the first page. Name, description and meta fields all get
        /// the same joined text.
        /// </summary>
        public virtual async Task<CategoryModel> PrepareCategoryModelAsync(string specIds)
        {
            var category = new CategoryModel();
            var UrlHelper = _urlHelperFactory.GetUrlHelper(_actionContextAccessor.ActionContext);
            var strListSpecsIds = new List<int>();
            Dictionary<string, List<string>> _specDictionary = new Dictionary<string, List<string>>();

            string[] IdsStrArr = specIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < IdsStrArr.Length; i++)
            {
                int id;
                if (int.TryParse(IdsStrArr[i], out id))
                {
                    var specOption = await _specificationAttributeService.GetSpecificationAttributeOptionByIdAsync(id);
                    if (specOption != null)
                    {
                        var spec = await _specificationAttributeService.GetSpecificationAttributeByIdAsync(specOption.SpecificationAttributeId);
                        if (spec != null)
                        {
                            string specName = await _localizationService.GetLocalizedAsync(spec, x => x.Name);
                            string specOptionName = await _localizationService.GetLocalizedAsync(specOption, x => x.Name);
                            // An option whose name or whose attribute's name localizes to blank is
                            // left out of both the text and the product filter.
                            if (!string.IsNullOrWhiteSpace(specOptionName) && !string.IsNullOrWhiteSpace(specName))
                            {
                                strListSpecsIds.Add(specOption.Id);
                                if (!_specDictionary.ContainsKey(specName))
                                {
                                    _specDictionary.Add(specName, new List<string>());
                                }
                                // Duplicate option names under one attribute are listed once, but
                                // each option id was already added to the filter list.
                                if (!_specDictionary[specName].Contains(specOptionName))
                                {
                                    _specDictionary[specName].Add(specOptionName);
                                }
                                specOption = null;
                                specName = null;
                            }
                        }
                    }
                }
            }
            string strListResult = "";
            // Groups are ordered by attribute name and joined with "; ", and options within a
            // group with ", ". The attribute names themselves do not appear. Example: Size: L and
            // Color: Red, Blue give "Red, Blue; L".
            foreach (var kv in _specDictionary.OrderBy(s => s.Key))
            {
                if (!string.IsNullOrWhiteSpace(strListResult))
                {
                    strListResult += "; ";
                }
                strListResult += string.Join(", ", kv.Value);
            }
            category.CatalogProductsModel = new CatalogProductsModel();
            category.CatalogProductsModel.UseAjaxLoading = _catalogSettings.UseAjaxCatalogProductsLoading;

            var store = await _storeContext.GetCurrentStoreAsync();

            // A fresh command is filled by the three catalog steps below. The search reads
            // command.OrderBy.Value, so the sorting step must leave OrderBy set.
            var command = new CatalogProductsCommand();

            await _catalogModelFactory.PrepareSortingOptionsAsync(category.CatalogProductsModel, command);
            await _catalogModelFactory.PrepareViewModesAsync(category.CatalogProductsModel, command);
            await _catalogModelFactory.PreparePageSizeOptionsAsync(category.CatalogProductsModel, command,
                _catalogSettings.SearchPageAllowCustomersToSelectPageSize,
                _catalogSettings.SearchPagePageSizeOptions,
                _catalogSettings.SearchPageProductsPerPage);

            var specificationAttributeOptions = new List<int>();
            var specificationAttributeOptions2 = await _specificationAttributeService.GetSpecificationAttributeOptionsByIdsAsync(strListSpecsIds.ToArray());
            // Passes an empty category list and no keywords. Only the resolved specification
            // options and the command's manufacturer ids restrict the search.
            var productsResult = await _productService.SearchProductsAsync(
                pageIndex: 0,
                pageSize: _catalogSettings.SearchPageProductsPerPage,
                categoryIds: specificationAttributeOptions,
                manufacturerIds: command.ManufacturerIds,
                storeId: store.Id,
                visibleIndividuallyOnly: true,
                keywords: null,
                filteredSpecOptions: specificationAttributeOptions2,
                orderBy: (ProductSortingEnum)command.OrderBy.Value);
            var t = specificationAttributeOptions2.Any();
            // The no-result message appears only when options were resolved and nothing matched.
            // When no option resolved, the search runs with no option filter and its products are
            // shown.
            if (productsResult.Count == 0 && t)
            {
                category.CatalogProductsModel.NoResultMessage = await _localizationService.GetResourceAsync("SpeedFilterSpec.Products.NoResult");

            }
            else
            {
                category.CatalogProductsModel.Products = (await _productModelFactory.PrepareProductOverviewModelsAsync(productsResult, true, true)).
                    ToList();

                category.CatalogProductsModel.LoadPagedList(productsResult);
            }

            category.Id = 0;
            category.Name = strListResult;
            category.Description = strListResult;
            category.MetaKeywords = strListResult;
            category.MetaDescription = strListResult;
            category.MetaTitle = strListResult;
            // The slug is the CatalogSpecsFilter route URL followed by the raw specIds string as
            // received.
            category.SeName = UrlHelper.RouteUrl("CatalogSpecsFilter") + "/" + specIds;
            return category;
        }

        /// <summary>
        /// Builds the rating totals for a product box. With per-store reviews, it sums the ratings
        /// and counts the approved reviews of the current store and caches that by product and
        /// store. Otherwise it uses the totals stored on the product. ProductId,
        /// AllowCustomerReviews and CanAddNewReview are set after the cache lookup, so
        /// CanAddNewReview is computed on every call.
        /// </summary>
        protected virtual async Task<ProductReviewOverviewModel> PrepareProductReviewOverviewModelAsync(Product product)
        {
            ProductReviewOverviewModel productReview;
            if (_catalogSettings.ShowProductReviewsPerStore)
            {
                var cacheKey = _staticCacheManager.PrepareKeyForDefaultCache(NopModelCacheDefaults.ProductReviewsModelKey, product,
                    await _storeContext.GetCurrentStoreAsync());
                productReview = await _staticCacheManager.GetAsync(cacheKey, async () =>
                {
                    var approvedProductReviews = await _productService.GetAllProductReviewsAsync(0,
                        true, null, null, null, storeId: (await _storeContext.GetCurrentStoreAsync()).Id,
                        productId: product.Id);

                    var result = new ProductReviewOverviewModel
                    {
                        RatingSum = approvedProductReviews.Sum(pr => pr.Rating),
                        TotalReviews = approvedProductReviews.Count
                    };

                    return result;
                });
            }
            else
            {
                productReview = new ProductReviewOverviewModel
                {
                    RatingSum = product.ApprovedRatingSum,
                    TotalReviews = product.ApprovedTotalReviews
                };
            }

            if (productReview != null)
            {
                productReview.ProductId = product.Id;
                productReview.AllowCustomerReviews = product.AllowCustomerReviews;
                productReview.CanAddNewReview = await _productService.CanAddReviewAsync(product.Id, (await _storeContext.GetCurrentStoreAsync()).Id);
            }

            return productReview;
        }
        /// <summary>
        /// Builds the picture models for a product box, cached per product, size, the all-pictures
        /// setting, language, connection security and store. productThumbPictureSize overrides the
        /// media setting when given. Every picture gets a thumbnail URL and a full-size URL,
        /// requested together. Title and alt text fall back to localized formats that include the
        /// product's localized name.
        /// </summary>
        protected virtual async Task<IList<PictureModel>> PrepareProductOverviewPicturesModelAsync(Product product,
            int? productThumbPictureSize = null)
        {
            if (product == null)
                throw new ArgumentNullException(nameof(product));

            var productName = await _localizationService.GetLocalizedAsync(product, x => x.Name);
            var pictureSize = productThumbPictureSize.GetValueOrDefault(_mediaSettings.ProductThumbPictureSize);

            async Task<List<PictureModel>> productPicturesNumberInfModelFactory()
            {
                //if not found, let's take the default picture (null)
                var productPictures =
                     (await _pictureService.GetPicturesByProductIdAsync(product.Id,
                     !_catalogSettings.DisplayAllPicturesOnCatalogPages ? 1 : 0)).DefaultIfEmpty();

                // DefaultIfEmpty means a product with no pictures still yields one model, built
                // from a null picture. That is why the Title and AlternateText checks below test
                // picture for null.
                return await productPictures
                        .SelectAwait(async (picture) =>
                        {
                            // Both URLs are fetched concurrently. urls[0] is the thumbnail at
                            // pictureSize and urls[1] is the full-size image from targetSize 0, in
                            // the order passed to Task.WhenAll.
                            var urls = await Task.WhenAll(
                                _pictureService.GetPictureUrlAsync(picture: picture,
                                                                    targetSize: pictureSize),
                                    _pictureService.GetPictureUrlAsync(picture: picture, targetSize: 0)
                                );
                            var imageUrl = urls[0].Url;
                            var fullSizeImageUrl = urls[1].Url;
                            var model = new PictureModel
                            {
                                ImageUrl = imageUrl,
                                FullSizeImageUrl = fullSizeImageUrl,
                                Title = (picture != null && !string.IsNullOrEmpty(picture.TitleAttribute))
                                ? picture.TitleAttribute
                                : string.Format(
                                    await _localizationService.GetResourceAsync("Media.Product.ImageLinkTitleFormat.Details"),
                                    productName),
                                AlternateText = (picture != null && !string.IsNullOrEmpty(picture.AltAttribute))
                                ? picture.AltAttribute
                                : string.Format(
                                    await _localizationService.GetResourceAsync("Media.Product.ImageAlternateTextFormat.Details"),
                                    productName)
                            };
                            return model;
                        })
                        .ToListAsync();
            }

            var cacheKey = _staticCacheManager.PrepareKeyForDefaultCache(NopModelCacheDefaults.ProductOverviewPicturesModelKey,
                product, pictureSize,
                true, _catalogSettings.DisplayAllPicturesOnCatalogPages,
                await _workContext.GetWorkingLanguageAsync(),
                _webHelper.IsCurrentConnectionSecured(), await _storeContext.GetCurrentStoreAsync());
            // The local factory runs only when the key is not already cached.
            return await _staticCacheManager.GetAsync(cacheKey, productPicturesNumberInfModelFactory);

        }

        /// <summary>
        /// Chooses the price builder by product type. Grouped products are priced from their
        /// associated products in subProducts; every other type, including any not listed, uses the
        /// simple builder.
        /// </summary>
        protected virtual async Task<ProductOverviewModel.ProductPriceModel> PrepareProductOverviewPriceModelAsync(
            Product product,
            IList<Product> subProducts,
            StringBuilder debug)
        {
            if (product == null)
                throw new ArgumentNullException(nameof(product));

            var priceModel = new ProductOverviewModel.ProductPriceModel();

            switch (product.ProductType)
            {
                case ProductType.GroupedProduct:
                    {
                        await PrepareGroupedProductOverviewPriceModelAsync(product, priceModel, subProducts);
                        break;
                    }

                case ProductType.SimpleProduct:
                default:
                    {
                        await PrepareSimpleProductOverviewPriceModelAsync(product, priceModel);
                        break;
                    }
            }

            return priceModel;
        }

        /// <summary>
        /// Fills the price box for a single product. Buy and wishlist buttons are disabled by the
        /// product flag or by missing cart, wishlist or price-display permission. Prices are shown
        /// only with the DisplayPrices permission and not for customer-entered prices. The
        /// displayed amount is the lowest final price, after tax and converted to the working
        /// currency. Call-for-price products show a text instead of an amount.
        /// </summary>
        protected virtual async Task PrepareSimpleProductOverviewPriceModelAsync(Product product, ProductOverviewModel.ProductPriceModel priceModel)
        {
            priceModel.DisableBuyButton = product.DisableBuyButton ||
                                          !await _permissionService.AuthorizeAsync(StandardPermissionProvider.EnableShoppingCart) ||
                                          !await _permissionService.AuthorizeAsync(StandardPermissionProvider.DisplayPrices);

            priceModel.DisableWishlistButton = product.DisableWishlistButton ||
                                               !await _permissionService.AuthorizeAsync(StandardPermissionProvider.EnableWishlist) ||
                                               !await _permissionService.AuthorizeAsync(StandardPermissionProvider.DisplayPrices);
            priceModel.DisableAddToCompareListButton = !_catalogSettings.CompareProductsEnabled;
            priceModel.IsRental = product.IsRental;

            if (product.AvailableForPreOrder)
            {
                // True when there is no availability start date or the start is now or later.
                priceModel.AvailableForPreOrder = !product.PreOrderAvailabilityStartDateTimeUtc.HasValue ||
                                                  product.PreOrderAvailabilityStartDateTimeUtc.Value >= DateTime.UtcNow;
                priceModel.PreOrderAvailabilityStartDateTimeUtc = product.PreOrderAvailabilityStartDateTimeUtc;
            }

            if (await _permissionService.AuthorizeAsync(StandardPermissionProvider.DisplayPrices))
            {
                if (product.CustomerEntersPrice)
                {
                    //do nothing
                }
                else
                {
                    var minPossiblePriceWithoutDiscount = decimal.Zero;
                    var minPossiblePriceWithDiscount = decimal.Zero;

                    // Call-for-price text is shown unless admins may buy such products and the
                    // current session is an impersonation.
                    if (product.CallForPrice && (!_orderSettings.AllowAdminsToBuyCallForPriceProducts || _workContext.OriginalCustomerIfImpersonated == null))
                    {
                        priceModel.OldPrice = null;
                        priceModel.Price = await _localizationService.GetResourceAsync("Products.CallForPrice");
                    }
                    else
                    {
                        var store = await _storeContext.GetCurrentStoreAsync();
                        var customer = await _workContext.GetCurrentCustomerAsync();
                        (minPossiblePriceWithoutDiscount, minPossiblePriceWithDiscount, _, _) =
                            await _priceCalculationService.GetFinalPriceAsync(product: product,
                            customer: customer,
                            store: store, quantity: 1);
                        //calculate for the maximum quantity (in case if we have tier prices)
                        if (product.HasTierPrices)
                        {
                            var (tierPriceWithoutDiscount, tierPriceWithDiscount, _, _) =
                                await  _priceCalculationService.GetFinalPriceAsync(product: product,
                                customer: customer,
                                store: store, quantity: int.MaxValue);
                            minPossiblePriceWithoutDiscount = Math.Min(minPossiblePriceWithoutDiscount, tierPriceWithoutDiscount);
                            minPossiblePriceWithDiscount = Math.Min(minPossiblePriceWithDiscount, tierPriceWithDiscount);

                        }

                        //convert to primary store currency
                        var oldPriceBase = (await _taxService.GetProductPriceAsync(product, product.OldPrice)).price;
                        var finalPriceWithoutDiscountBase = (await _taxService.GetProductPriceAsync(product, minPossiblePriceWithoutDiscount)).price;
                        var finalPriceWithDiscountBase = (await _taxService.GetProductPriceAsync(product, minPossiblePriceWithDiscount)).price;

                        // Tax is applied in the primary store currency first, and only the three
                        // results are converted to the working currency.
                        var oldPrice = await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(oldPriceBase, await _workContext.GetWorkingCurrencyAsync());
                        var finalPriceWithoutDiscount = await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(finalPriceWithoutDiscountBase, await _workContext.GetWorkingCurrencyAsync());
                        var finalPriceWithDiscount = await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(finalPriceWithDiscountBase, await _workContext.GetWorkingCurrencyAsync());

                        var tierPrices = new List<TierPrice>();

                        if (product.HasTierPrices)
                        {
                            tierPrices.AddRange(await _productService.GetTierPricesAsync(product, customer, store));
                        }

                        //When there is just one tier (with  qty 1), 
                        //there are no actual savings in the list.
                        if (tierPrices.Any() && !(tierPrices.Count == 1 && tierPrices[0].Quantity <= 1))
                        {
                            priceModel.OldPrice = null;
                            priceModel.Price = string.Format(await _localizationService.GetResourceAsync("Products.PriceRangeFrom"),
                                await _priceFormatter.FormatPriceAsync(finalPriceWithDiscount));
                            priceModel.PriceValue = finalPriceWithDiscount;
                        }
                        else
                        {
                            var oldPriceValue = decimal.Zero;
                            // The crossed-out price is the product's OldPrice when it is positive
                            // and differs from the undiscounted price. A discount overrides that
                            // with the undiscounted price. Example, ignoring tax and currency:
                            // OldPrice 120, undiscounted 100 and discounted 90 show 100 crossed
                            // out and 90 as the price.
                            if (finalPriceWithoutDiscountBase != oldPriceBase && oldPriceBase > decimal.Zero)
                            {
                                oldPriceValue = oldPrice;
                            }
                            if (finalPriceWithoutDiscountBase != finalPriceWithDiscountBase)
                            {
                                oldPriceValue = finalPriceWithoutDiscount;
                            }
                            if (oldPriceValue > decimal.Zero)
                            {
                                priceModel.OldPrice = await _priceFormatter.FormatPriceAsync(oldPriceValue);
                            }

                            priceModel.Price = await _priceFormatter.FormatPriceAsync(finalPriceWithDiscount);
                            priceModel.PriceValue = finalPriceWithDiscount;
                        }

                        if (product.IsRental)
                        {
                            // Rental products get their rental period wrapped around both strings.
                            priceModel.OldPrice = await _priceFormatter.FormatRentalProductPeriodAsync(product, priceModel.OldPrice);
                            priceModel.Price = await _priceFormatter.FormatRentalProductPeriodAsync(product, priceModel.Price);
                        }

                        // Tax and shipping info is shown only when the setting is on and the
                        // product ships and does not ship free.
                        priceModel.DisplayTaxShippingInfo = _catalogSettings.DisplayTaxShippingInfoProductBoxes
                            && product.IsShipEnabled
                            && !product.IsFreeShipping;

                        priceModel.BasePricePAngV = await _priceFormatter.FormatBasePriceAsync(product, finalPriceWithDiscount);
                    }

                }
            }
            else
            {
                //hide prices
                priceModel.OldPrice = null;
                priceModel.Price = null;
            }
        }
        /// <summary>
        /// Fills the price box for a grouped product from the lowest price among its associated
        /// products in subProducts. Buttons depend only on permissions here. With no associated
        /// products the method stops after the buttons and shows no price. The lowest product's
        /// CustomerEntersPrice hides the price, and its CallForPrice shows the call-for-price text.
        /// </summary>
        protected virtual async Task PrepareGroupedProductOverviewPriceModelAsync(Product product,
            ProductOverviewModel.ProductPriceModel priceModel,
            IList<Product> subProducts)
        {
            // Associated products come only from the list the query returned; nothing more is
            // loaded here.
            var associatedProducts = subProducts.Where(p => p.ParentGroupedProductId == product.Id).ToList();

            priceModel.DisableBuyButton = !await _permissionService.AuthorizeAsync(StandardPermissionProvider.EnableShoppingCart) || !await _permissionService.AuthorizeAsync(StandardPermissionProvider.DisplayPrices);

            priceModel.DisableWishlistButton = !await _permissionService.AuthorizeAsync(StandardPermissionProvider.EnableWishlist) || !await _permissionService.AuthorizeAsync(StandardPermissionProvider.DisplayPrices);
            priceModel.DisableAddToCompareListButton = !_catalogSettings.CompareProductsEnabled;

            if (!associatedProducts.Any())
                return;

            if (await _permissionService.AuthorizeAsync(StandardPermissionProvider.DisplayPrices))
            {
                //find a minimum possible price
                decimal? minPossiblePrice = null;
                Product minPriceProduct = null;
                var store = await _storeContext.GetCurrentStoreAsync();
                var customer = await _workContext.GetCurrentCustomerAsync();

                // Each item's price is its quantity-1 discounted price, lowered to its deepest
                // tier price when it has tiers. The strictly lower price wins, so a tie keeps the
                // earlier item. Example: A at 30 and B at 25 with a tier of 20 pick B at 20.
                foreach (var associatedProduct in associatedProducts)
                {
                    //calculate for the maximum quantity (in case if we have tier prices)
                    var (_, tmpMinPossiblePriceWithDiscount, _, _) = await _priceCalculationService.GetFinalPriceAsync(
                        product: associatedProduct,
                        customer: customer,
                        store: store,
                        decimal.Zero,
                        true,
                        quantity: 1);

                    if (associatedProduct.HasTierPrices)
                    {
                        var (_, tierPriceWithDiscount, _, _) = await _priceCalculationService.GetFinalPriceAsync(
                            product: associatedProduct,
                            customer: customer,
                            store: store,
                            decimal.Zero,
                            true,
                            quantity: int.MaxValue);
                        tmpMinPossiblePriceWithDiscount = Math.Min(tmpMinPossiblePriceWithDiscount, tierPriceWithDiscount);
                    }



                    if (!minPossiblePrice.HasValue || tmpMinPossiblePriceWithDiscount < minPossiblePrice.Value)
                    {
                        minPriceProduct = associatedProduct;
                        minPossiblePrice = tmpMinPossiblePriceWithDiscount;
                    }
                }

                if (minPriceProduct == null || minPriceProduct.CustomerEntersPrice)
                    return;

                if (minPriceProduct.CallForPrice && (!_orderSettings.AllowAdminsToBuyCallForPriceProducts || _workContext.OriginalCustomerIfImpersonated == null))
                {
                    priceModel.OldPrice = null;
                    priceModel.Price = await _localizationService.GetResourceAsync("Products.CallForPrice");
                }
                else
                {
                    // Tax is applied to the winner's price in the primary currency, and the result
                    // is converted and shown as a "from" price.
                    var minPossiblePriceForDisplayingBase = (await _taxService.GetProductPriceAsync(minPriceProduct, minPossiblePrice.Value)).price;
                    var finalPrice = await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(minPossiblePriceForDisplayingBase, await _workContext.GetWorkingCurrencyAsync());

                    priceModel.OldPrice = null;
                    priceModel.Price = string.Format(await _localizationService.GetResourceAsync("Products.PriceRangeFrom"),
                        await _priceFormatter.FormatPriceAsync(finalPrice));
                    priceModel.PriceValue = finalPrice;

                    // The base price is computed for the grouped product from the amount before
                    // currency conversion.
                    priceModel.BasePricePAngV = await _priceFormatter.FormatBasePriceAsync(product, minPossiblePriceForDisplayingBase);
                }
            }
            else
            {
                //hide prices
                priceModel.OldPrice = null;
                priceModel.Price = null;
            }
        }

        /// <summary>
        /// Tells whether pageSize is one of the allowed options. It is false when customers may not
        /// choose a page size or no options exist. Empty entity options fall back to the given
        /// defaults. Options are split on commas and spaces, and unparsable entries are ignored.
        /// Example: "6, 3, 9" allows 3 but not 5.
        /// </summary>
        private static bool IsSelectablePageSize(int pageSize, bool allowCustomersToSelectPageSize,
            string pageSizeOptions, string defaultPageSizeOptions)
        {
            if (!allowCustomersToSelectPageSize)
                return false;

            if (string.IsNullOrEmpty(pageSizeOptions))
                pageSizeOptions = defaultPageSizeOptions;

            if (string.IsNullOrEmpty(pageSizeOptions))
                return false;

            return pageSizeOptions.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Any(s => int.TryParse(s, out var option) && option == pageSize);
        }

        /// <summary>
        /// Picks the default page size for a category, manufacturer or vendor page. Without
        /// customer selection it returns the entity's own PageSize. Otherwise it returns the first
        /// option in the list (or in the defaults when the list is empty), falling back to the
        /// entity's PageSize when there are no options or the first one does not parse. Example:
        /// options "12, 24" give 12.
        /// </summary>
        private int WorkWithModelPageSize(int cagegoryPageSize, bool allowCustomersToSelectPageSize,
            string pageSizeOptions, string defaultCategoryPageSizeOptions)
        {
            if (!allowCustomersToSelectPageSize)
                return cagegoryPageSize;

            if (string.IsNullOrEmpty(pageSizeOptions))
                pageSizeOptions = defaultCategoryPageSizeOptions;

            if (!string.IsNullOrEmpty(pageSizeOptions))
            {
                var curStr = pageSizeOptions.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
                var result = cagegoryPageSize;
                if (!string.IsNullOrWhiteSpace(curStr))
                {
                    // A failed parse still sets result to 0, which is why the entity page size is
                    // returned separately below.
                    if (int.TryParse(curStr, out result))
                        return result;
                }
            }
            return cagegoryPageSize;
        }
    }
}
