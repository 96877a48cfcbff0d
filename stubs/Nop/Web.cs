// Stand-ins for the host's Nop.Web and Nop.Web.Framework types that the plug-in uses.
using FluentValidation;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Services.Localization;
using Nop.Web.Framework.UI.Paging;
using Nop.Web.Infrastructure;
using Nop.Web.Models.Catalog;
using Nop.Web.Models.Media;

namespace Nop.Web.Framework
{
    public static class AreaNames
    {
        public const string ADMIN = "Admin";
    }
}

namespace Nop.Web.Framework.Components
{
    public abstract class NopViewComponent : ViewComponent
    {
        public Task<IViewComponentResult> ViewAsync<TModel>(string viewName, TModel model) =>
            Task.FromResult<IViewComponentResult>(View(viewName, model));
    }
}

namespace Nop.Web.Framework.Controllers
{
    public abstract class BaseController : Controller
    {
        /// <summary>Renders a view (a name, or a .cshtml path from the application root) to a string</summary>
        protected virtual async Task<string> RenderPartialViewToStringAsync(string viewName, object model)
        {
            var viewEngine = HttpContext.RequestServices.GetRequiredService<ICompositeViewEngine>();
            var result = viewName.EndsWith(".cshtml", StringComparison.OrdinalIgnoreCase)
                ? viewEngine.GetView(null, viewName, false)
                : viewEngine.FindView(ControllerContext, viewName, false);
            if (!result.Success)
                throw new InvalidOperationException($"View {viewName} not found: {string.Join(", ", result.SearchedLocations)}");

            ViewData.Model = model;
            await using var writer = new StringWriter();
            var viewContext = new ViewContext(ControllerContext, result.View, ViewData, TempData, writer, new HtmlHelperOptions());
            await result.View.RenderAsync(viewContext);
            return writer.ToString();
        }

        /// <summary>
        /// Answers a bare 403 status in this stub, whereas nopCommerce's BaseController redirects
        /// to the access-denied page instead.
        /// </summary>
        protected virtual IActionResult AccessDeniedView() => StatusCode(StatusCodes.Status403Forbidden);

        protected virtual IActionResult InvokeHttp404() => NotFound();
    }

    public abstract class BasePluginController : BaseController
    {
    }

    /// <summary>Selects the action only when the posted form has one of the named buttons</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class FormValueRequiredAttribute(params string[] submitButtonNames) : ActionMethodSelectorAttribute
    {
        public override bool IsValidForRequest(RouteContext routeContext, ActionDescriptor action)
        {
            var request = routeContext.HttpContext.Request;
            return request.HasFormContentType && submitButtonNames.Any(name => request.Form.ContainsKey(name));
        }
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>Admin area access; there is no sign-in in the stand-in host</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class AuthorizeAdminAttribute : Attribute
    {
    }
}

namespace Nop.Web.Framework.Validators
{
    public abstract class BaseNopValidator<TModel> : AbstractValidator<TModel> where TModel : class
    {
    }

    public static class ValidatorExtensions
    {
        public static IRuleBuilderOptions<T, TProperty> WithMessageAwait<T, TProperty>(this IRuleBuilderOptions<T, TProperty> rule, Task<string> errorMessage) =>
            rule.WithMessage(_ => errorMessage.GetAwaiter().GetResult());
    }
}

namespace Nop.Web.Framework.Menu
{
    public class SiteMapNode
    {
        public string SystemName { get; set; }
        public string Title { get; set; }
        public string ControllerName { get; set; }
        public string ActionName { get; set; }
        public RouteValueDictionary RouteValues { get; set; }
        public string Url { get; set; }
        public IList<SiteMapNode> ChildNodes { get; set; } = new List<SiteMapNode>();
        public string IconClass { get; set; }
        public bool Visible { get; set; }
    }

    public interface IAdminMenuPlugin : Nop.Services.Plugins.IPlugin
    {
        Task ManageSiteMapAsync(SiteMapNode rootNode);
    }
}

namespace Nop.Web.Framework.UI.Paging
{
    public abstract record BasePageableModel
    {
        public int PageIndex { get; set; }
        public int PageNumber { get => PageIndex + 1; set => PageIndex = value - 1; }
        public int PageSize { get; set; }
        public int TotalItems { get; set; }
        public int TotalPages { get; set; }
    }
}

namespace Nop.Web.Framework.Mvc.Routing
{
    public interface IRouteProvider
    {
        void RegisterRoutes(Microsoft.AspNetCore.Routing.IEndpointRouteBuilder endpointRouteBuilder);
        int Priority { get; }
    }

    public interface INopUrlHelper
    {
        string RouteUrl(string routeName, object values = null);
    }

    public class NopUrlHelper(IHttpContextAccessor httpContextAccessor, LinkGenerator linkGenerator) : INopUrlHelper
    {
        public string RouteUrl(string routeName, object values = null) =>
            linkGenerator.GetPathByRouteValues(httpContextAccessor.HttpContext, routeName, values);
    }
}

namespace Nop.Web.Infrastructure
{
    public interface IRouteValues
    {
        int PageNumber { get; set; }
    }
}

namespace Nop.Web.Infrastructure.Cache
{
    public static class NopModelCacheDefaults
    {
        public static CacheKey ProductOverviewPicturesModelKey => new("Nop.pres.product.overviewpictures-{0}-{1}-{2}-{3}-{4}-{5}-{6}");
        public static CacheKey ProductReviewsModelKey => new("Nop.pres.product.reviews-{0}-{1}");
    }
}

namespace Nop.Web.Models.Media
{
    public record PictureModel
    {
        public string ImageUrl { get; set; }
        public string FullSizeImageUrl { get; set; }
        public string Title { get; set; }
        public string AlternateText { get; set; }
    }
}

namespace Nop.Web.Models.Common
{
    public record PagerModel(ILocalizationService LocalizationService)
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public int TotalRecords { get; set; }
        public int TotalPages => PageSize > 0 ? (int)Math.Ceiling(TotalRecords / (double)PageSize) : 0;
        public bool ShowTotalSummary { get; set; }
        public string RouteActionName { get; set; }
        public bool UseRouteLinks { get; set; }
        public IRouteValues RouteValues { get; set; }
    }
}

namespace Nop.Web.Models.Catalog
{
    public record ProductPriceModel
    {
        public string OldPrice { get; set; }
        public string Price { get; set; }
        public decimal PriceValue { get; set; }
        public string BasePricePAngV { get; set; }
        public bool DisableBuyButton { get; set; }
        public bool DisableWishlistButton { get; set; }
        public bool DisableAddToCompareListButton { get; set; }
        public bool AvailableForPreOrder { get; set; }
        public DateTime? PreOrderAvailabilityStartDateTimeUtc { get; set; }
        public bool IsRental { get; set; }
        public bool DisplayTaxShippingInfo { get; set; }
    }

    public record ProductReviewOverviewModel
    {
        public int ProductId { get; set; }
        public int RatingSum { get; set; }
        public int TotalReviews { get; set; }
        public bool AllowCustomerReviews { get; set; }
        public bool CanAddNewReview { get; set; }
    }

    public record ProductSpecificationModel
    {
        public IList<(string Attribute, string Option)> Groups { get; set; } = new List<(string, string)>();
    }

    public record ProductOverviewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ShortDescription { get; set; }
        public string FullDescription { get; set; }
        public string SeName { get; set; }
        public string Sku { get; set; }
        public ProductType ProductType { get; set; }
        public bool MarkAsNew { get; set; }
        public ProductPriceModel ProductPrice { get; set; }
        public IList<PictureModel> PictureModels { get; set; } = new List<PictureModel>();
        public ProductSpecificationModel ProductSpecificationModel { get; set; }
        public ProductReviewOverviewModel ReviewOverviewModel { get; set; }
    }

    public record CatalogProductsCommand : BasePageableModel
    {
        public int? OrderBy { get; set; }
        public string ViewMode { get; set; }
        public List<int> Ms { get; set; } = new();
    }

    public record CatalogProductsModel : BasePageableModel
    {
        public bool UseAjaxLoading { get; set; }
        public string NoResultMessage { get; set; }
        public IList<ProductOverviewModel> Products { get; set; } = new List<ProductOverviewModel>();
        public bool AllowProductSorting { get; set; }
        public IList<SelectListItem> AvailableSortOptions { get; set; } = new List<SelectListItem>();
        public bool AllowProductViewModeChanging { get; set; }
        public IList<SelectListItem> AvailableViewModes { get; set; } = new List<SelectListItem>();
        public bool AllowCustomersToSelectPageSize { get; set; }
        public IList<SelectListItem> PageSizeOptions { get; set; } = new List<SelectListItem>();
    }

    public record CategoryModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string MetaKeywords { get; set; }
        public string MetaDescription { get; set; }
        public string MetaTitle { get; set; }
        public string SeName { get; set; }
        public CatalogProductsModel CatalogProductsModel { get; set; } = new();
    }
}

namespace Nop.Web.Factories
{
    public interface ICatalogModelFactory
    {
        Task PrepareSortingOptionsAsync(CatalogProductsModel pagingFilteringModel, CatalogProductsCommand command);
        Task PrepareViewModesAsync(CatalogProductsModel pagingFilteringModel, CatalogProductsCommand command);
        Task PreparePageSizeOptionsAsync(CatalogProductsModel pagingFilteringModel, CatalogProductsCommand command,
            bool allowCustomersToSelectPageSize, string pageSizeOptions, int fixedPageSize);
    }

    public interface IProductModelFactory
    {
        Task<IEnumerable<ProductOverviewModel>> PrepareProductOverviewModelsAsync(IEnumerable<Product> products);
        Task<ProductSpecificationModel> PrepareProductSpecificationModelAsync(Product product);
    }
}

namespace Nop.Web.Areas.Admin.Models.Common
{
    public enum SystemWarningLevel
    {
        Pass,
        Recommendation,
        CopyrightRemovalKey,
        Warning,
        Fail
    }

    public record SystemWarningModel
    {
        public SystemWarningLevel Level { get; set; }
        public string Text { get; set; }
        public bool DontEncode { get; set; }
    }
}

namespace Nop.Web.Controllers
{
    public abstract class BasePublicController : Nop.Web.Framework.Controllers.BaseController
    {
    }
}

namespace Nop.Web.Framework.Models.Extensions
{
    public static class PagedListExtensions
    {
        public static void LoadPagedList<T>(this BasePageableModel model, IPagedList<T> pagedList)
        {
            model.PageIndex = pagedList.PageIndex;
            model.PageSize = pagedList.PageSize;
            model.TotalItems = pagedList.TotalCount;
            model.TotalPages = pagedList.TotalPages;
        }
    }
}
