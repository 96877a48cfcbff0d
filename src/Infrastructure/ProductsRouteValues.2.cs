/*
 * Carries an id and a page number as route values for building paged links.
 */
using Nop.Web.Models.Common;


namespace MelveVo.Plugin.Misc.SpeedFilters.Infrastructure
{
    public record ProductsRouteValues : IRouteValues
    {
        public int Id { get; set; }
        public int PageNumber { get; set; }
    }
}
