using MelveVo.Plugin.Misc.SpeedFilters.Models;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Vendors;
using Nop.Web.Models.Catalog;
using Nop.Web.Models.Common;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.SpeedFilters.Factories
{
	  /// <summary>
	  /// Represents the speed filters model factory
	  /// </summary>
	  public partial interface ISpeedFiltersFactory
	  {
		    /// <summary>
		    /// Prepare the selected speed filter models
		    /// </summary>
		    /// <param name="sb">String builder for logging</param>
		    /// <param name="filterModel">Filter request model</param>
		    Task<SelectedSpeedFilterModel> PrepareSelectedSpeedFilterModelAsync(FilterRequestModel filterModel,
			      StringBuilder sb,

		      // specific to category, manufacturer, vendor
		      Category category = null,
		      Manufacturer manufacturer = null,
		      Vendor vendor = null,
		      IList<int> specIds = null
			      );

		    #region CustomSpecFilter
		    Task<CategoryModel> PrepareCategoryModelAsync(string specIds);

		    #endregion
	  }
}
