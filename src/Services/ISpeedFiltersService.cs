using MelveVo.Plugin.Misc.SpeedFilters.Domain;
using MelveVo.Plugin.Misc.SpeedFilters.Models;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using System.Collections.Generic;
using System.Threading.Tasks;
using static MelveVo.Plugin.Misc.SpeedFilters.Models.SelectedSpeedFilterModel;

namespace MelveVo.Plugin.Misc.SpeedFilters.Services
{
	public interface ISpeedFiltersService
	{
		/// <summary>
		/// Gets filtered products
		/// </summary>
		/// <param name="storeId">Store identifier; 0 to load all records</param>
		/// <param name="priceMin">Minimum price; null to load all records</param>
		/// <param name="priceMax">Maximum price; null to load all records</param>
		/// <param name="keywords">Keywords</param>
		/// <param name="searchDescriptions">A value indicating whether to search by a specified "keyword" in product descriptions</param>
		/// <param name="languageId">Language identifier (search for text searching)</param>
		/// <param name="orderBy">Order by</param>
		/// <returns>Product collection</returns>
		Task<(
			IPagedList<Product> Products,
			IList<Product> subCategoryProduct,
			IList<ProductSEOModel> ProductSEOModels,
			IList<int> filterableSpecificationAttributeOptionIds,
			IList<int> filterableProductAttributeOptionIds,
			IList<int> filterableManufacturerIds,
			IList<int> filterableSubCategoryIds,
			(IList<int> filterableVendorIds, bool hasError)
			)> GetFilteredProductsAsync(
			int categoryId = 0,
			IList<int> manufacturerIds = null,
			IList<int> subCategoriesIds = null,
			IList<int> vendorIds = null,
			IList<int> specIds = null,
			int storeId = 0,
			int languageId = 0,
			IList<int> allowedCustomerRolesIds = null,
			bool ShowProductsFromSubcategories = false,
			int pageIndex = 0,
			int pageSize = int.MaxValue,
			bool? featuredProducts = null,
			string keywords = null,
			bool searchDescriptions = false,
			bool? searchProductTags = null,
			decimal? priceMin = null,
			decimal? priceMax = null,
			IList<FilterElement> filteredSpecs = null,
			IList<FilterElement> filteredAtrs = null,
			ProductSortingEnum orderBy = ProductSortingEnum.Position
			);

		/// <summary>
		/// Returns speed filter ready for json(id)
		/// </summary>
		Task<SpeedFilter> GetSpeedFiltersAsync(int categoryId, int manufacturerId, int vendorId, SearchModel searchModel, IList<int> specIds);

		Task<bool> AuthorizeAsync(int categoryId, int manufacturerId, int vendorId, int[] allowedCustomerRolesIds);
	}
}
