/*
 * The values the widget script posts with each filtering request. Fields the script leaves out
 * stay null or 0, and FilterString, QueryString and UrlParam arrive as raw text for the receiver
 * to parse.
 */
namespace MelveVo.Plugin.Misc.SpeedFilters.Models
{
    /// <summary>
    /// Represents the filtering request that the widget script posts
    /// </summary>
    public record FilterRequestModel
    {
        public string EntityName { get; set; }
        public int EntityId { get; set; }
        public string EntityIds { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public int OrderBy { get; set; }
        public string ViewMode { get; set; }
        public bool LazyLoading { get; set; }
        public string FilterString { get; set; }
        public string QueryString { get; set; }
        public string UrlParam { get; set; }
    }
}
