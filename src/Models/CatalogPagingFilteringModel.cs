using Nop.Web.Framework.UI.Paging;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.SpeedFilters.Models
{
    /// <summary>
    /// Represents a category paging filtering model
    /// </summary>
    public record CatalogPagingFilteringModel : BasePageableModel
    {
        #region Ctor

        public CatalogPagingFilteringModel()
        {
            AvailableSortOptions = new List<SelectListItem>();
            AvailableViewModes = new List<SelectListItem>();
            PageSizeOptions = new List<SelectListItem>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether customers are allowed to change product sorting
        /// </summary>
        public bool AllowProductSorting { get; set; }

        /// <summary>
        /// Gets or sets product sorting
        /// </summary>
        public IList<SelectListItem> AvailableSortOptions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether customers are allowed to change product view type
        /// </summary>
        public bool AllowProductViewModeChanging { get; set; }

        /// <summary>
        /// Gets or sets product view modes
        /// </summary>
        public IList<SelectListItem> AvailableViewModes { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether customers are allowed to select page size
        /// </summary>
        public bool AllowCustomersToSelectPageSize { get; set; }

        /// <summary>
        /// Gets or sets available page size options
        /// </summary>
        public IList<SelectListItem> PageSizeOptions { get; set; }

        /// <summary>
        /// Gets or sets the product sorting enum value
        /// </summary>
        public int? OrderBy { get; set; }

        public string ViewMode { get; set; }

        #endregion
    }
}
