/*
 * Turns the search page's query string into a SearchModel. The keyword is always read, while the
 * category, manufacturer, vendor and description options are read only when advs is true. Enabled,
 * SearchInProductTags and RawUrl keep their defaults here.
 */
using Microsoft.AspNetCore.WebUtilities;

namespace MelveVo.Plugin.Misc.SpeedFilters.Domain
{
    /// <summary>
    /// Represents the store search page's query
    /// </summary>
    public class SearchModel
    {
        public bool Enabled { get; set; }
        public string QueryStringForSearch { get; set; } = "";
        public bool AdvancedSearch { get; set; }
        public int CategoryId { get; set; }
        public bool IncludeSubCategories { get; set; }
        public int ManufacturerId { get; set; }
        public int VendorId { get; set; }
        public bool SearchInDescriptions { get; set; }
        public bool SearchInProductTags { get; set; }
        public string RawUrl { get; set; } = "";

        /// <summary>
        /// Reads the search page's query string (q, advs, cid, isc, mid, vid, sid)
        /// </summary>
        public static SearchModel FromQueryString(string queryString, bool allowSearchByVendor)
        {
            var query = QueryHelpers.ParseQuery(queryString ?? "");
            // A missing key gives an empty string and a repeated key gives only its first value,
            // so the helpers below never see null.
            string Value(string key) => query.TryGetValue(key, out var v) ? v.FirstOrDefault() ?? "" : "";
            // Only text that bool.TryParse accepts counts, so advs=on or advs=1 reads as false.
            bool Flag(string key) => bool.TryParse(Value(key), out var b) && b;
            // An id that is missing or is not a number becomes 0.
            int Id(string key) => int.TryParse(Value(key), out var i) ? i : 0;

            var model = new SearchModel
            {
                QueryStringForSearch = Value("q").Trim(),
                AdvancedSearch = Flag("advs")
            };
            if (model.AdvancedSearch)
            {
                model.CategoryId = Id("cid");
                model.IncludeSubCategories = Flag("isc");
                model.ManufacturerId = Id("mid");
                // When vendor search is off, a vid in the URL is ignored.
                model.VendorId = allowSearchByVendor ? Id("vid") : 0;
                model.SearchInDescriptions = Flag("sid");
            }
            return model;
        }
    }
}
