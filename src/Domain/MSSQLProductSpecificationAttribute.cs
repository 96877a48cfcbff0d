/*
 * Holds one product's link to a specification attribute and one of its options, carrying both
 * identifiers and names plus a display order, as plain settable properties.
 */
namespace MelveVo.Plugin.Misc.SpeedFilters.Domain
{
    /// <summary>
    /// Represents a specification attribute of a loaded product
    /// </summary>
    public class MSSQLProductSpecificationAttribute
    {
        public int ProductId { get; set; }
        public int SpecificationAttributeId { get; set; }
        public string SpecificationAttributeName { get; set; }
        public int SpecificationAttributeOptionId { get; set; }
        public string SpecificationAttributeOptionName { get; set; }
        public int DisplayOrder { get; set; }
    }
}
