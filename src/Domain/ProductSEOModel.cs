/*
 * Holds a product id with its SeName; no mapping attributes are applied.
 */
using LinqToDB.Mapping;
using Nop.Core;

namespace MelveVo.Plugin.Misc.SpeedFilters.Domain
{
    public class ProductSEOModel
    {
        public int ProductId { get; set; }
        public string SeName { get; set; }
    }
}
