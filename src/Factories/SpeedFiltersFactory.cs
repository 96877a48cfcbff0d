/*
 * Builds the storefront models for a filtered product listing and for a listing driven by
 * specification attribute options. PrepareSelectedSpeedFilterModelAsync parses the filter string
 * into a price range, id lists and block/option pairs, and merges in any advanced search choices.
 * It then picks a route from the given category, manufacturer, vendor or search, checks
 * authorization, resolves paging and asks ISpeedFiltersService for one page of products together
 * with the ids that stay filterable. Those products become overview models, either through
 * nopCommerce's own factory or through the local price, picture and review helpers. Debug text
 * gathers in a StringBuilder and reaches the logger only when the showDebugInfo setting is on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Features;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Vendors;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Security;
using Nop.Services.Tax;
using Nop.Web.Factories;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Framework.Mvc.Routing;
using Nop.Web.Infrastructure.Cache;
using Nop.Web.Models.Catalog;
using Nop.Web.Models.Common;
using Nop.Web.Models.Media;
using MelveVo.Plugin.Misc.SpeedFilters.Services;
using MelveVo.Plugin.Misc.SpeedFilters.Domain;
using MelveVo.Plugin.Misc.SpeedFilters.Models;
using MelveVo.Plugin.Misc.SpeedFilters.Infrastructure;
using MelveVo.Plugin.Misc.SpeedFilters.Logger;


namespace MelveVo.Plugin.Misc.SpeedFilters.Factories
{
    /// <summary>
    /// Represents the product model factory
    /// </summary>
    public class SpeedFiltersFactory : ISpeedFiltersFactory
    {
        #region fields

        /// <summary>
        /// Copied from SpeedFiltersSettings.showDebugInfo once in the constructor, so a settings
        /// change is not seen by an instance that already exists; every timing and debug line in
        /// this class is guarded by it.
        /// </summary>
        private readonly bool debugMode;

        /// <summary>
        /// Prefix that marks the price segment in the filter string, as in "price/(10-20)".
        /// </summary>
        const string PRICE = "price";

        private readonly INopUrlHelper _nopUrlHelper;
        private readonly IProductModelFactory _productModelFactory;
        private readonly ICatalogModelFactory _catalogModelFactory;
        private readonly ISpecificationAttributeService _specificationAttributeService;
        private readonly ISpeedFiltersService _speedFiltersService;
        private readonly ILocalizationService _localizationService;
        private readonly ICustomerService _customerService;
        private readonly ICurrencyService _currencyService;
        private readonly IPictureService _pictureService;
        private readonly IProductService _productService;
        private readonly IProductReviewService _productReviewService;
        private readonly IPermissionService _permissionService;
        private readonly ITaxService _taxService;
        private readonly IPriceCalculationService _priceCalculationService;
        private readonly IWorkContext _workContext;
        private readonly IStoreContext _storeContext;
        private readonly IWebHelper _webHelper;
        private readonly IStaticCacheManager _staticCacheManager;
        private readonly IPriceFormatter _priceFormatter;
        private readonly CatalogSettings _catalogSettings;
        private readonly VendorSettings _vendorSettings;
        private readonly MediaSettings _mediaSettings;
        private readonly OrderSettings _orderSettings;
        private readonly SpeedFiltersSettings _speedFiltersSettings;

        private readonly ZENDATRALogger logger;
        #endregion

        #region ctor

        public SpeedFiltersFactory(
            ZENDATRALogger zendatraLogger,

            INopUrlHelper nopUrlHelper,
            IProductModelFactory productModelFactory,
            ICatalogModelFactory catalogModelFactory,
            ISpecificationAttributeService specificationAttributeService,
            ISpeedFiltersService speedFiltersService,
            ILocalizationService localizationService,
            ICustomerService customerService,
            ICurrencyService currencyService,
            IPictureService pictureService,
            IProductService productService,
            IProductReviewService productReviewService,
            IPermissionService permissionService,
            ITaxService taxService,
            IPriceCalculationService priceCalculationService,
            IWorkContext workContext,
            IStoreContext storeContext,
            IWebHelper webHelper,
            IStaticCacheManager staticCacheManager,
            IPriceFormatter priceFormatter,
            CatalogSettings catalogSettings,
            VendorSettings vendorSettings,
            MediaSettings mediaSettings,
            OrderSettings orderSettings,
            SpeedFiltersSettings speedFiltersSettings)
        {
            _nopUrlHelper = nopUrlHelper;
            _productModelFactory = productModelFactory;
            _catalogModelFactory = catalogModelFactory;
            _specificationAttributeService = specificationAttributeService;
            _speedFiltersService = speedFiltersService;
            _localizationService = localizationService;
            _customerService = customerService;
            _currencyService = currencyService;
            _pictureService = pictureService;
            _productService = productService;
            _productReviewService = productReviewService;
            _taxService = taxService;
            _permissionService = permissionService;
            _priceCalculationService = priceCalculationService;
            _workContext = workContext;
            _storeContext = storeContext;
            _webHelper = webHelper;
            _staticCacheManager = staticCacheManager;
            _priceFormatter = priceFormatter;
            _catalogSettings = catalogSettings;
            _vendorSettings = vendorSettings;
            _mediaSettings = mediaSettings;
            _orderSettings = orderSettings;
            _speedFiltersSettings = speedFiltersSettings;

            // Read before any method runs, because SaveDebugMessageAsync and the timing blocks
            // test only this field and never the settings object.
            this.debugMode = _speedFiltersSettings.showDebugInfo;

            this.logger = zendatraLogger;
        }

        #endregion

        #region metody pomocnicze modelu FiltryWyszukaj

        /// <summary>
        /// Writes the message through the logger only in debug mode, so callers can build and pass
        /// debug text freely without checking the flag themselves.
        /// </summary>
        private async Task SaveDebugMessageAsync(string message)
        {
            if (!debugMode) return;

            await logger.LogMessageAsync(message);
        }

        /// <summary>
        /// Appends the parsed selection as readable lines, one per group, with each id followed by
        /// ", ". It reads priceRange and all the id lists without null checks, so it must run only
        /// after the private PrepareSelectedSpeedFilterModelAsync has filled them. Search details
        /// appear only when search is enabled, and the advanced fields only when advanced search is
        /// on.
        /// </summary>
        private void AddConfigurationToSB(SelectedSpeedFilterModel model, StringBuilder sb)
        {
            sb.AppendLine($"PageNumber: {model.PageNumber}, OrderBy: {model.OrderBy}, ListViewMode: {model.ViewMode}, PageSize: {model.PageSize}");

            sb.AppendLine($"CENA OD: {model.priceRange.From}, CENA DO: {model.priceRange.To}");

            sb.Append($"Producenci: ");
            foreach (var item in model.manufacturerIds)
            {
                sb.Append($"{item}, ");
            }
            sb.AppendLine("");

            sb.Append($"Podkategorie:   ");
            foreach (var item in model.subCategoriesIds)
            {
                sb.Append($"{item}, ");
            }
            sb.AppendLine("");

            sb.Append($"Sprzedawcy:    ");
            foreach (var item in model.vendorIds)
            {
                sb.Append($"{item}, ");
            }
            sb.AppendLine("");

            sb.AppendLine($"F-S:");
            foreach (var item in model.specFilterIds)
            {
                sb.AppendLine($"BlokId: {item.BlockId}, OpcjaId: {item.Id}");
            }
            sb.AppendLine($"A-F:");
            foreach (var item in model.attrFilterIds)
            {
                sb.AppendLine($"BlokId: {item.BlockId}, OpcjaId: {item.Id}");
            }

            if (model.searchModel.Enabled)
            {
                sb.AppendLine($"SEARCH:");
                sb.AppendLine($"q: {model.searchModel.QueryStringForSearch}");
                sb.AppendLine($"advancedSearch: {model.searchModel.AdvancedSearch}");
                if (model.searchModel.AdvancedSearch)
                {
                    sb.AppendLine($"cat: {model.searchModel.CategoryId}");
                    sb.AppendLine($"subCat: {model.searchModel.IncludeSubCategories}");
                    sb.AppendLine($"man: {model.searchModel.ManufacturerId}");
                    sb.AppendLine($"ven: {model.searchModel.VendorId}");
                    sb.AppendLine($"Desc: {model.searchModel.SearchInDescriptions}");
                    sb.AppendLine($"Tags: {model.searchModel.SearchInProductTags}");
                }
            }

        }

        /// <summary>
        /// Gets the value that follows the start pattern "/(", up to the ")" that closes it
        /// </summary>
        /// <param name="from"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        private T GetValueFromStringBetweenCharacters<T>(string from, string start)
        {
            // Null, empty or blank input yields default(T), such as null for string or 0 for int.
            if (string.IsNullOrWhiteSpace(from))
                return default;

            string result = null;

            // The pattern is matched case-insensitively: both the prefix and the searched copy of
            // the input are lowered, so "PRICE/(" and "price/(" match alike.
            var startPattern = start.Trim().ToLower() + "/(";
            var startIndex = from.Trim().ToLower().IndexOf(startPattern);
            if (startIndex != -1)
            {
                // The value starts right after the pattern. For from "price/(10-20)" and start
                // "price", startIndex is 0, the pattern length is 7, and this leaves "10-20)".
                result = from.Substring(startIndex + startPattern.Length);

                // Cuts at the first ")" after the pattern. Without a closing bracket the rest of
                // the string is kept, and a ")" inside a value ends it early.
                var endIndex = result.IndexOf(")");
                if (endIndex != -1)
                {
                    result = result.Substring(0, endIndex);
                }
            }

            // CommonHelper.To converts the text to T; an empty value between the brackets, as in
            // "price/()", falls through to default.
            if (!string.IsNullOrEmpty(result))
                return CommonHelper.To<T>(result);

            return default;
        }

        /// <summary>
        /// Turns the price segment into an optional lower and upper bound. Parts that are empty or
        /// not numbers leave their bound null, and the en-US culture makes "." the decimal
        /// separator whatever the shop language is.
        /// </summary>
        private PriceRange GetValuesFromStringBetweenCharacters(string from, string start)
        {
            var values = GetValueFromStringBetweenCharacters<string>(from, start);

            decimal? minPrice = null, maxPrice = null;

            if (!string.IsNullOrEmpty(values))
            {
                // Splitting on '-' gives these cases: "10-20" sets From 10 and To 20, "10" or
                // "10-" sets only From, "-20" sets only To, and "1-2-3" has three parts, so both
                // bounds stay null.
                var normalized = values.Trim().Split('-');
                if (normalized.Length == 1)
                {
                    // With a single part the value is taken as the lower bound only.
                    if (!string.IsNullOrEmpty(normalized[0]) && !string.IsNullOrEmpty(normalized[0].Trim()) && decimal.TryParse(normalized[0].Trim(), NumberStyles.Number, new CultureInfo("en-US"), out var min))
                        minPrice = min;
                }
                // With two parts each side is parsed on its own, so one bad side does not stop the
                // other bound from being set.
                if (normalized.Length == 2)
                {
                    if (!string.IsNullOrEmpty(normalized[0]) && !string.IsNullOrEmpty(normalized[0].Trim()) && decimal.TryParse(normalized[0].Trim(), NumberStyles.Number, new CultureInfo("en-US"), out var min))
                        minPrice = min;
                    if (!string.IsNullOrEmpty(normalized[1]) && !string.IsNullOrEmpty(normalized[1].Trim()) && decimal.TryParse(normalized[1].Trim(), NumberStyles.Number, new CultureInfo("en-US"), out var max))
                        maxPrice = max;
                }
            }

            return new PriceRange() { From = minPrice, To = maxPrice };
        }

        /// <summary>
        /// Reads a "/"-separated list of positive integers after the prefix. For "man/(3/7/x/0)" it
        /// returns [3, 7]; text that is not a number and values of 0 or less are dropped,
        /// duplicates are kept, and a missing segment gives an empty list rather than null.
        /// </summary>
        private IList<int> GetValueFromStringBetweenCharacters(string filterString, string prefix)
        {
            IList<int> ids = new List<int>();

            if (string.IsNullOrWhiteSpace(filterString))
                return ids;

            // The whole string is lowered here as well, so the prefix match does not depend on
            // case.
            filterString = filterString.ToLower().Trim();
            var values = GetValueFromStringBetweenCharacters<string>(filterString, prefix.ToLower());

            if (!string.IsNullOrEmpty(values))
            {
                // RemoveEmptyEntries drops the empty pieces left by doubled or trailing slashes,
                // as in "3//7/".
                foreach (var item in values.Trim().Split(new[] { "/" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (string.IsNullOrWhiteSpace(item))
                        continue;

                    var value = 0;
                    // A failed TryParse leaves value at 0, which the check below then rejects.
                    int.TryParse(item.Trim(), out value);

                    if (value > 0)
                        ids.Add(value);
                }
            }

            return ids;
        }

        /// <summary>
        /// Parses the block/option pairs used for specification and attribute filters. Blocks are
        /// split by "§", each block has the form "blockId!optionId/optionId", and each option
        /// becomes one FilterElement. For "spec/(5!12/13§8!20)" the result is (5,12), (5,13) and
        /// (8,20).
        /// </summary>
        private async Task<IList<SelectedSpeedFilterModel.FilterElement>> PrepareFiltersIdsAsync(string filterString, string name)
        {

            var ids = new List<SelectedSpeedFilterModel.FilterElement>();

            if (string.IsNullOrWhiteSpace(filterString))
                return ids;

            var sb = new StringBuilder();
            sb.AppendLine($"{name}: qs: {filterString}");
            filterString = filterString.ToLower().Trim();
            // The prefix is lowered to match the lowered filter string, so the lookup does not
            // depend on case.
            var value = GetValueFromStringBetweenCharacters<string>(filterString, name.ToLower());
            sb.AppendLine($"values: {value}");
            if (!string.IsNullOrEmpty(value))
            {
                foreach (var item in value.Trim().Split(new[] { "§" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    sb.AppendLine($"value(cala seria atr): {item}");
                    // A block with no "!" or with a block id that is not a number is skipped
                    // whole, though its text still goes into the debug output.
                    var separatorIndex = item.IndexOf('!');
                    var blockId = 0;
                    if (separatorIndex != -1 && int.TryParse(item.Substring(0, separatorIndex), out blockId))
                    {
                        // Everything after the first "!" is the option list, split on "/" with
                        // empty pieces removed.
                        foreach (var id in item.Substring(separatorIndex + 1).Trim().Split(new[] { "/" }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (string.IsNullOrWhiteSpace(id))
                                continue;

                            var optionId = 0;
                            if (int.TryParse(id.Trim(), out optionId))
                            {
                                // Option 0 or below is not added as a filter but is still written
                                // to the debug text.
                                if (optionId > 0)
                                    ids.Add(new SelectedSpeedFilterModel.FilterElement { BlockId = blockId, Id = optionId });
                                sb.AppendLine($"value(block id/oprion id): {blockId}/{optionId}");
                            }
                        }
                    }
                    sb.AppendLine();
                }
            }


            // The parse trace goes to the logger on every call in debug mode, even when no pair
            // was found.
            await SaveDebugMessageAsync(sb.ToString());

            return ids;

        }

        /// <summary>
        /// Fills the model from the request: paging and sorting are copied as they are, then each
        /// filter group is parsed from FilterString. showEmptyResult turns true as soon as any
        /// group yields a value, so the view can tell "filtered to nothing" from "nothing
        /// selected". Search settings are read last so that advanced search ids can be merged into
        /// lists that already exist.
        /// </summary>
        private async Task PrepareSelectedSpeedFilterModelAsync(SelectedSpeedFilterModel model, FilterRequestModel filterModel)
        {
            // Reset first; each filter group below can only switch it to true.
            model.showEmptyResult = false;

            var fqs = filterModel.FilterString;
            model.OrderBy = filterModel.OrderBy;
            model.ViewMode = filterModel.ViewMode;
            model.PageSize = filterModel.PageSize;
            model.PageNumber = filterModel.PageNumber;


            // A bound on either side counts as an active filter.
            model.priceRange = GetValuesFromStringBetweenCharacters(fqs, PRICE);
            if (model.priceRange.From != null || model.priceRange.To != null)
                model.showEmptyResult = true;


            model.subCategoriesIds = GetValueFromStringBetweenCharacters(fqs, GlobalConsDefinitions.SubcategoriesPrefix);
            if (model.subCategoriesIds.Count > 0)
                model.showEmptyResult = true;


            model.manufacturerIds = GetValueFromStringBetweenCharacters(fqs, GlobalConsDefinitions.ManufacturersPrefix);
            if (model.manufacturerIds.Count > 0)
                model.showEmptyResult = true;


            model.vendorIds = GetValueFromStringBetweenCharacters(fqs, GlobalConsDefinitions.VendorsPrefix);
            if (model.vendorIds.Count > 0)
                model.showEmptyResult = true;

            model.specFilterIds = await PrepareFiltersIdsAsync(fqs, GlobalConsDefinitions.SpecFilterPrefix);
            if (model.specFilterIds.Count > 0)
                model.showEmptyResult = true;

            model.attrFilterIds = await PrepareFiltersIdsAsync(fqs, GlobalConsDefinitions.AttrFilterPrefix);
            if (model.attrFilterIds.Count > 0)
                model.showEmptyResult = true;

            // The search parameters come from the separate query string, not from the filter
            // string; vendor search is passed in as allowed or not by the vendor settings.
            model.searchModel = SearchModel.FromQueryString(filterModel.QueryString, _vendorSettings.AllowSearchByVendor);

            // Search counts as enabled when a search term is present or advanced search is on,
            // even with an empty term.
            model.searchModel.Enabled = (!string.IsNullOrWhiteSpace(model.searchModel.QueryStringForSearch)) || model.searchModel.AdvancedSearch;

            // Advanced search choices are folded into the same fields the filters use, so the
            // product query needs only one set of ids.
            if (model.searchModel.AdvancedSearch)
            {
                if (model.searchModel.CategoryId > 0)
                {
                    model.categoryId = model.searchModel.CategoryId;
                }
                // Contains keeps the search manufacturer from being added twice when the filter
                // string already selected it; the vendor check below does the same.
                if (model.searchModel.ManufacturerId > 0 && !model.manufacturerIds.Contains(model.searchModel.ManufacturerId))
                {
                    model.manufacturerIds.Add(model.searchModel.ManufacturerId);
                }
                if (model.searchModel.VendorId > 0 && !model.vendorIds.Contains(model.searchModel.VendorId))
                {
                    model.vendorIds.Add(model.searchModel.VendorId);
                }

            }
        }

        #endregion


        #region metody pomocnicze modelu produktów

        /// <summary>
        /// Prepare the product overview picture models
        /// </summary>
        /// <param name="product">Product</param>
        /// <param name="productThumbPictureSize">Specify picture size</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        /// <remarks>Method copied from ProductModelFactory.cs</remarks>
        protected virtual async Task<IList<PictureModel>> PrepareProductOverviewPicturesModelAsync(Product product, int? productThumbPictureSize = null)
        {
            if (product == null)
                throw new ArgumentNullException(nameof(product));

            var productName = await _localizationService.GetLocalizedAsync(product, x => x.Name);
            //If a size has been set in the view, we use it in priority
            var pictureSize = productThumbPictureSize ?? _mediaSettings.ProductThumbPictureSize ;
            //prepare picture model
            var cacheKey = _staticCacheManager.PrepareKeyForDefaultCache(NopModelCacheDefaults.ProductOverviewPicturesModelKey, product, pictureSize, true,
                _catalogSettings.DisplayAllPicturesOnCatalogPages, await _workContext.GetWorkingLanguageAsync(), _webHelper.IsCurrentConnectionSecured(), await _storeContext.GetCurrentStoreAsync());
            // The cache factory runs only on a cache miss. The key holds the product, size, the
            // all-pictures setting, language, whether the connection is secure and the store, so a
            // change in any of these gives a separate entry.
            var cachedPictures = await _staticCacheManager.GetAsync(cacheKey, async () =>
                await (await _pictureService.GetPicturesByProductIdAsync(product.Id, _catalogSettings.DisplayAllPicturesOnCatalogPages ? 0 : 1))
                .DefaultIfEmpty()
                .SelectAwait(async picture =>
                {
                    // Both URLs are requested at once: the first at the thumbnail size, the second
                    // without a size for the full image.
                    var pictureUrls = await Task.WhenAll(
                        _pictureService.GetPictureUrlAsync(picture, pictureSize),
                        _pictureService.GetPictureUrlAsync(picture));

                    //prepare picture model
                    var pictureModel = new PictureModel
                    {
                        ImageUrl = pictureUrls[0].Item1,
                        FullSizeImageUrl = pictureUrls[1].Item1,
                        Title = (picture != null && !string.IsNullOrEmpty(picture.TitleAttribute)) ? picture.TitleAttribute :
                            string.Format(await _localizationService.GetResourceAsync("Media.Product.ImageLinkTitleFormat.Details"), productName),
                        AlternateText = (picture != null && !string.IsNullOrEmpty(picture.AltAttribute)) ? picture.AltAttribute :
                            string.Format(await _localizationService.GetResourceAsync("Media.Product.ImageAlternateTextFormat.Details"), productName),
                    };

                    return pictureModel;
                }).ToListAsync());

            return cachedPictures;
        }

        /// <summary>
        /// Prepare the product review overview model
        /// </summary>
        /// <param name="product">Product</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        /// <remarks>Method copied from ProductModelFactory.cs.
        /// Need to be copied to use with PrepareProductOverviewPriceModel method</remarks>
        protected virtual async Task<ProductReviewOverviewModel> PrepareProductReviewOverviewModelAsync(Product product)
        {
            // The result is filled either from the per-store cache or straight from the product's
            // stored totals, depending on ShowProductReviewsPerStore.
            ProductReviewOverviewModel productReview;

            if (_catalogSettings.ShowProductReviewsPerStore)
            {
                //cacheable copy (per store)
                var cacheKey = _staticCacheManager
                    .PrepareKeyForDefaultCache(NopModelCacheDefaults.ProductReviewsModelKey, product, await _storeContext.GetCurrentStoreAsync());

                // On a cache miss the reviews for this product and store are loaded, and RatingSum
                // and TotalReviews are computed from them. For ratings 5, 4 and 3 this gives
                // RatingSum 12 and TotalReviews 3.
                productReview = await _staticCacheManager.GetAsync(cacheKey, async () =>
                {
                    var productReview = new ProductReviewOverviewModel();

                    var reviews = await _productReviewService.GetAllProductReviewsAsync(0, true,
                        storeId: (await _storeContext.GetCurrentStoreAsync()).Id, productId: product.Id);
                    productReview.RatingSum = reviews.Sum(pr => pr.Rating);
                    productReview.TotalReviews = reviews.Count;

                    return productReview;
                });
            }
            else
            {
                //do not cache
                productReview = new ProductReviewOverviewModel
                {
                    RatingSum = product.ApprovedRatingSum,
                    TotalReviews = product.ApprovedTotalReviews
                };
            }

            // ProductId, AllowCustomerReviews and CanAddNewReview are set outside the cache
            // factory, so CanAddNewReview is worked out again on each call rather than taken from
            // the cache.
            if (productReview != null)
            {
                productReview.ProductId = product.Id;
                productReview.AllowCustomerReviews = product.AllowCustomerReviews;
                productReview.CanAddNewReview = await _productReviewService.CanAddReviewAsync(product.Id, (await _storeContext.GetCurrentStoreAsync()).Id);
            }

            return productReview;
        }

        /// <summary>
        /// Prepare the product overview price model 
        /// </summary>
        /// <param name="product">Product</param>
        /// <param name="subProducts">List of child products</param>
        /// <param name="debug">Debug output</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        /// <remarks>Method copied from ProductModelFactory.cs and changed private class PrepareProductOverviewPriceModelAsync</remarks>
        protected virtual async Task<ProductPriceModel> PrepareProductOverviewPriceModelAsync(Product product, IList<Product> subProducts, StringBuilder debug)
        {

            // The product type picks the path: grouped products take their price from the child
            // products, and every other type is priced as a simple product.
            if (product == null)
                throw new ArgumentNullException(nameof(product));

            var priceModel = new ProductPriceModel();

            // subProducts is passed only on the grouped path, where it is filtered for this
            // product's children.
            switch (product.ProductType)
            {
                case ProductType.GroupedProduct:
                    {
                        await PrepareGroupedProductOverviewPriceModelAsync(product, priceModel, subProducts);
                        break;
                    }
                default:
                    {
                        //simple product

                        await PrepareSimpleProductOverviewPriceModelAsync(product, priceModel);
                    }
                    break;
            }

            return priceModel;
        }

        /// <summary>
        /// Prepare the simple product overview price model
        /// </summary>
        /// <param name="product">Product</param>
        /// <param name="priceModel">ProductPriceModel</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        /// <remarks>Method copied from ProductModelFactory.cs</remarks>
        protected virtual async Task PrepareSimpleProductOverviewPriceModelAsync(Product product, ProductPriceModel priceModel)
        {
            // The buy button is off when the product disables it or the customer lacks either the
            // shopping cart or the display prices permission; the wishlist rule below has the same
            // shape.
            priceModel.DisableBuyButton = product.DisableBuyButton ||
                !await _permissionService.AuthorizeAsync(StandardPermission.PublicStore.ENABLE_SHOPPING_CART) ||
                !await _permissionService.AuthorizeAsync(StandardPermission.PublicStore.DISPLAY_PRICES);

            priceModel.DisableWishlistButton = product.DisableWishlistButton ||
                !await _permissionService.AuthorizeAsync(StandardPermission.PublicStore.ENABLE_WISHLIST) ||
                !await _permissionService.AuthorizeAsync(StandardPermission.PublicStore.DISPLAY_PRICES);

            // Comparison depends only on the catalog setting, not on the product.
            priceModel.DisableAddToCompareListButton = !_catalogSettings.CompareProductsEnabled;

            priceModel.IsRental = product.IsRental;

            if (product.AvailableForPreOrder)
            {
                priceModel.AvailableForPreOrder = !product.PreOrderAvailabilityStartDateTimeUtc.HasValue ||
                    product.PreOrderAvailabilityStartDateTimeUtc.Value >= DateTime.UtcNow;
                priceModel.PreOrderAvailabilityStartDateTimeUtc = product.PreOrderAvailabilityStartDateTimeUtc;
            }

            // Without the display prices permission the else branch clears both price texts, and
            // none of the price work below runs.
            if ((await _permissionService.AuthorizeAsync(StandardPermission.PublicStore.DISPLAY_PRICES)))
            {
                // Returns with Price and OldPrice unset, leaving those fields empty for the view.
                if (product.CustomerEntersPrice)
                    //we do not calculate price of "customer enters price" option is enabled
                    return;

                //call for price
                if (product.CallForPrice &&
                    //also check whether the current user is impersonated
                    (!_orderSettings.AllowAdminsToBuyCallForPriceProducts || _workContext.OriginalCustomerIfImpersonated == null))
                {
                    priceModel.OldPrice = null;
                    priceModel.Price = await _localizationService.GetResourceAsync("Products.CallForPrice");
                    return;
                }

                // The price service is called twice, for quantity 1 and for int.MaxValue, so that
                // tier prices given only for large quantities still reach the lowest price shown.
                var store = await _storeContext.GetCurrentStoreAsync();
                var customer = await _workContext.GetCurrentCustomerAsync();

                //calculate for the maximum quantity (in case if we have tier prices)
                var (minPossiblePriceWithoutDiscount, minPossiblePriceWithDiscount, _, _) = await _priceCalculationService.GetFinalPriceAsync(product,
                    customer, store, decimal.Zero, true, 1);

                var (maxPossiblePriceWithoutDiscount, maxPossiblePriceWithDiscount, _, _) = await _priceCalculationService.GetFinalPriceAsync(product,
                    customer, store, decimal.Zero, true, int.MaxValue);

                // The lower of the two results is kept for both the undiscounted and the
                // discounted price, so a tier price lowers the "from" price.
                minPossiblePriceWithoutDiscount = Math.Min(minPossiblePriceWithoutDiscount, maxPossiblePriceWithoutDiscount);
                minPossiblePriceWithDiscount = Math.Min(minPossiblePriceWithDiscount, maxPossiblePriceWithDiscount);

                // Old price, undiscounted price and discounted price are each adjusted for tax and
                // then converted from the primary store currency to the customer's working
                // currency, in that order.
                var (oldPriceBase, _) = await _taxService.GetProductPriceAsync(product, product.OldPrice);
                var (finalPriceWithoutDiscountBase, _) = await _taxService.GetProductPriceAsync(product, minPossiblePriceWithoutDiscount);
                var (finalPriceWithDiscountBase, _) = await _taxService.GetProductPriceAsync(product, minPossiblePriceWithDiscount);

                var oldPrice = await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(oldPriceBase, await _workContext.GetWorkingCurrencyAsync());
                var finalPriceWithoutDiscount = await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(finalPriceWithoutDiscountBase, await _workContext.GetWorkingCurrencyAsync());
                var finalPriceWithDiscount = await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(finalPriceWithDiscountBase, await _workContext.GetWorkingCurrencyAsync());

                var tierPrices = new List<TierPrice>();

                // Tier prices for this customer and store decide below whether the price is shown
                // as a "from" range.
                tierPrices.AddRange(await _productService.GetTierPricesAsync(product, customer, store));

                //When there is just one tier (with  qty 1), there are no actual savings in the list.
                if (tierPrices.Any() && !(tierPrices.Count == 1 && tierPrices[0].Quantity <= 1))
                {
                    // With real tiers no struck-through price is shown, and the lowest discounted
                    // price is formatted with the "Products.PriceRangeFrom" resource.
                    priceModel.OldPrice = null;
                    priceModel.Price = string.Format(await _localizationService.GetResourceAsync("Products.PriceRangeFrom"), await _priceFormatter.FormatPriceAsync(finalPriceWithDiscount));
                    priceModel.PriceValue = finalPriceWithDiscount;
                }
                else
                {
                    //calculate saved value
                    decimal savingAmount = default;
                    // Picks the struck-through price. With OldPrice 100, price 80 and a discount
                    // to 70, the first check sets it to the converted old price of 100, and the
                    // second, since 80 differs from 70, replaces it with 80, so the view shows 80
                    // struck through and 70 as the price.
                    if (finalPriceWithoutDiscountBase != oldPriceBase && oldPriceBase > decimal.Zero)
                        savingAmount = oldPrice;

                    if (finalPriceWithoutDiscountBase != finalPriceWithDiscountBase)
                        savingAmount = finalPriceWithoutDiscount;

                    // When neither check matched the value stays 0, and OldPrice is left unset.
                    if (savingAmount > decimal.Zero)
                        priceModel.OldPrice = await _priceFormatter.FormatPriceAsync(savingAmount);

                    priceModel.Price = await _priceFormatter.FormatPriceAsync(finalPriceWithDiscount);
                    priceModel.PriceValue = finalPriceWithDiscount;
                }

                // For rental products the rental period text is added to both the old price and
                // the price.
                if (product.IsRental)
                {
                    //rental product
                    priceModel.OldPrice = await _priceFormatter.FormatRentalProductPeriodAsync(product, priceModel.OldPrice);
                    priceModel.Price = await _priceFormatter.FormatRentalProductPeriodAsync(product, priceModel.Price);
                }

                //property for German market
                //we display tax/shipping info only with "shipping enabled" for this product
                //we also ensure this it's not free shipping
                priceModel.DisplayTaxShippingInfo = _catalogSettings.DisplayTaxShippingInfoProductBoxes
                    && product.IsShipEnabled && !product.IsFreeShipping;


                //PAngV baseprice (used in Germany)
                var basePrice = await _productService.GetBaseProductPriceAsync(product, finalPriceWithDiscount);
                // The base price is worked out from the final discounted price in the working
                // currency, so it matches the price shown.
                priceModel.BasePricePAngV = await _priceFormatter.FormatBasePriceAsync(product, basePrice);
            }
            else
            {
                //hide prices
                priceModel.OldPrice = null;
                // Clearing both texts keeps prices hidden from customers who may not see them.
                priceModel.Price = null;
            }
        }

        /// <summary>
        /// Prepare the grouped product overview price model
        /// </summary>
        /// <param name="product">Product</param>
        /// <param name="priceModel">ProductPriceModel</param>
        /// <param name="subProducts">List  of Child Product </param>
        /// <remarks>
        /// Method copied from ProductModelFactory.cs and added subProducts to boyost performace
        /// </remarks>
        protected virtual async Task PrepareGroupedProductOverviewPriceModelAsync(Product product, ProductPriceModel priceModel, IList<Product> subProducts)
        {
            // Children come from the preloaded subProducts list by ParentGroupedProductId, so no
            // query runs per grouped product; subProducts must not be null.
            var associatedProducts = subProducts.Where(p => p.ParentGroupedProductId == product.Id).ToList();


            // Unlike simple products, the product's own DisableBuyButton and DisableWishlistButton
            // flags play no part here; only the permissions count.
            priceModel.DisableBuyButton = !await _permissionService.AuthorizeAsync(StandardPermission.PublicStore.ENABLE_SHOPPING_CART) ||
                                          !await _permissionService.AuthorizeAsync(StandardPermission.PublicStore.DISPLAY_PRICES);

            priceModel.DisableWishlistButton = !await _permissionService.AuthorizeAsync(StandardPermission.PublicStore.ENABLE_WISHLIST) ||
                                               !await _permissionService.AuthorizeAsync(StandardPermission.PublicStore.DISPLAY_PRICES);

            priceModel.DisableAddToCompareListButton = !_catalogSettings.CompareProductsEnabled;

            // With no children the button flags are set but no price text is produced.
            if (!associatedProducts.Any())
                return;

            // Prices are worked out only with the display prices permission; otherwise both texts
            // are cleared.
            if (await _permissionService.AuthorizeAsync(StandardPermission.PublicStore.DISPLAY_PRICES))
            {
                //find a minimum possible price
                decimal? minPossiblePrice = null;
                Product minPriceProduct = null;
                var store = await _storeContext.GetCurrentStoreAsync();
                var customer = await _workContext.GetCurrentCustomerAsync();

                // Each child is priced at quantity 1 and int.MaxValue, and only the discounted
                // price (Item2) is used.
                foreach (var associatedProduct in associatedProducts)
                {
                    //calculate for the maximum quantity (in case if we have tier prices)
                    var minPossiblePriceWithDiscount = (await _priceCalculationService.GetFinalPriceAsync(associatedProduct,
                                                            customer, store, decimal.Zero, true, 1)).Item2;

                    var maxPossiblePriceWithDiscount = (await _priceCalculationService.GetFinalPriceAsync(associatedProduct,
                    customer, store, decimal.Zero, true, int.MaxValue)).Item2;

                    var minPriceUsingAssociatedProduct = Math.Min(minPossiblePriceWithDiscount, maxPossiblePriceWithDiscount);

                    // A child replaces the current lowest only when it is strictly cheaper, so on
                    // a tie the first child in the list wins. With children at 30, 25 and 25, the
                    // second child is chosen with 25.
                    if (minPossiblePrice.HasValue && minPriceUsingAssociatedProduct >= minPossiblePrice.Value)
                        continue;

                    minPriceProduct = associatedProduct;
                    minPossiblePrice = minPriceUsingAssociatedProduct;
                }

                // If the cheapest child lets customers enter their own price, no price text is
                // shown.
                if (minPriceProduct == null || minPriceProduct.CustomerEntersPrice)
                    return;

                decimal finalPriceWithDiscount;

                // Call for price on the cheapest child replaces the whole group price with the
                // localized call for price text.
                if (minPriceProduct.CallForPrice &&
                    //also check whether the current user is impersonated
                    (!_orderSettings.AllowAdminsToBuyCallForPriceProducts || _workContext.OriginalCustomerIfImpersonated == null))
                {
                    priceModel.OldPrice = null;
                    priceModel.Price = await _localizationService.GetResourceAsync("Products.CallForPrice");
                    return;
                }

                // The chosen minimum is adjusted for tax using the cheapest child's own tax
                // settings, then converted to the working currency.
                var finalPriceWithDiscountBase = (await _taxService.GetProductPriceAsync(minPriceProduct, minPossiblePrice.Value)).price;
                finalPriceWithDiscount = await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(finalPriceWithDiscountBase, await _workContext.GetWorkingCurrencyAsync());


                // Grouped products always show a "from" price and never an old price.
                priceModel.OldPrice = null;
                priceModel.Price = string.Format(await _localizationService.GetResourceAsync("Products.PriceRangeFrom"), await _priceFormatter.FormatPriceAsync(finalPriceWithDiscount));
                priceModel.PriceValue = finalPriceWithDiscount;

                //PAngV baseprice (used in Germany)
                var basePrice = await _productService.GetBaseProductPriceAsync(product, finalPriceWithDiscount);
                priceModel.BasePricePAngV = await _priceFormatter.FormatBasePriceAsync(product, basePrice);
            }
            else
            {
                //hide prices
                priceModel.OldPrice = null;
                priceModel.Price = null;
            }
        }

        #endregion

        #region metody pomocnicze modelu produktu Overview

        /// <summary>
        /// Gets the page size: the first configured page size option when customers may select it, otherwise the default value
        /// </summary>
        private int PreparePageSize(int defaultValue, bool allowCustomerSelect, string pageSizeOptions, string fixedPageSizeStr)
        {
            // When customers may not choose a page size, the configured default is used as it is.
            if (!allowCustomerSelect)
                return defaultValue;

            // An empty per-entity option list falls back to the catalog-wide default options.
            if (string.IsNullOrEmpty(pageSizeOptions))
                pageSizeOptions = fixedPageSizeStr;

            if (!string.IsNullOrEmpty(pageSizeOptions))
            {
                var tmp = defaultValue;

                // Only the first option counts. For "6, 3, 9" the split on commas and spaces gives
                // "6", so the page size is 6.
                var fixedPageSize = pageSizeOptions.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();

                // An option that is not a number leaves the default in place.
                if (!string.IsNullOrWhiteSpace(fixedPageSize) && int.TryParse(fixedPageSize, out tmp))
                {
                    return tmp;
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Looks up the product's slug in the preloaded list and returns "" when the id is 0, the
        /// list is null, no entry matches or the match is blank.
        /// </summary>
        private string PrepareProductSEOSlug(int productId, IList<ProductSEOModel> productsSEOSlug)
        {
            if (productId == 0 || productsSEOSlug == null)
                return "";

           // A linear search, so with duplicate entries for one product the first one wins.
           ProductSEOModel productSEOSlug =  productsSEOSlug.FirstOrDefault(l => l.ProductId == productId);

            if (productSEOSlug != null && !string.IsNullOrWhiteSpace(productSEOSlug.SeName))
                return productSEOSlug.SeName;

            return "";
        }

        /// <summary>
        /// Prepare the product overview models added by Speed Filers.
        /// </summary>
        /// <param name="products">Collection of products</param>
        /// <param name="subProducts">Child products of grouped products</param>
        /// <param name="productsSEOSlug">SEO slugs of the products</param>
        /// <param name="debug">Debug output</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        private async Task<IEnumerable<ProductOverviewModel>> PrepareProductOverviewModelWithOwnProductsQuery(IEnumerable<Product> products, IList<Product> subProducts, IList<ProductSEOModel> productsSEOSlug, StringBuilder debug)
        {
            // Builds one overview model per product, in input order, using the preloaded child
            // products and slugs instead of per-product lookups. Price, pictures, optional
            // specifications and reviews are filled one after another, and in debug mode the time
            // taken by each step is appended to the debug text.
            if (products == null)
                throw new ArgumentNullException(nameof(products));

            // Each timing measures only the step before it, because onestep is set again after
            // each logged interval.
            DateTime onestep;

            var models = new List<ProductOverviewModel>();
            foreach (var product in products)
            {
                onestep = DateTime.Now;

                if (debugMode)
                    debug.AppendLine($"\t\t\t{product.Id}\t\t Start Method PrepareProductOverviewModelWithOwnProductsQuery");

                // Name and descriptions are taken from the product fields as they are. MarkAsNew
                // is true only when the flag is set and the current UTC time falls inside the
                // optional start and end dates.
                var model = new ProductOverviewModel
                {
                    Id = product.Id,
                    Sku = product.Sku,
                    Name = product.Name,
                    ShortDescription = product.ShortDescription,
                    FullDescription = product.FullDescription,
                    SeName = PrepareProductSEOSlug(product.Id, productsSEOSlug),
                    ProductType = product.ProductType,

                    MarkAsNew = product.MarkAsNew &&
                        (!product.MarkAsNewStartDateTimeUtc.HasValue || product.MarkAsNewStartDateTimeUtc.Value < DateTime.UtcNow) &&
                        (!product.MarkAsNewEndDateTimeUtc.HasValue || product.MarkAsNewEndDateTimeUtc.Value > DateTime.UtcNow)
                };

                //price
                model.ProductPrice = await PrepareProductOverviewPriceModelAsync(product,subProducts, debug);

                // The timing is reset only in debug mode; outside it onestep is never read, so its
                // value does not matter.
                if (debugMode)
                {
                    var interval = DateTime.Now - onestep;
                    debug.AppendLine($"\t\t\t\t\t PrepareProductOverviewPriceModelAsync execution time: {interval.ToString()}");
                    onestep = DateTime.Now;
                }


                //picture
                model.PictureModels = await PrepareProductOverviewPicturesModelAsync(product);

                if (debugMode)
                {
                    var interval = DateTime.Now - onestep;
                    debug.AppendLine($"\t\t\t\t\t PrepareProductOverviewPicturesModelAsync execution time: {interval.ToString()}");
                    onestep = DateTime.Now;
                }
              

                //specs
                if (_speedFiltersSettings.PrepareSpecificationAttributes)
                {
                    // Specifications are filled only when the plugin setting asks for them.
                    model.ProductSpecificationModel = await _productModelFactory.PrepareProductSpecificationModelAsync(product);

                    if (debugMode)
                    {
                        var interval = DateTime.Now - onestep;
                        debug.AppendLine($"\t\t\t\t\t PrepareProductSpecificationModelAsync execution time: {interval.ToString()}");
                        onestep = DateTime.Now;
                    }
                }
                

                //reviews
                model.ReviewOverviewModel = await PrepareProductReviewOverviewModelAsync(product);

                if (debugMode)
                {
                    var interval = DateTime.Now - onestep;
                    debug.AppendLine($"\t\t\t\t\t PrepareProductReviewOverviewModelAsync execution time: {interval.ToString()}");
                    onestep = DateTime.Now;
                }

                

                // Models are added in the same order as the input, keeping the sort order given by
                // the service.
                models.Add(model);
            }

            return models;
        }

        #endregion

        #region metody

        /// <summary>
        /// Prepares the selected speed filter model
        /// </summary>
        /// <param name="filterModel"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        /// <remarks>This method is based on nopCommerce rewrited to control Speed Filters behavior
        /// </remarks>
        public virtual async Task<SelectedSpeedFilterModel> PrepareSelectedSpeedFilterModelAsync(FilterRequestModel filterModel, StringBuilder sb, Category category = null, Manufacturer manufacturer = null, Vendor vendor = null,  IList<int> specIds = null )
        {
            // Total time is measured from here in UTC, while the step timings use local time; each
            // is compared only with values of its own kind.
            var start = DateTime.UtcNow;

            // Sorting comes from the plugin setting and the view mode from the catalog settings;
            // both stay in force unless the request overrides them.
            var model = new SelectedSpeedFilterModel
            {
                OrderBy = (int)_speedFiltersSettings.DefaultProductSorting,
                ViewMode = _catalogSettings.DefaultViewMode
            };

            // sb must not be null: lines are appended to it below even outside debug mode.
            await PrepareSelectedSpeedFilterModelAsync(model, filterModel);

            if (debugMode)
            {
                sb.AppendLine($"nopCommerce version: {NopVersion.CURRENT_VERSION}, Client Language: {(await _workContext.GetWorkingLanguageAsync()).LanguageCulture}");
                AddConfigurationToSB(model, sb);
            }

            // The route name and id feed the pager. Category wins over manufacturer, which wins
            // over vendor; with none of these the search route is used and the id stays 0.
            var routeActionName = "";
            var id = 0;
            // For a category page its id is set as the category filter, and for manufacturer or
            // vendor pages the id is added to the matching list; the parsed filters are thus
            // narrowed to the current entity.
            if (category != null)
            {
                id = category.Id;
                model.categoryId = category.Id; //for pagger
                routeActionName = "CategorySF";
            }

            else
            {
                if (manufacturer != null)
                {
                    id = manufacturer.Id;
                    model.manufacturerIds.Add(manufacturer.Id); //for pagger
                    routeActionName = "ManufacturerSF";
                }
                else
                {
                    if (vendor != null)
                    {
                        id = vendor.Id;
                        model.vendorIds.Add(vendor.Id); //for pagger
                        routeActionName = "VendorSF";
                    }
                    else
                    {

                        // Specification option ids alone allow a listing without any search term.
                        if (specIds != null && specIds.Any())
                        {
                            routeActionName = "ProductSearchSF";
                        }
                        else
                        {
                            // The minimum term length is checked only when no category,
                            // manufacturer, vendor or spec ids were given, so a pure search with a
                            // short term returns an error model before any query runs.
                            if (model.searchModel.QueryStringForSearch.Length < _catalogSettings.ProductSearchTermMinimumLength)
                            {
                                model.hasError = true;
                                model.ErrorMessage = string.Format(await _localizationService.GetResourceAsync("Search.SearchTermMinimumLengthIsNCharacters"), _catalogSettings.ProductSearchTermMinimumLength);
                                return model;
                            }
                            else
                                routeActionName = "ProductSearchSF";
                        }

                      


                    }
                }
            }



            // The role ids are used both for the authorization check and for the product query.
            var customerRolesIds = await _customerService.GetCustomerRoleIdsAsync(await _workContext.GetCurrentCustomerAsync());

            // Entities that were not given are passed as 0; when the check fails, an error model
            // with the "Speedfilters.NotAuthorized" text is returned and no products are loaded.
            if (!await _speedFiltersService.AuthorizeAsync(category?.Id ?? 0, manufacturer?.Id ?? 0, vendor?.Id ?? 0, customerRolesIds))
            {
                 model.hasError = true;
                 model.ErrorMessage = await _localizationService.GetResourceAsync("Speedfilters.NotAuthorized");

                return model;
            }

            // Page numbers below 1 become 1, so the zero-based pageIndex below is never negative.
            if (model.PageNumber <= 0) model.PageNumber = 1;

            // Page size 0 or below falls back in steps: first the search page setting, then the
            // category's, manufacturer's or vendor's rules through PreparePageSize.
            if (model.PageSize <= 0)
            {
                //page size
                model.PageSize = _catalogSettings.SearchPageProductsPerPage;
                if (category != null)
                    model.PageSize = PreparePageSize(category.PageSize, category.AllowCustomersToSelectPageSize, category.PageSizeOptions, _catalogSettings.DefaultCategoryPageSizeOptions);
                else
                {
                    if (manufacturer != null)
                        model.PageSize = PreparePageSize(manufacturer.PageSize, manufacturer.AllowCustomersToSelectPageSize, manufacturer.PageSizeOptions, _catalogSettings.DefaultManufacturerPageSizeOptions);
                    else
                    {
                        if (vendor != null)
                            model.PageSize = PreparePageSize(vendor.PageSize, vendor.AllowCustomersToSelectPageSize, vendor.PageSizeOptions, _vendorSettings.DefaultVendorPageSizeOptions);
                    }
                }
            }
            


            // Selected price bounds are in the customer's working currency and are converted to
            // the primary store currency, which the product query compares against; a missing
            // bound stays null.
            decimal? minPriceConverted = null;
            decimal? maxPriceConverted = null;

            var selectedPriceRange = model.priceRange;
            if (selectedPriceRange != null)
            {
                if (selectedPriceRange.From.HasValue)
                {
                    minPriceConverted = await _currencyService.ConvertToPrimaryStoreCurrencyAsync(selectedPriceRange.From.Value, await _workContext.GetWorkingCurrencyAsync());
                }
                if (selectedPriceRange.To.HasValue)
                {
                    maxPriceConverted = await _currencyService.ConvertToPrimaryStoreCurrencyAsync(selectedPriceRange.To.Value, await _workContext.GetWorkingCurrencyAsync());
                }
            }


            // PageNumber is 1-based and the query uses 0-based pages, so page 1 becomes index 0.
            var pageIndex = model.PageNumber - 1;
            var pageSize = model.PageSize;

            var onestep = DateTime.Now;

            // Featured products are left out of the normal list (false) only on category or
            // manufacturer pages where the settings neither ignore them nor include them in normal
            // lists; otherwise null puts no restriction on them.
            bool? featuredProducts = null;
            if ((category != null || manufacturer != null) &&
                !_catalogSettings.IgnoreFeaturedProducts && !_catalogSettings.IncludeFeaturedProductsInNormalLists)
            {
                featuredProducts = false;
            }

            // An advanced search with a category uses its own include-subcategories choice;
            // otherwise the catalog setting decides.
            var showProductsFromSubcategories = model.searchModel.Enabled && model.searchModel.CategoryId > 0
                ? model.searchModel.IncludeSubCategories
                : _catalogSettings.ShowProductsFromSubcategories;

            // One service call returns the page of products with the data the overview step needs
            // (child products and slugs) and the option, manufacturer, subcategory and vendor ids
            // still filterable. The error flag comes back inside the nested last item.
            var (products, filterableSubProducts, filterableProductsSEOSlug, filterableSpecificationAttributeOptionIds, filterableProductAttributeOptionIds, filterableManufacturerIds, filterableSubCategoryIds, (filterableVendorIds, hasError))= await _speedFiltersService.GetFilteredProductsAsync(
               model.categoryId, model.manufacturerIds, model.subCategoriesIds, model.vendorIds, specIds, (await _storeContext.GetCurrentStoreAsync()).Id,
               (await _workContext.GetWorkingLanguageAsync()).Id, customerRolesIds, showProductsFromSubcategories,
               pageIndex, pageSize, featuredProducts, model.searchModel.QueryStringForSearch, 
               model.searchModel.SearchInDescriptions, model.searchModel.SearchInProductTags, minPriceConverted, maxPriceConverted,
               model.specFilterIds, model.attrFilterIds, (ProductSortingEnum)model.OrderBy);

            if (debugMode)
            {
                var interval = DateTime.Now - onestep;
                sb.AppendLine($"GetProductsAsync execution time: {interval.ToString()}");
                onestep = DateTime.Now;
            }

            // On a query error the model returns with no products and no pager.
            model.hasError = hasError;
            if (model.hasError)
                return model;


            // The native path leaves all model building to nopCommerce's product model factory;
            // the other path passes the preloaded child products and slugs to the local helpers.
            if (_speedFiltersSettings.UseNativeProductOverviewMethod == true)
            {
                // Written to sb whatever debugMode is, but the text is logged only in debug mode.
                sb.AppendLine($"Prepare Product Overview Models native - slow method");

                model.Products = (
                     await _productModelFactory.PrepareProductOverviewModelsAsync(products)).ToList();
            }
            else
            {
                sb.AppendLine($"Prepare Product Overview Models with own query - faster method");
                model.Products = (
                    await PrepareProductOverviewModelWithOwnProductsQuery(products, filterableSubProducts, filterableProductsSEOSlug, sb)).ToList();
            }

            if (debugMode)
            {
                var interval = DateTime.Now - onestep;
                sb.AppendLine($"PrepareProductOverviewModels execution time: {interval.ToString()}");
                onestep = DateTime.Now;
            }

            // The filterable ids let the view show only the filter options that still give
            // results.
            model.filterableSpecificationAttributeOptionIds = filterableSpecificationAttributeOptionIds;
            model.filterableProductAttributeOptionIds = filterableProductAttributeOptionIds;
            model.filterableManufacturerIds = filterableManufacturerIds;
            model.filterableVendorIds = filterableVendorIds;


            // Pager values come from the paged list the service returned, not from the request, so
            // they reflect the page size and page that were actually used.
            model.PagerModel = new PagerModel(_localizationService)
            {
                PageSize = products.PageSize,
                TotalRecords = products.TotalCount,
                PageIndex = products.PageIndex,
                ShowTotalSummary = false,
                RouteActionName = routeActionName,
                UseRouteLinks = true,
                RouteValues = new ProductsRouteValues { Id = id, PageNumber = products.PageIndex }
            };


            // The whole debug text, including the parse and timing lines, is logged once at the
            // end; early returns above skip this step.
            if (debugMode)
            {
                var interval = DateTime.UtcNow - start;
                sb.AppendLine();
                sb.AppendLine($"PrepareSelectedSpeedFilterModelAsync execution time: {interval.ToString()}");

              await  SaveDebugMessageAsync(sb.ToString());
            }

            return model;
        }

        /// <summary>
        /// Prepare category model
        /// </summary>
        /// <param name="specIds">Comma separated specification attribute option ids</param>
        /// <returns>Category model with query statement applied</returns>
        /// <remarks>This method is based on PrepareCategoryModelAsync rewrited to control Speed Filters behavior
        /// </remarks>
        public virtual async Task<CategoryModel> PrepareCategoryModelAsync(string specIds)
        {

            // Null is treated as "no ids", which leaves an empty name and a search with no option
            // filter.
            if (specIds == null)
                specIds = "";


            var category = new CategoryModel();



            string name;
            // The route URL is built before parsing, because the SEO link below depends on it.
            string categoryRouteUrl = _nopUrlHelper.RouteUrl("CategorySF");

            // The ids are comma separated; pieces that are not numbers, unknown option ids and
            // options whose attribute is missing are skipped.
            var specIdValues = specIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            var filtersList = new List<int>();
            var filter = new Dictionary<string, List<string>>();

            // Options whose localized attribute name or option name is blank are left out of both
            // the query and the title.
            for (int i = 0; i < specIdValues.Length; i++)
            {
                if (int.TryParse(specIdValues[i], out int specificationId))
                {
                    var option = await _specificationAttributeService.GetSpecificationAttributeOptionByIdAsync(specificationId);

                    if (option != null)
                    {
                        var attr = await _specificationAttributeService.GetSpecificationAttributeByIdAsync(option.SpecificationAttributeId);

                        if (attr != null)
                        {
                            //seo
                            string attrKey = await _localizationService.GetLocalizedAsync(attr, x => x.Name);
                            string optionValue = await _localizationService.GetLocalizedAsync(option, x => x.Name);

                            if (!string.IsNullOrWhiteSpace(attrKey) && !string.IsNullOrWhiteSpace(optionValue))
                            {
                                //ids for query
                                filtersList.Add(option.Id);

                                // Option names are grouped under their attribute's localized name,
                                // and a name already in a group is not added twice, though its
                                // option id still goes into the query list.
                                if (!filter.ContainsKey(attrKey))
                                    filter.Add(attrKey, new List<string>());

                                if (!filter[attrKey].Contains(optionValue))
                                    filter[attrKey].Add(optionValue);

                            }
                        }
                    }

                }
            }

            name = "";

            // Groups are sorted by attribute name; names within a group are joined with " & " and
            // groups with ", ". For ids "12,15,30" meaning Color Red, Color Blue and Size XL, the
            // name is "Red & Blue, XL".
            foreach (var element in filter.OrderBy(s => s.Key))
            {
                if (!string.IsNullOrWhiteSpace(name))
                    name += ", ";

                name += string.Join(" & ", element.Value);
            }

            // The same generated name fills the title, description and all meta fields.
            category.Name = name;
            category.Description = name;
            category.MetaKeywords = name;
            category.MetaDescription = name;
            category.MetaTitle = name;


            // The link keeps the raw specIds text as the fcat_id value, so skipped ids stay in it;
            // without a route URL it is a bare query string.
            if (!string.IsNullOrEmpty(categoryRouteUrl))
            {
                category.SeName = categoryRouteUrl + "?" + "fcat_id=" + specIds;
            }
            else
            {
                category.SeName = "?" + "fcat_id=" + specIds;
            }

            // Ajax loading follows the catalog setting.
            var model = new CatalogProductsModel();
            model.UseAjaxLoading = _catalogSettings.UseAjaxCatalogProductsLoading;

            var store = await _storeContext.GetCurrentStoreAsync();

            // A fresh command carries no customer choices, so sorting, view mode and page size
            // take the defaults those three catalog factory calls set on it.
            var command = new CatalogProductsCommand();

            await _catalogModelFactory.PrepareSortingOptionsAsync(model, command);
            await _catalogModelFactory.PrepareViewModesAsync(model, command);
            await _catalogModelFactory.PreparePageSizeOptionsAsync(model, command, _catalogSettings.SearchPageAllowCustomersToSelectPageSize,
                _catalogSettings.SearchPagePageSizeOptions, _catalogSettings.SearchPageProductsPerPage);

            var categoryIds = new List<int>();
            // Only the option ids that passed the checks above are loaded for the filter.
            var specificationAttributeOptions = await _specificationAttributeService.GetSpecificationAttributeOptionsByIdsAsync(filtersList.ToArray());

            // The search covers the current store with an empty category list, fetches the first
            // page at the search page size and uses the command's sort order.
            var products = await _productService.SearchProductsAsync(0, _catalogSettings.SearchPageProductsPerPage, categoryIds, command.Ms, store.Id, 0, 0, null, true, false, filteredSpecOptions: specificationAttributeOptions, orderBy: (ProductSortingEnum)command.OrderBy);
            // The no-result text is shown only when option filters were given and nothing matched;
            // with no valid options and no products the else branch runs with an empty list.
            if (!products.Any() && specificationAttributeOptions.Any())
            {
                model.NoResultMessage = await _localizationService.GetResourceAsync("Catalog.Products.NoResult");
            }
            else
            {
                // Overview models come from nopCommerce's product model factory, and LoadPagedList
                // copies the paging data from the result.
                model.Products = (await _productModelFactory.PrepareProductOverviewModelsAsync(products)).ToList();

                model.LoadPagedList(products);
            }

            category.CatalogProductsModel = model;

            return category;
        }

        #endregion
    }
}
