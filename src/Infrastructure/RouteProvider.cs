/*
 * Registers the plug-in's endpoints with the host's routing: paged routes to the SpeedFilters
 * controller, single-segment {SeName} routes to the host's Catalog controller, a specification
 * route and the admin settings page.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.Routing;

namespace MelveVo.Plugin.Misc.SpeedFilters.Infrastructure
{
    /// <summary>
    /// Registers the plug-in's routes
    /// </summary>
    public class RouteProvider : IRouteProvider
    {
        /// <summary>
        /// The pager routes take the entity id and page number as int-constrained segments. For
        /// example, speedfilters/category/12/3 reaches CategoryPage with id 12 and page 3, while a
        /// non-numeric segment matches none of them.
        /// </summary>
        public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
        {
            //pager links of the filtered products
            endpointRouteBuilder.MapControllerRoute("CategorySF", "speedfilters/category/{id:int}/{page:int}",
                new { controller = "SpeedFilters", action = "CategoryPage" });
            endpointRouteBuilder.MapControllerRoute("ManufacturerSF", "speedfilters/manufacturer/{id:int}/{page:int}",
                new { controller = "SpeedFilters", action = "ManufacturerPage" });
            endpointRouteBuilder.MapControllerRoute("VendorSF", "speedfilters/vendor/{id:int}/{page:int}",
                new { controller = "SpeedFilters", action = "VendorPage" });
            endpointRouteBuilder.MapControllerRoute("ProductSearchSF", "speedfilters/search/{id:int}/{page:int}",
                new { controller = "SpeedFilters", action = "SearchPage" });

            //the entities' search-engine URLs that the pager links redirect to
            endpointRouteBuilder.MapControllerRoute("MelveVo.SpeedFilters.Category.SeoUrl", "{SeName}",
                new { controller = "Catalog", action = "Category" });
            // Manufacturer and Vendor share the category route's {SeName} template and differ only
            // in their action. Which one a URL was made for is therefore known only from the route
            // name used to generate it.
            endpointRouteBuilder.MapControllerRoute("MelveVo.SpeedFilters.Manufacturer.SeoUrl", "{SeName}",
                new { controller = "Catalog", action = "Manufacturer" });
            endpointRouteBuilder.MapControllerRoute("MelveVo.SpeedFilters.Vendor.SeoUrl", "{SeName}",
                new { controller = "Catalog", action = "Vendor" });

            //products by specification
            endpointRouteBuilder.MapControllerRoute("MelveVo.SpeedFilters.CustomSpecFilter", "speedfilters/specification/{specIds}",
                new { controller = "SpeedFilters", action = "CustomSpecFilter" });

            //settings page
            endpointRouteBuilder.MapAreaControllerRoute("MelveVo.SpeedFilters.Configure", AreaNames.ADMIN, "Admin/SpeedFilters/Configure",
                new { controller = "SpeedFiltersSettings", action = "Configure" });
        }

        /// <summary>
        /// The host uses this value to order route providers when it registers them.
        /// </summary>
        public int Priority => 0;
    }
}
