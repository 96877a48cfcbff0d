using Nop.Web.Infrastructure;

namespace MelveVo.Plugin.Misc.SpeedFilters.Infrastructure
{
    /// <summary>
    /// Represents product route values
    /// </summary>
    public record ProductsRouteValues : IRouteValues
    {
        /// <summary>
        /// Gets or sets a category id or vendor id or manufacturer id or... the entity id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the page number
        /// </summary>
        public int PageNumber { get; set; }
    }
}
