// Stand-in for the host's store and admin pages that the plug-in appears on.
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Events;
using Nop.Services.Vendors;
using Nop.Web.Factories;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Models.Catalog;

namespace Nop.Web.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// Always redirects to /desktops, unlike the host's home page action, which renders the
        /// store's home page.
        /// </summary>
        public IActionResult Index() => Redirect("/desktops");
    }

    /// <summary>Category, manufacturer, vendor and search pages: the entity's name and its first page of products</summary>
    public class CatalogController(ICategoryService categoryService, IManufacturerService manufacturerService, IVendorService vendorService,
        IProductService productService, IProductModelFactory productModelFactory, ICatalogModelFactory catalogModelFactory,
        IStoreContext storeContext, CatalogSettings catalogSettings) : Controller
    {
        private async Task<IActionResult> PageAsync(string name, CatalogProductsCommand command, IList<int> categoryIds = null,
            IList<int> manufacturerIds = null, int vendorId = 0, string keywords = null)
        {
            var model = new CategoryModel { Name = name };
            var products = model.CatalogProductsModel;
            await catalogModelFactory.PrepareSortingOptionsAsync(products, command);
            await catalogModelFactory.PrepareViewModesAsync(products, command);
            await catalogModelFactory.PreparePageSizeOptionsAsync(products, command, true, catalogSettings.SearchPagePageSizeOptions, catalogSettings.SearchPageProductsPerPage);
            var page = await productService.SearchProductsAsync(command.PageIndex, command.PageSize, categoryIds, manufacturerIds,
                (await storeContext.GetCurrentStoreAsync()).Id, vendorId, visibleIndividuallyOnly: true,
                // featured products stay out of a category's or manufacturer's normal list, as in the plug-in's factory
                excludeFeaturedProducts: (categoryIds != null || manufacturerIds != null) && !catalogSettings.IgnoreFeaturedProducts && !catalogSettings.IncludeFeaturedProductsInNormalLists,
                keywords: keywords, orderBy: (ProductSortingEnum)command.OrderBy);
            products.Products = (await productModelFactory.PrepareProductOverviewModelsAsync(page)).ToList();
            products.LoadPagedList(page);
            return View("Catalog", model);
        }

        public async Task<IActionResult> Category(int categoryId, CatalogProductsCommand command)
        {
            var category = await categoryService.GetCategoryByIdAsync(categoryId);
            // Searches only this category and skips the host's published, access and store checks
            // and its optional subcategory products.
            return category == null ? NotFound() : await PageAsync(category.Name, command, categoryIds: [categoryId]);
        }

        public async Task<IActionResult> Manufacturer(int manufacturerId, CatalogProductsCommand command)
        {
            var manufacturer = await manufacturerService.GetManufacturerByIdAsync(manufacturerId);
            return manufacturer == null ? NotFound() : await PageAsync(manufacturer.Name, command, manufacturerIds: [manufacturerId]);
        }

        public async Task<IActionResult> Vendor(int vendorId, CatalogProductsCommand command)
        {
            var vendor = await vendorService.GetVendorByIdAsync(vendorId);
            return vendor == null ? NotFound() : await PageAsync(vendor.Name, command, vendorId: vendorId);
        }

        public Task<IActionResult> Search(string q, CatalogProductsCommand command) => PageAsync("Search", command, keywords: q ?? "");
    }
}

namespace Nop.Web.Areas.Admin.Controllers
{
    using Nop.Services.Plugins;

    [Area("Admin")]
    public class HomeController : Controller
    {
        public IActionResult Index() => View();
    }

    /// <summary>The plug-ins list with the host's install and uninstall</summary>
    [Area("Admin")]
    public class PluginController(PluginManager plugins) : Controller
    {
        public IActionResult List() => View(plugins);

        [HttpPost]
        public async Task<IActionResult> Install()
        {
            // Takes no plug-in name from the form, unlike the host's Install, which reads the
            // chosen plug-in's system name from the posted form.
            if (!plugins.IsInstalled)
                await plugins.InstallAsync(HttpContext.RequestServices);
            return RedirectToAction(nameof(List));
        }

        [HttpPost]
        public async Task<IActionResult> Uninstall()
        {
            if (plugins.IsInstalled)
                await plugins.UninstallAsync(HttpContext.RequestServices);
            return RedirectToAction(nameof(List));
        }
    }

    /// <summary>The system warnings page: publishes the event and lists what the consumers added</summary>
    [Area("Admin")]
    public class CommonController(IEventPublisher eventPublisher) : Controller
    {
        public async Task<IActionResult> Warnings()
        {
            var warnings = new SystemWarningCreatedEvent();
            await eventPublisher.PublishAsync(warnings);
            // Lists only the warnings that the event's consumers add; the host's warnings page
            // also adds its own checks.
            return View(warnings.SystemWarnings);
        }
    }
}
