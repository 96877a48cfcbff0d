/*
 * Loads catalog products and the filter blocks shown beside them from SQL Server stored
 * procedures, and checks whether a category, manufacturer or vendor page may be viewed.
 * GetFilteredProductsAsync flattens the caller's selections into comma-separated strings, runs one
 * multi-result procedure, parses the returned id lists and wraps the page in a paged list; a
 * failure yields empty results with hasError set. GetSpeedFiltersAsync and AuthorizeAsync take
 * roles and store from the current context, build a cache key from them and pass their procedure
 * call to the cache as the value factory. The cached filter model is cloned before per-request
 * defaults are written onto it, and a model carrying an error is evicted after use.
 */
using System.Data;
using System.Data.Common;
using System.Text;
using MelveVo.Plugin.Misc.SpeedFilters.Data;
using MelveVo.Plugin.Misc.SpeedFilters.Domain;
using MelveVo.Plugin.Misc.SpeedFilters.Infrastructure.Cache;
using MelveVo.Plugin.Misc.SpeedFilters.Logger;
using MelveVo.Plugin.Misc.SpeedFilters.Models;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.Mapping;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Data.DataProviders;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Vendors;

namespace MelveVo.Plugin.Misc.SpeedFilters.Services
{
    /// <summary>
    /// Custom website AutoFilters helper implementation.
    /// </summary>
    public class SpeedFiltersService : ISpeedFiltersService
    {
        /// <summary>
        /// Receives the result sets of SpeedFiltersLoadProducts. LinqToDB fills each property from
        /// the result set whose position its ResultSetIndex attribute gives, so these indexes must
        /// follow the order in which the procedure selects its sets.
        /// </summary>
        protected class MultipleResultProduct
        {
            /// <summary>
            /// The requested page of products, in the order the procedure returns them.
            /// </summary>
            [ResultSetIndex(0)]
            public IEnumerable<Product> Products { get; set; } = default!;

            /// <summary>
            /// Returned to callers unchanged as the subcategory product list.
            /// </summary>
            [ResultSetIndex(1)]
            public IEnumerable<Product> SubProducts { get; set; } = default!;

            /// <summary>
            /// Only the first row is read. It supplies the total used by the paged list and the
            /// comma-separated id strings that GetFilteredProductsAsync parses into integer lists.
            /// </summary>
            [ResultSetIndex(2)]
            public IEnumerable<TotalAndFilterableSpec> TotalAndFilterableSpecs { get; set; } = default!;

            [ResultSetIndex(3)]
            public IEnumerable<ProductSEOModel> ProductSEOModels { get; set; } = default!;

            /// <summary>
            /// Read and materialized, but not part of the tuple that GetFilteredProductsAsync
            /// returns.
            /// </summary>
            [ResultSetIndex(4)]
            public IEnumerable<MSSQLProductSpecificationAttribute> ProductSpecificationAttributes { get; set; } = default!;
        }

        /// <summary>
        /// One row of totals and id lists. Each id property is a comma-separated string that may be
        /// null or blank; in that case the matching list stays empty.
        /// </summary>
        protected class TotalAndFilterableSpec
        {
            /// <summary>
            /// Used as the total count of the paged list, so the pager can compute the number of
            /// pages beyond the current one.
            /// </summary>
            public int Total { get; set; }

            public string? FilterableSpecificationAttributeOptionIds { get; set; }

            public string? FilterableProductAttributeOptionIds { get; set; }

            public string? FilterableManufacturerIds { get; set; }

            public string? FilterableSubCategoryIds { get; set; }

            public string? FilterableVendorIds { get; set; }
        }

        /// <summary>
        /// Receives the eight result sets of SpeedFiltersLoadFilters by position.
        /// GetSpeedFiltersAsync copies each set onto the SpeedFilter model only when its filter
        /// block is enabled in the settings.
        /// </summary>
        protected class MultipleResultFilter
        {
            /// <summary>
            /// Only the first row is used, and only while the price range filter is enabled.
            /// </summary>
            [ResultSetIndex(0)]
            public IEnumerable<PriceRangeFilter> PriceRangeFilters { get; set; } = default!;

            [ResultSetIndex(1)]
            public IEnumerable<SpeedFilter.sfSpecificationAttribute> SpecificationAttributes { get; set; } = default!;

            [ResultSetIndex(2)]
            public IEnumerable<SpeedFilter.sfSpecificationAttributeOption> SpecificationAttributeOptions { get; set; } = default!;

            [ResultSetIndex(3)]
            public IEnumerable<SpeedFilter.sfProductAttribute> ProductAttributes { get; set; } = default!;

            [ResultSetIndex(4)]
            public IEnumerable<SpeedFilter.sfProductAttributeOption> ProductAttributeOptions { get; set; } = default!;

            [ResultSetIndex(5)]
            public IEnumerable<SpeedFilter.sfManufacturer> Manufacturers { get; set; } = default!;

            /// <summary>
            /// Flat rows linked by ParentCategoryId. BuildSubCategoryWithOptions turns them into
            /// header blocks and option lists.
            /// </summary>
            [ResultSetIndex(6)]
            public IEnumerable<SpeedFilter.sfSubCategory> SubCategories { get; set; } = default!;

            [ResultSetIndex(7)]
            public IEnumerable<SpeedFilter.sfVendor> Vendors { get; set; } = default!;
        }

        /// <summary>
        /// The lowest and highest price the procedure reports. They become PriceMinBase and
        /// PriceMaxBase on the model.
        /// </summary>
        protected class PriceRangeFilter
        {
            public decimal PriceMin { get; set; }

            public decimal PriceMax { get; set; }
        }

        /// <summary>
        /// Holds the filter models and authorization results, keyed by entity, store, language and
        /// role list.
        /// </summary>
        private readonly IStaticCacheManager staticCacheManager;
        private readonly IWorkContext workContext;
        private readonly IStoreContext storeContext;
        /// <summary>
        /// Runs every stored procedure used here, both the multi-result-set reads and the scalar
        /// call.
        /// </summary>
        private readonly MsSqlAdvancedNopDataProvider msSqlAdvancedDataProvider;
        private readonly CatalogSettings catalogSettings;

        private readonly ICategoryService categoryService;
        private readonly IManufacturerService manufacturerService;
        private readonly IVendorService vendorService;
        private readonly ILocalizationService localizationService;
        private readonly ICustomerService customerService;

        /// <summary>
        /// Read on every call for the filter switches, so a change to these settings reaches the
        /// procedures on the next request.
        /// </summary>
        private readonly SpeedFiltersSettings speedFiltersSettings;
        /// <summary>
        /// Copied once in the constructor. Because a bool is copied by value, a later change to the
        /// setting is not seen by this instance.
        /// </summary>
        private readonly bool showDebugInfo;
        private readonly ZENDATRALogger zendatraLogger;
        /// <summary>
        /// Also copied once. It is ORed with catalogSettings.IgnoreDiscounts to form the ShowHidden
        /// procedure parameter.
        /// </summary>
        private readonly bool ignoreDiscountsForCatalog;

        public SpeedFiltersService(
            ZENDATRALogger zendatraLogger,
            IStaticCacheManager staticCacheManager,
            IWorkContext workContext,
            IStoreContext storeContext,
            MsSqlAdvancedNopDataProvider msSqlAdvancedDataProvider,
            CatalogSettings catalogSettings,
            ICategoryService categoryService,
            IManufacturerService manufacturerService,
            IVendorService vendorService,
            ILocalizationService localizationService,
            ICustomerService customerService,
            SpeedFiltersSettings speedFiltersSettings
            )
        {
            this.staticCacheManager = staticCacheManager;
            this.workContext = workContext;
            this.storeContext = storeContext;
            this.msSqlAdvancedDataProvider = msSqlAdvancedDataProvider;
            this.catalogSettings = catalogSettings;

            this.categoryService = categoryService;
            this.manufacturerService = manufacturerService;
            this.vendorService = vendorService;
            this.localizationService = localizationService;
            this.customerService = customerService;

            this.speedFiltersSettings = speedFiltersSettings;
            this.showDebugInfo = speedFiltersSettings.showDebugInfo;
            this.zendatraLogger = zendatraLogger;
            this.ignoreDiscountsForCatalog = speedFiltersSettings.IgnoreDiscountsForCatalog;
        }

        /// <summary>
        /// Write message to the log file
        /// </summary>
        /// <param name="message">Message to log</param>
        /// <returns>Task</returns>
        private async Task WriteLog(string message)
        {
            // Callers assemble their debug text only after checking the same flag. This check
            // still matters for the catch blocks, which call WriteLog directly.
            if (showDebugInfo)
            {
                await zendatraLogger.LogMessageAsync(message);
            }
        }

        /// <summary>
        /// Set default page size for query
        /// </summary>
        /// <param name="querySpeedFilter">Pointer to current <see cref="SpeedFilters.Domain.SpeedFilter"/></param>
        /// <param name="pagesSizeOptions">Pages size options from category/manufacturer/vendor</param>
        private void SetPageSizeForQuery(SpeedFilter querySpeedFilter, string pagesSizeOptions)
        {
            // A null, empty or whitespace options string leaves DefaultPageSize as it was.
            if (string.IsNullOrWhiteSpace(pagesSizeOptions))
            {
                return;
            }

            // Commas and spaces both count as separators and empty entries are dropped. For
            // example, "6, 3, 9" becomes ["6", "3", "9"], and 6 becomes the default.
            var pageSizes = pagesSizeOptions.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (pageSizes.Any())
            {
                int pageSize = 0;
                // Only the first entry is tried. A non-numeric, zero or negative first entry such
                // as "abc,12" or "0,12" keeps the current DefaultPageSize; the method does not
                // fall through to 12.
                if (int.TryParse(pageSizes.FirstOrDefault(), out pageSize) && pageSize > 0)
                {
                    querySpeedFilter.DefaultPageSize = pageSize;
                }
            }
        }

        /// <summary>
        /// Build subcategories  with options
        /// </summary>
        /// <param name="querySpeedFilter">Pointer to current <see cref="SpeedFilters.Domain.SpeedFilter"/></param>
        /// <param name="subCategories">All subcategories data</param>
        /// <param name="categoryId">Pointer to current Category id</param>
        /// <returns>Task</returns>
        async Task BuildSubCategoryWithOptions(SpeedFilter querySpeedFilter, List<SpeedFilter.sfSubCategory> subCategories, int categoryId)
        {
            // Adds categoryId as a header and its direct children as options, then recurses into
            // each child depth-first. The node's own row may be absent, for example the root
            // category of the page.
            var subCategory = subCategories.FirstOrDefault(c => c.Id == categoryId);

            // Children are sorted by DisplayOrder. The recursion ends only at nodes without
            // children, so the parent links must not form a cycle.
            var sChilds = subCategories.Where(c => c.ParentCategoryId == categoryId);
            var childs = sChilds.Any() ? sChilds.OrderBy(c => c.DisplayOrder).ToList() : null;

            // A node without children adds nothing, not even its own header. This is also where
            // the recursion stops.
            if (childs?.Any() != true)
            {
                return;
            }

            // An absent node gets a header named by the localized resource
            // SpeedFiltersDefaults.ResourceString in the working language, with order 0 and parent
            // 0.
            if (subCategory == null)
            {
                subCategory = new SpeedFilter.sfSubCategory()
                {
                    Id = categoryId,
                    Name = await localizationService.GetResourceAsync(SpeedFiltersDefaults.ResourceString, (await workContext.GetWorkingLanguageAsync()).Id, true),
                    DisplayOrder = 0,
                    ParentCategoryId = 0
                };
                querySpeedFilter.SubCategories.Add(subCategory);
            }
            else
            {
                // A new header object is added rather than the row itself. Later changes to the
                // model therefore do not alias the source rows.
                querySpeedFilter.SubCategories.Add(new SpeedFilter.sfSubCategory()
                {
                    Id = categoryId,
                    Name = subCategory.Name,
                    DisplayOrder = subCategory.DisplayOrder,
                    ParentCategoryId = subCategory.ParentCategoryId
                });
            }

            // Example: the root is absent and the rows are A and B under the root, with A before
            // B, and C under A. The headers become [root, A] and the options [A, C, B], because
            // each option is added just before its own subtree is visited.
            foreach (var child in childs)
            {
                querySpeedFilter.SubCategoryOptions.Add(new SpeedFilter.sfSubCategoryOption()
                {
                    Id = child.Id,
                    Name = child.Name,
                    ParentCategoryId = child.ParentCategoryId
                });
                await BuildSubCategoryWithOptions(querySpeedFilter, subCategories, child.Id);
            }
        }

        /// <summary>
        /// Get raw sql for execute stored procedure
        /// </summary>
        /// <param name="dbCommand"><see cref="DbCommand"/></param>
        /// <returns>raw sql</returns>
        private string GetRawSql(DbCommand dbCommand)
        {
            // Builds readable SQL by substituting each parameter's value into the command text.
            // Values of the string, date, datetime and guid types listed here are wrapped as N'…'.
            var valueTypes = new DbType[] { DbType.AnsiString, DbType.Date, DbType.DateTime, DbType.Guid, DbType.String, DbType.AnsiStringFixedLength, DbType.StringFixedLength };
            var sql = dbCommand.CommandText;
            // The parameters are copied into a typed array so that each one can be read as a
            // DbParameter.
            var parameters = new DbParameter[dbCommand.Parameters.Count];
            dbCommand.Parameters.CopyTo(parameters, 0);
            int i = 0;
            foreach (var parameter in parameters)
            {
                // The value starts as its plain ToString text. This text is used as-is for numbers
                // and for any type not handled below.
                var value = parameter.Value.ToString();

                if (valueTypes.Contains(parameter.DbType))
                {
                    value = "N'" + value + "'";
                }
                else if (parameter.DbType == DbType.Boolean)
                {
                    // Booleans are written as 1 or 0, the SQL Server bit form.
                    if ((bool)parameter.Value)
                    {
                        value = "1";
                    }
                    else
                    {
                        value = "0";
                    }
                }
                // This check comes after the quoting, so a DBNull string parameter ends as NULL
                // rather than N''.
                if (parameter.Value == DBNull.Value)
                {
                    value = "NULL";
                }
                // If the parameter name appears in the text, every textual occurrence is replaced.
                // Otherwise the value is appended after the text.
                if (sql.Contains(parameter.ParameterName))
                {
                    sql = sql.Replace(parameter.ParameterName, value);
                }
                else
                {
                    // The counter i counts every parameter, including those replaced inline. Any
                    // appended value after the first parameter gets a comma prefix; for example
                    // "Proc" with 5 and 'x' both appended gives "Proc 5 , N'x'".
                    if (i != 0)
                    {
                        value = ", " + value;
                    }

                    sql += " " + value;
                }
                i++;
            }
            return sql;
        }

        /// <summary>
        /// Get product collection
        /// </summary>
        /// <param name="categoryId">Category identifier; pass 0 to load all records</param>
        /// <param name="manufacturerIds">Manufacturer identifiers; pass null to load all records</param>
        /// <param name="subCategoriesIds">Other Categories iDs that should be included; pass null to load all records.</param>
        /// <param name="vendorIds">Vendor identifiers; pass null to load all records</param>
        /// <param name="specIds">Specification option identifiers; pass null to load all records</param>
        /// <param name="storeId">Store identifier; pass 0 to load all records</param>
        /// <param name="languageId">Language identifier</param>
        /// <param name="allowedCustomerRolesIds">Allowed customer role identifiers</param>
        /// <param name="showProductsFromSubcategories">A value indicating whether to show products from subcategories</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <param name="featuredProducts">Load featured products. 0 - load featured products only, 1 - load products without featured category only, null - load all products</param>
        /// <param name="keywords">Keywords</param>
        /// <param name="searchDescriptions">A value indicating whether to search by a specified "keyword" in product descriptions</param>
        /// <param name="searchProductTags">A value indicating whether to search in product tags</param>
        /// <param name="priceMin">Minimum price; pass null to load all records</param>
        /// <param name="priceMax">Maximum price; pass null to load all records</param>
        /// <param name="filteredSpecs">Filhered specification atributes</param>
        /// <param name="filteredAtrs">Filhered attributes</param>
        /// <param name="orderBy">Order by</param>
        /// <returns>Products and filters</returns>
        public virtual async Task<(IPagedList<Product> Products,
            IList<Product> subCategoryProduct,
            IList<ProductSEOModel> ProductSEOModels,
            IList<int>? filterableSpecificationAttributeOptionIds,
            IList<int>? filterableProductAttributeOptionIds,
            IList<int>? filterableManufacturerIds,
            IList<int> filterableSubCategoryIds,
            (IList<int> filterableVendorIds, bool hasError))>
            GetFilteredProductsAsync(
            int categoryId = 0,
            IList<int>? manufacturerIds = null,
            IList<int>? subCategoriesIds = null,
            IList<int>? vendorIds = null,
            IList<int>? specIds = null,
            int storeId = 0,
            int languageId = 0,
            IList<int>? allowedCustomerRolesIds = null,
            bool showProductsFromSubcategories = default,
            int pageIndex = 0,
            int pageSize = int.MaxValue,
            bool? featuredProducts = default,
            string? keywords = default,
            bool searchDescriptions = default,
            bool? searchProductTags = default,
            decimal? priceMin = default,
            decimal? priceMax = default,
            IList<SelectedSpeedFilterModel.FilterElement>? filteredSpecs = default,
            IList<SelectedSpeedFilterModel.FilterElement>? filteredAtrs = default,
            ProductSortingEnum orderBy = ProductSortingEnum.Position)
        {
            // Start time for the total duration written to the debug log.
            var startRequest = DateTime.Now;

            //validate context and execute procedure

            int resultProductsTotalCount = 0;

            // The raw id strings are kept separately from the parsed lists so that the debug log
            // shows exactly what the procedure returned.
            string sFilterableSpecificationAttributeOptionIds = "";
            string sFilterableProductAttributeOptionIds = "";
            string sFilterableManufacturerIds = "";
            string sFilterableSubCategoryIds = "";
            string sFilterableVendorIds = "";

            IPagedList<Product> products = new PagedList<Product>(new List<Product>(), pageIndex, pageSize, 0);

            List<Product> subCategoryProducts = new List<Product>();
            List<ProductSEOModel> productSEOModels = new List<ProductSEOModel>();
            List<int> filterableSpecificationAttributeOptionIds = new List<int>();
            List<int> filterableProductAttributeOptionIds = new List<int>();
            List<int> filterableManufacturerIds = new List<int>();
            List<int> filterableSubCategoryIds = new List<int>();
            List<int> filterableVendorIds = new List<int>();
            bool hasError = false;
            // Filled from the first result set and wrapped in the paged list after the try block.
            IList<Product> loadedProducts = new List<Product>();
            List<MSSQLProductSpecificationAttribute> productSpecificationAttributes = new List<MSSQLProductSpecificationAttribute>();

            // A null list becomes an empty string. For example, [3, 7] becomes "3,7".
            var t_manufacturerIds = string.Join(',', manufacturerIds ?? []);
            var t_subCategoriesIds = string.Join(',', subCategoriesIds ?? []);
            var t_vendorIds = string.Join(',', vendorIds ?? []);
            var t_specIds = string.Join(',', specIds ?? []);

            string commaSeparatedAllowedCustomerRoleIds = "";

            // While ACL applies, allowedCustomerRolesIds must be non-null, because this join runs
            // before the try block. While ACL is ignored, the role string stays empty whatever the
            // caller passes.
            if (!catalogSettings.IgnoreAcl)
            {
                commaSeparatedAllowedCustomerRoleIds = string.Join(',', allowedCustomerRolesIds);
            }

            // This overrides the caller's storeId.
            if (catalogSettings.IgnoreStoreLimitations)
            {
                storeId = 0;
            }

            // Each selected element is encoded as "BlockId;Id" and the elements are joined by
            // commas. For example, (2,15), (2,16), (5,40) becomes "2;15,2;16,5;40"; a null or
            // empty list gives "".
            var t_filteredSpecs = "";
            if (filteredSpecs != null)
            {
                for (var i = 0; i < filteredSpecs.Count; i++)
                {
                    t_filteredSpecs += filteredSpecs[i].BlockId.ToString() + ';' + filteredSpecs[i].Id.ToString();
                    if (i != filteredSpecs.Count - 1)
                    {
                        t_filteredSpecs += ',';
                    }
                }
            }
            var t_filteredAtrs = "";
            if (filteredAtrs != null)
            {
                for (var i = 0; i < filteredAtrs.Count; i++)
                {
                    t_filteredAtrs += filteredAtrs[i].BlockId.ToString() + ';' + filteredAtrs[i].Id.ToString();
                    if (i != filteredAtrs.Count - 1)
                    {
                        t_filteredAtrs += ',';
                    }
                }
            }

            // Collects the debug lines for the whole call. They are written once at the end, only
            // when debug info is on.
            StringBuilder sb = new StringBuilder();

            if (showDebugInfo)
            {
                sb.AppendLine($"categoryId = {categoryId} manufacturerIds = {string.Join(',', manufacturerIds ?? [])} subCategoriesIds = {string.Join(',', subCategoriesIds ?? [])} vendorIds = {string.Join(',', vendorIds ?? [])} specIds = {string.Join(',', specIds ?? [])}");
                sb.AppendLine($"pageIndex = {pageIndex} pageSize = {pageSize} orderBy = {orderBy} filteredSpecs = {t_filteredSpecs} filteredAtrs = {t_filteredAtrs} languageId = {languageId} keywords = {keywords}");
            }

            // The reduced value is also what the paged list receives later, so a caller asking for
            // int.MaxValue gets PageSize int.MaxValue - 1 back.
            if (pageSize == int.MaxValue)
            {
                pageSize = int.MaxValue - 1; //MSSQL can't send as parameter int.MaxValue, send int.MaxValue-1 instead
            }

            // Parameter creation, the procedure call and the parsing of ids all run inside this
            // try. A failing procedure or a non-numeric id therefore ends in the catch, which
            // empties every result.
            try
            {

                var CategoryId = SqlParameterHelper.GetInt32Parameter("CategoryId", categoryId);
                var ManufacturerIds = SqlParameterHelper.GetStringParameter("ManufacturerIds", t_manufacturerIds);
                var SubCategoriesIds = SqlParameterHelper.GetStringParameter("SubCategoriesIds", t_subCategoriesIds);
                var VendorIds = SqlParameterHelper.GetStringParameter("VendorIds", t_vendorIds);
                var SpecificationAttributeOptionIds = SqlParameterHelper.GetStringParameter("SpecificationAttributeOptionIds", t_specIds);
                var StoreId = SqlParameterHelper.GetInt32Parameter("StoreId", storeId);
                var LanguageId = SqlParameterHelper.GetInt32Parameter("LanguageId", languageId);
                var AllowedCustomerRoleIds = SqlParameterHelper.GetStringParameter("AllowedCustomerRoleIds", commaSeparatedAllowedCustomerRoleIds);
                var ShowProductsFromSubcategories = SqlParameterHelper.GetBooleanParameter("ShowProductsFromSubcategories", showProductsFromSubcategories);
                // Set when either the plugin setting or the catalog setting ignores discounts.
                var ShowHidden = SqlParameterHelper.GetBooleanParameter("ShowHidden", ignoreDiscountsForCatalog || catalogSettings.IgnoreDiscounts);
                var PrepareSpecificationAttributes = SqlParameterHelper.GetBooleanParameter("PrepareSpecificationAttributes", speedFiltersSettings.PrepareSpecificationAttributes);
                var PageIndex = SqlParameterHelper.GetInt32Parameter("PageIndex", pageIndex);
                var PageSize = SqlParameterHelper.GetInt32Parameter("PageSize", pageSize);
                var FeaturedProducts = SqlParameterHelper.GetBooleanParameter("FeaturedProducts", featuredProducts);
                var Keywords = SqlParameterHelper.GetStringParameter("Keywords", keywords);
                var SearchDescriptions = SqlParameterHelper.GetBooleanParameter("SearchDescriptions", searchDescriptions);
                var UseFullTextSearch = SqlParameterHelper.GetBooleanParameter("UseFullTextSearch", speedFiltersSettings.UseFullTextSearch);
                var FullTextMode = SqlParameterHelper.GetInt32Parameter("FullTextMode", (int)speedFiltersSettings.FullTextMode);
                var PriceMin = SqlParameterHelper.GetDecimalParameter("PriceMin", priceMin);
                var PriceMax = SqlParameterHelper.GetDecimalParameter("PriceMax", priceMax);
                var OrderBy = SqlParameterHelper.GetInt32Parameter("OrderBy", (int)orderBy);
                var HideUnstockProducts = SqlParameterHelper.GetBooleanParameter("HideUnstockProducts", speedFiltersSettings.HideUnStockProducts);
                var FiltersSpecifications = SqlParameterHelper.GetStringParameter("FiltersSpecifications", t_filteredSpecs);
                var FiltersAttributes = SqlParameterHelper.GetStringParameter("FiltersAttributes", t_filteredAtrs);
                var EnablePriceRangeFilter = SqlParameterHelper.GetBooleanParameter("EnablePriceRangeFilter", speedFiltersSettings.EnablePriceRangeFilter);
                var EnableSpecificationsFilter = SqlParameterHelper.GetBooleanParameter("EnableSpecificationsFilter", speedFiltersSettings.EnableSpecificationsFilter);
                var EnableAttributesFilter = SqlParameterHelper.GetBooleanParameter("EnableAttributesFilter", speedFiltersSettings.EnableAttributesFilter);
                var EnableManufacturersFilter = SqlParameterHelper.GetBooleanParameter("EnableManufacturersFilter", speedFiltersSettings.EnableManufacturersFilter);
                var EnableVendorsFilter = SqlParameterHelper.GetBooleanParameter("EnableVendorsFilter", speedFiltersSettings.EnableVendorsFilter);
                var EnableSubCategoriesFilter = SqlParameterHelper.GetBooleanParameter("EnableSubCategoriesFilter", speedFiltersSettings.EnableSubCategoriesFilter);
                var EnableFilterForEachLevelSubCategory = SqlParameterHelper.GetBooleanParameter("EnableFilterForEachLevelSubCategory", speedFiltersSettings.EnableFilterForEachLevelSubCategory);
                // Each condition setting becomes true only when its text equals "and", ignoring
                // case. "AND" gives true; "or" or any other text gives false.
                var FiltersConditionSpecifications = SqlParameterHelper.GetBooleanParameter("FiltersConditionSpecifications", speedFiltersSettings.FiltersConditionSpecifications.Equals("and", StringComparison.CurrentCultureIgnoreCase));
                var FiltersConditionAttributes = SqlParameterHelper.GetBooleanParameter("FiltersConditionAttributes", speedFiltersSettings.FiltersConditionAttributes.Equals("and", StringComparison.CurrentCultureIgnoreCase));
                var FiltersConditionBetweenBlocks = SqlParameterHelper.GetBooleanParameter("FiltersConditionBetweenBlocks", speedFiltersSettings.FiltersConditionBetweenBlocks.Equals("and", StringComparison.CurrentCultureIgnoreCase));
                var SearchProductTags = SqlParameterHelper.GetBooleanParameter("SearchProductTags", searchProductTags);

                // The result sets are mapped into MultipleResultProduct by the indexes declared
                // there.
                var result = await msSqlAdvancedDataProvider.QueryProcMultipleAsync<MultipleResultProduct>("SpeedFiltersLoadProducts",
                    CategoryId,
                    ManufacturerIds,
                    SubCategoriesIds,
                    VendorIds,
                    SpecificationAttributeOptionIds,
                    StoreId,
                    LanguageId,
                    AllowedCustomerRoleIds,
                    ShowProductsFromSubcategories,
                    ShowHidden,
                    PrepareSpecificationAttributes,
                    PageIndex,
                    PageSize,
                    FeaturedProducts,
                    Keywords,
                    SearchDescriptions,
                    UseFullTextSearch,
                    FullTextMode,
                    PriceMin,
                    PriceMax,
                    OrderBy,
                    HideUnstockProducts,
                    FiltersSpecifications,
                    FiltersAttributes,
                    EnablePriceRangeFilter,
                    EnableSpecificationsFilter,
                    EnableAttributesFilter,
                    EnableManufacturersFilter,
                    EnableVendorsFilter,
                    EnableSubCategoriesFilter,
                    EnableFilterForEachLevelSubCategory,
                    FiltersConditionSpecifications,
                    FiltersConditionAttributes,
                    FiltersConditionBetweenBlocks,
                    SearchProductTags
                    );

                // ToList materializes each set, so the results no longer depend on the open query.
                loadedProducts = result.Products.ToList();
                subCategoryProducts = result.SubProducts.ToList();
                // Only the first totals row is read. Its Total becomes the count the paged list
                // reports.
                var totalAndFilterableSpec = result.TotalAndFilterableSpecs.FirstOrDefault();
                resultProductsTotalCount = totalAndFilterableSpec.Total;

                // Example: " 4, 9,,12" splits into " 4", " 9" and "12", because the empty entry is
                // dropped, and trims to [4, 9, 12]. A null or whitespace string leaves the list
                // empty.
                sFilterableSpecificationAttributeOptionIds = totalAndFilterableSpec.FilterableSpecificationAttributeOptionIds;
                if (!string.IsNullOrWhiteSpace(sFilterableSpecificationAttributeOptionIds))
                {
                    var sf = sFilterableSpecificationAttributeOptionIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    filterableSpecificationAttributeOptionIds = sf.Select(x => Convert.ToInt32(x.Trim())).ToList();
                }

                // Same parsing for product attribute option ids.
                sFilterableProductAttributeOptionIds = totalAndFilterableSpec.FilterableProductAttributeOptionIds;
                if (!string.IsNullOrWhiteSpace(sFilterableProductAttributeOptionIds))
                {
                    var sf = sFilterableProductAttributeOptionIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    filterableProductAttributeOptionIds = sf.Select(x => Convert.ToInt32(x.Trim())).ToList();
                }

                // Same parsing for manufacturer ids.
                sFilterableManufacturerIds = totalAndFilterableSpec.FilterableManufacturerIds;
                if (!string.IsNullOrWhiteSpace(sFilterableManufacturerIds))
                {
                    var sf = sFilterableManufacturerIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    filterableManufacturerIds = sf.Select(x => Convert.ToInt32(x.Trim())).ToList();
                }

                // Same parsing for subcategory ids.
                sFilterableSubCategoryIds = totalAndFilterableSpec.FilterableSubCategoryIds;
                if (!string.IsNullOrWhiteSpace(sFilterableSubCategoryIds))
                {
                    var sf = sFilterableSubCategoryIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    filterableSubCategoryIds = sf.Select(x => Convert.ToInt32(x.Trim())).ToList();
                }

                // Same parsing for vendor ids.
                sFilterableVendorIds = totalAndFilterableSpec.FilterableVendorIds;
                if (!string.IsNullOrWhiteSpace(sFilterableVendorIds))
                {
                    var sf = sFilterableVendorIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    filterableVendorIds = sf.Select(x => Convert.ToInt32(x.Trim())).ToList();
                }

                productSEOModels = result.ProductSEOModels.ToList();
                productSpecificationAttributes = result.ProductSpecificationAttributes.ToList();
            }
            catch (Exception e)
            {
                // The exception is not rethrown. Its message reaches the log only when debug info
                // is on, and callers see the failure only through hasError.
                if (showDebugInfo)
                {
                    sb.AppendLine("Error getting product: " + e.Message);
                }

                // Every output is reset, because some lists may already have been filled before
                // the failure. A partial result is therefore never returned together with
                // hasError.
                resultProductsTotalCount = 0;
                productSEOModels = new List<ProductSEOModel>();
                subCategoryProducts = new List<Product>();
                loadedProducts = new List<Product>();
                productSpecificationAttributes = new List<MSSQLProductSpecificationAttribute>();
                filterableSpecificationAttributeOptionIds = new List<int>();
                filterableProductAttributeOptionIds = new List<int>();
                filterableManufacturerIds = new List<int>();
                filterableSubCategoryIds = new List<int>();
                filterableVendorIds = new List<int>();
                hasError = true;
            }

            // Built after the try block, so a failure still returns an empty page with total 0 and
            // the caller's page index and size.
            products = new PagedList<Product>(loadedProducts, pageIndex, pageSize, resultProductsTotalCount);

            if (showDebugInfo)
            {
                sb.AppendLine("Loaded products:");
                foreach(var p in products)
                {
                    sb.AppendLine($"    {p.Id} - {p.Name}");
                }
                sb.AppendLine($"resultProductsTotalCount = {resultProductsTotalCount}");
                sb.AppendLine($"sFilterableSpecificationAttributeOptionIds = {sFilterableSpecificationAttributeOptionIds}");
                sb.AppendLine($"sFilterableProductAttributeOptionIds = {sFilterableProductAttributeOptionIds}");
                sb.AppendLine($"sFilterableManufacturerIds = {sFilterableManufacturerIds}");
                sb.AppendLine($"sFilterableSubCategoryIds = {sFilterableSubCategoryIds}");
                sb.AppendLine($"sFilterableVendorIds = {sFilterableVendorIds}");

                // The duration covers parameter building, the procedure call and the parsing of
                // ids.
                TimeSpan duration = DateTime.Now - startRequest;

                sb.AppendLine();
                sb.AppendLine($"Total request time {duration.ToString()}");
                await WriteLog(sb.ToString());
            }

            // The vendor ids and the error flag are nested in an inner tuple, the eighth element
            // of the returned tuple.
            return (products, subCategoryProducts, productSEOModels, filterableSpecificationAttributeOptionIds, filterableProductAttributeOptionIds, filterableManufacturerIds, filterableSubCategoryIds, (filterableVendorIds, hasError));
        }

        /// <summary>
        /// Gets speed filters fo current catalog (consider filtering)
        /// </summary>
        /// <param name="categoryId">Category identifier (the current category)</param>
        /// <param name="manufacturerId">Manufacturer identifier</param>
        /// <param name="vendorId">Vendor identifier</param>
        /// <param name="searchModel">SearcheModel</param>
        /// <param name="specIds">Specification attribute option identifiers applied to loaded products (all pages)</param>
        /// <returns>DataModel</returns>
        public virtual async Task<SpeedFilter> GetSpeedFiltersAsync(int categoryId, int manufacturerId, int vendorId, SearchModel searchModel, IList<int> specIds)
        {
            // Start time for the request duration in the debug log.
            var startRequest = DateTime.Now;

            /*prepare data*/
            string commaSeparatedAllowedCustomerRoleIds = "";

            //allowed customer role identifiers
            if (!catalogSettings.IgnoreAcl)
            {
                // Roles are read only while ACL applies. Otherwise the role string is empty, so
                // all customers share one cache entry for the same entity, store and language.
                var customerRoleIds = await customerService.GetCustomerRoleIdsAsync(await workContext.GetCurrentCustomerAsync(), false);
                commaSeparatedAllowedCustomerRoleIds = string.Join(',', customerRoleIds);
            }

            //filter by store
            int storeId = 0;
            // With store limitations ignored, the store stays 0 both in the key and in the
            // procedure parameter.
            if (!catalogSettings.IgnoreStoreLimitations)
            {
                storeId = (await storeContext.GetCurrentStoreAsync()).Id;
            }

            //language identifier
            var languageId = (await workContext.GetWorkingLanguageAsync()).Id;

            CacheKey? cacheKey = null;

            // The key uses the first case that applies, in this order: category, manufacturer,
            // vendor, search, then spec ids. Each key also holds store, language and roles, so
            // customers with different role sets get separate entries. For example, category 0 and
            // manufacturer 12 give the manufacturer key even on a search page.
            if (categoryId > 0)
            {
                cacheKey = staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.SpeedFilters_Category_CacheKey, categoryId, storeId, languageId, commaSeparatedAllowedCustomerRoleIds);
            }
            else if (manufacturerId > 0)
            {
                cacheKey = staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.SpeedFilters_Manufacturer_CacheKey, manufacturerId, storeId, languageId, commaSeparatedAllowedCustomerRoleIds);
            }
            else if (vendorId > 0)
            {
                cacheKey = staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.SpeedFilters_Vendor_CacheKey, vendorId, storeId, languageId, commaSeparatedAllowedCustomerRoleIds);
            }
            else if (searchModel.Enabled)
            {
                // The search key folds the query and its options into one string. For example,
                // "shoes", category 5 with subcategories and no other options gives
                // "shoes_5_True_0_0_False_False".
                cacheKey = staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.SpeedFilters_Search_CacheKey,
                    $"{searchModel.QueryStringForSearch}_{searchModel.CategoryId}_{searchModel.IncludeSubCategories}_{searchModel.ManufacturerId}_{searchModel.VendorId}_{searchModel.SearchInDescriptions}_{searchModel.SearchInProductTags}"
                    , storeId
                    , languageId
                    , commaSeparatedAllowedCustomerRoleIds);
            }
            else if (specIds.Any())
            {
                // The spec id list itself is passed as a part of the key.
                cacheKey = staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.SpeedFilters_SpecificationOptions_CacheKey, specIds, storeId, languageId, commaSeparatedAllowedCustomerRoleIds);
            }

            // When no case applies, the key falls back to the category key with the given
            // categoryId, which is then 0 or less.
            cacheKey ??= staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.SpeedFilters_Category_CacheKey, categoryId, storeId, languageId, commaSeparatedAllowedCustomerRoleIds);

            // The factory runs only when the key has no entry. Its result, including a model whose
            // load failed, is stored under the key; a failed model is evicted further down.
            var speedFilter = await staticCacheManager.GetAsync(cacheKey, async () =>
            {
                // Stays empty unless the subcategory block is enabled and the load succeeds.
                var csubCategories = new List<SpeedFilter.sfSubCategory>();

                // On a search page, category, manufacturer and vendor come from searchModel, not
                // from the method arguments. Subcategory inclusion likewise switches from the
                // catalog setting to the search option.
                var CategoryId = SqlParameterHelper.GetInt32Parameter("CategoryId", searchModel.Enabled ? searchModel.CategoryId : categoryId);
                var ManufacturerId = SqlParameterHelper.GetInt32Parameter("ManufacturerId", searchModel.Enabled ? searchModel.ManufacturerId : manufacturerId);
                var VendorId = SqlParameterHelper.GetInt32Parameter("VendorId", searchModel.Enabled ? searchModel.VendorId : vendorId);
                var SpecificationAttributeOptionIds = SqlParameterHelper.GetStringParameter("SpecificationAttributeOptionIds", string.Join(',', specIds ?? Array.Empty<int>()));
                var StoreId = SqlParameterHelper.GetInt32Parameter("StoreId", storeId);
                var LanguageId = SqlParameterHelper.GetInt32Parameter("LanguageId", languageId);
                var ShowProductsFromSubcategories = SqlParameterHelper.GetBooleanParameter("ShowProductsFromSubcategories", searchModel.Enabled ? searchModel.IncludeSubCategories : catalogSettings.ShowProductsFromSubcategories);
                var AllowedCustomerRoleIds = SqlParameterHelper.GetStringParameter("AllowedCustomerRoleIds", commaSeparatedAllowedCustomerRoleIds);
                var EnablePriceRangeFilter = SqlParameterHelper.GetBooleanParameter("EnablePriceRangeFilter", speedFiltersSettings.EnablePriceRangeFilter);
                var EnableSpecificationsFilter = SqlParameterHelper.GetBooleanParameter("EnableSpecificationsFilter", speedFiltersSettings.EnableSpecificationsFilter);
                var EnableAttributesFilter = SqlParameterHelper.GetBooleanParameter("EnableAttributesFilter", speedFiltersSettings.EnableAttributesFilter);
                var EnableManufacturersFilter = SqlParameterHelper.GetBooleanParameter("EnableManufacturersFilter", speedFiltersSettings.EnableManufacturersFilter);
                var EnableSubCategoriesFilter = SqlParameterHelper.GetBooleanParameter("EnableSubCategoriesFilter", speedFiltersSettings.EnableSubCategoriesFilter);
                var EnableFilterForEachLevelSubCategory = SqlParameterHelper.GetBooleanParameter("EnableFilterForEachLevelSubCategory", speedFiltersSettings.EnableFilterForEachLevelSubCategory);
                var EnableVendorsFilter = SqlParameterHelper.GetBooleanParameter("EnableVendorsFilter", speedFiltersSettings.EnableVendorsFilter);
                var Keywords = SqlParameterHelper.GetStringParameter("Keywords", searchModel.QueryStringForSearch);
                var SearchDescriptions = SqlParameterHelper.GetBooleanParameter("SearchDescriptions", searchModel.SearchInDescriptions);
                var SearchProductTags = SqlParameterHelper.GetBooleanParameter("SearchProductTags", searchModel.SearchInProductTags);
                var UseFullTextSearch = SqlParameterHelper.GetBooleanParameter("UseFullTextSearch", speedFiltersSettings.UseFullTextSearch);
                var FullTextMode = SqlParameterHelper.GetInt32Parameter("FullTextMode", (int)speedFiltersSettings.FullTextMode);
                // No price bounds are passed when loading filters. The range shown comes from the
                // first price row returned.
                var PriceMin = SqlParameterHelper.GetDecimalParameter("PriceMin", default(decimal?));
                var PriceMax = SqlParameterHelper.GetDecimalParameter("PriceMax", default(decimal?));

                // The model records the method arguments, not the searchModel values, since these
                // are what identify the page.
                var querySpeedFilter = new SpeedFilter()
                {
                    hasError = false,
                    categoryId = categoryId,
                    manufacturerId = manufacturerId,
                    vendorId = vendorId,
                    specIds = specIds,
                    isSearchPage = searchModel.Enabled,
                    EnablePriceRangeFilter = speedFiltersSettings.EnablePriceRangeFilter,
                    UseLazyLoading = speedFiltersSettings.UseLazyLoading
                };

                // The entity is chosen with the same precedence as the cache key, so EntityName
                // matches the key's case. When no case applies, EntityName and EntityId keep the
                // model's defaults.
                if (querySpeedFilter.categoryId > 0) 
                {
                    querySpeedFilter.EntityName = "category";
                    querySpeedFilter.EntityId = querySpeedFilter.categoryId;
                }
                else if (querySpeedFilter.manufacturerId > 0)
                {
                    querySpeedFilter.EntityName = "manufacturer";
                    querySpeedFilter.EntityId = querySpeedFilter.manufacturerId;
                }
                else if (querySpeedFilter.vendorId > 0)
                {
                    querySpeedFilter.EntityName = "vendor";
                    querySpeedFilter.EntityId = querySpeedFilter.vendorId;
                }
                else if (querySpeedFilter.isSearchPage)
                {
                    querySpeedFilter.EntityName = "search";
                    querySpeedFilter.EntityId = 0;
                }
                else if (querySpeedFilter.specIds.Any())
                {
                    querySpeedFilter.EntityName = "specificationAttribute";
                    querySpeedFilter.EntityId = 0;
                    // For spec-only pages, EntityIds carries the joined ids. For example, [3, 8]
                    // becomes "3,8".
                    querySpeedFilter.EntityIds = string.Join(',', querySpeedFilter.specIds);
                }

                try
                {
                    var result = await msSqlAdvancedDataProvider.QueryProcMultipleAsync<MultipleResultFilter>("SpeedFiltersLoadFilters",
                        CategoryId,
                        ManufacturerId,
                        VendorId,
                        SpecificationAttributeOptionIds,
                        StoreId,
                        LanguageId,
                        ShowProductsFromSubcategories,
                        AllowedCustomerRoleIds,
                        EnablePriceRangeFilter,
                        EnableSpecificationsFilter,
                        EnableAttributesFilter,
                        EnableManufacturersFilter,
                        EnableSubCategoriesFilter,
                        EnableFilterForEachLevelSubCategory,
                        EnableVendorsFilter,
                        Keywords,
                        SearchDescriptions,
                        UseFullTextSearch,
                        FullTextMode,
                        PriceMin,
                        PriceMax,
                        SearchProductTags
                        );

                    // The price range is set only when the filter is enabled and a price row
                    // exists.
                    var priceRangeFilter = result.PriceRangeFilters.FirstOrDefault();
                    if (speedFiltersSettings.EnablePriceRangeFilter && priceRangeFilter != null)
                    {
                        querySpeedFilter.PriceMinBase = priceRangeFilter.PriceMin;
                        querySpeedFilter.PriceMaxBase = priceRangeFilter.PriceMax;
                    }
                    // Each block is copied only while its setting is on. A disabled block keeps
                    // the model's own default value.
                    if (speedFiltersSettings.EnableSpecificationsFilter)
                    {
                        querySpeedFilter.specificationAttributes = result.SpecificationAttributes.ToList();
                        querySpeedFilter.specificationAttributeOptions = result.SpecificationAttributeOptions.ToList();
                    }
                    if (speedFiltersSettings.EnableAttributesFilter)
                    {
                        querySpeedFilter.productAttributes = result.ProductAttributes.ToList();
                        querySpeedFilter.productAttributesOptions = result.ProductAttributeOptions.ToList();
                    }
                    if (speedFiltersSettings.EnableManufacturersFilter)
                    {
                        querySpeedFilter.sfManufacturers = result.Manufacturers.ToList();
                    }
                    if (speedFiltersSettings.EnableSubCategoriesFilter)
                    {
                        csubCategories = result.SubCategories.ToList();
                    }
                    if (speedFiltersSettings.EnableVendorsFilter)
                    {
                        querySpeedFilter.sfVendors = result.Vendors.ToList();
                    }
                }
                catch (Exception e)
                {
                    // The message goes to the log when debug is on and is stored on the model.
                    // hasError makes the caller evict the entry after this request.
                    await WriteLog("Error getting filters products -> " + e.Message);
                    querySpeedFilter.ErrorMessage = e.Message;
                    querySpeedFilter.hasError = true;
                    csubCategories = new List<SpeedFilter.sfSubCategory>();
                }

                // The tree is rooted at the categoryId argument, not at searchModel.CategoryId. On
                // a search page with categoryId 0, the root is absent from the rows, so its header
                // gets the localized resource name.
                if (speedFiltersSettings.EnableSubCategoriesFilter && csubCategories.Any())
                {
                    await BuildSubCategoryWithOptions(querySpeedFilter, csubCategories, categoryId);
                }

                return querySpeedFilter;
            });

            //clone (produce a copy of the object). cache reference will be broken
            speedFilter = speedFilter.Clone();

            //set default view mode
            speedFilter.DefaultViewMode = catalogSettings.DefaultViewMode;

            //set sort options
            speedFilter.DefaultSortOption = (int)ProductSortingEnum.Position;
            // 0 marks the size as unset. The fallback below checks for exactly that value.
            speedFilter.DefaultPageSize = 0;

            // With sorting disabled, the default stays Position.
            if (catalogSettings.AllowProductSorting)
            {
                //convert the elements to the int type and remove elements with default sorting
                List<int> sortingModesAllowed = Enum.GetValues(typeof(ProductSortingEnum)).Cast<int>().Except(catalogSettings.ProductSortingEnumDisabled).ToList();

                if (sortingModesAllowed.Any())
                {
                    // The modes left are ordered by their configured display order, or by their
                    // own value when none is configured. For example, with modes 0 and 5 left and
                    // display orders {5: 0, 0: 1}, mode 5 becomes the default.
                    var sortingOrderForSortingModes = sortingModesAllowed.Select(id => new
                    {
                        Id = id,
                        Order = catalogSettings.ProductSortingEnumDisplayOrder.TryGetValue(id, out int order) ? order : id
                    }).OrderBy(x => x.Order).ToList();

                    if (sortingOrderForSortingModes.Any())
                    {
                        //set default
                        speedFilter.DefaultSortOption = sortingOrderForSortingModes.First().Id;
                    }
                }
            }

            //set default page size for category/anufacturer/vendor. 
            if (categoryId != 0)
            {
                var category = await categoryService.GetCategoryByIdAsync(categoryId);
                if (category != null)
                {
                    // When customers may choose a size and options exist, the first valid option
                    // becomes the default. Otherwise the entity's fixed PageSize is used; a
                    // missing entity leaves 0.
                    if (category.AllowCustomersToSelectPageSize && category.PageSizeOptions != null)
                    {
                        SetPageSizeForQuery(speedFilter, category.PageSizeOptions);
                    }
                    else
                    {
                        speedFilter.DefaultPageSize = category.PageSize;
                    }
                }
            }

            // The manufacturer and vendor checks are separate if blocks, not else-if. When several
            // ids are non-zero, the last entity found sets the page size.
            if (manufacturerId != 0)
            {
                var manufacturer = await manufacturerService.GetManufacturerByIdAsync(manufacturerId);
                if (manufacturer != null)
                {
                    if (manufacturer.AllowCustomersToSelectPageSize && manufacturer.PageSizeOptions != null)
                    {
                        SetPageSizeForQuery(speedFilter, manufacturer.PageSizeOptions);
                    }
                    else
                    {
                        speedFilter.DefaultPageSize = manufacturer.PageSize;
                    }
                }
            }

            if (vendorId != 0)
            {
                var vendor = await vendorService.GetVendorByIdAsync(vendorId);
                if (vendor != null)
                {
                    if (vendor.AllowCustomersToSelectPageSize && vendor.PageSizeOptions != null)
                    {
                        SetPageSizeForQuery(speedFilter, vendor.PageSizeOptions);
                    }
                    else
                    {
                        speedFilter.DefaultPageSize = vendor.PageSize;
                    }
                }
            }

            //apply the search page size options from the catalog settings
            if (speedFilter.DefaultPageSize == 0)
            {
                SetPageSizeForQuery(speedFilter, catalogSettings.SearchPagePageSizeOptions);
            }

            // Eviction happens after the clone, so this request still returns the model with the
            // error. The next request runs the procedure again.
            if (speedFilter.hasError)
            {
                await staticCacheManager.RemoveAsync(cacheKey);
            }

            if (showDebugInfo)
            {
                var requestTime = DateTime.Now - startRequest;
                StringBuilder sb = new();
                sb.AppendLine();
                sb.AppendLine($"Request time {requestTime}");
                // The logged ShowProductsFromSubcategories is the catalog setting. On a search
                // page the procedure received searchModel.IncludeSubCategories instead.
                sb.AppendLine($"------Filters builder inputs categoryId - {categoryId} manufacturerId - {manufacturerId} vendorId - {vendorId} specIds - {string.Join(',', specIds ?? Array.Empty<int>())} storeId - {storeId} languageId - {languageId} ShowProductsFromSubcategories - {catalogSettings.ShowProductsFromSubcategories} AllowedCustomerRoleIds - {commaSeparatedAllowedCustomerRoleIds} EnablePriceRangeFilter - {speedFiltersSettings.EnablePriceRangeFilter} EnableSpecificationsFilter - {speedFiltersSettings.EnableSpecificationsFilter} EnableAttributesFilter - {speedFiltersSettings.EnableAttributesFilter} EnableManufacturersFilter - {speedFiltersSettings.EnableManufacturersFilter} EnableVendorsFilter - {speedFiltersSettings.EnableVendorsFilter} EnableSubCategoriesFilter - {speedFiltersSettings.EnableSubCategoriesFilter} EnableFilterForEachLevelSubCategory - {speedFiltersSettings.EnableFilterForEachLevelSubCategory}");

                if (searchModel.Enabled)
                {
                    sb.AppendLine($"SearchModel:");
                    sb.AppendLine($"    QueryStringForSearch - {searchModel.QueryStringForSearch}");
                    sb.AppendLine($"    AdvancedSearch - {searchModel.AdvancedSearch}");
                    sb.AppendLine($"    CategoryId - {searchModel.CategoryId}");
                    sb.AppendLine($"    IncludeSubCategories - {searchModel.IncludeSubCategories}");
                    sb.AppendLine($"    ManufacturerId - {searchModel.ManufacturerId}");
                    sb.AppendLine($"    VendorId - {searchModel.VendorId}");
                    sb.AppendLine($"    SearchInDescriptions - {searchModel.SearchInDescriptions}");
                    sb.AppendLine($"    SearchInProductTags - {searchModel.SearchInProductTags}");
                    sb.AppendLine($"    RawUrl - {searchModel.RawUrl}");
                }

                if (speedFilter.hasError)
                {
                    sb.AppendLine("hasError = " + speedFilter.ErrorMessage);
                }
                if (speedFiltersSettings.EnablePriceRangeFilter)
                {
                    // These are the model's PriceMin and PriceMax, not the PriceMinBase and
                    // PriceMaxBase set from the procedure.
                    sb.AppendLine($"PriceMin = {speedFilter.PriceMin} PriceMax = {speedFilter.PriceMax}");
                }
                if (speedFiltersSettings.EnableSpecificationsFilter)
                {
                    sb.AppendLine("Specification Attributes");
                    foreach (var specificationAttribute in speedFilter.specificationAttributes)
                    {
                        sb.AppendLine($"    Specification Attribute Id = {specificationAttribute.Id} Name = {specificationAttribute.Name}");
                        // The options are grouped under their attribute id and ordered by
                        // DisplayOrder.
                        foreach (var specificationAttributeOption in speedFilter.specificationAttributeOptions.Where(s => s.SpecificationAttributeId == specificationAttribute.Id).OrderBy(s => s.DisplayOrder))
                        {
                            sb.AppendLine($"        Specification Attribute Option Id = {specificationAttributeOption.Id} Name = {specificationAttributeOption.Name}");
                        }
                    }
                }
                if (speedFiltersSettings.EnableAttributesFilter)
                {
                    sb.AppendLine("Products Attributes");
                    foreach (var productAttribute in speedFilter.productAttributes)
                    {
                        sb.AppendLine($"    Products Attribute Id = {productAttribute.Id} Name = {productAttribute.Name}");
                        // Attribute options are ordered by Name rather than by display order.
                        foreach (var productAttributeOption in speedFilter.productAttributesOptions.Where(s => s.ProductAttributeId == productAttribute.Id).OrderBy(s => s.Name))
                        {
                            sb.AppendLine($"        Products Attribute Option Id = {productAttributeOption.Id} Name = {productAttributeOption.Name}");
                        }
                    }
                }
                if (speedFiltersSettings.EnableManufacturersFilter)
                {
                    sb.AppendLine("Manufacturers");
                    foreach (var zendatraManufacturer in speedFilter.sfManufacturers)
                    {
                        sb.AppendLine($"    Manufacturer Id = {zendatraManufacturer.Id} Name = {zendatraManufacturer.Name}");
                    }
                }
                if (speedFiltersSettings.EnableSubCategoriesFilter)
                {
                    sb.AppendLine("Subcategories");
                    foreach (var subCategory in speedFilter.SubCategories)
                    {
                        sb.AppendLine($"    subCategory Id = {subCategory.Id} Name = {subCategory.Name} Parent Category Id = {subCategory.ParentCategoryId}");
                        // Options are listed under the header whose Id equals their
                        // ParentCategoryId, the same pairing BuildSubCategoryWithOptions produces.
                        foreach (var subCategoryOption in speedFilter.SubCategoryOptions.Where(c => c.ParentCategoryId == subCategory.Id))
                        {
                            sb.AppendLine($"        subCategory Option Id = {subCategoryOption.Id} Name = {subCategoryOption.Name} Parent Category Id = {subCategoryOption.ParentCategoryId}");
                        }
                    }
                }
                if (speedFiltersSettings.EnableVendorsFilter)
                {
                    sb.AppendLine("Vendors");
                    foreach (var sfVendor in speedFilter.sfVendors)
                    {
                        sb.AppendLine($"    {sfVendor.Id} {sfVendor.Name}");
                    }
                }

                await WriteLog(sb.ToString());
            }

            return speedFilter;
        }

        /// <summary>
        /// Authorize category/manufacturer/vendor for customer (ACL / Store list)
        /// </summary>
        /// <param name="categoryId">Category identifier (the current category)</param>
        /// <param name="manufacturerId">Manufacturer identifier</param>
        /// <param name="vendorId">Vendor identifier</param>
        /// <param name="allowedCustomerRolesIds">Customer roles ids</param>
        /// <returns>true - access allowed</returns>
        public virtual async Task<bool> AuthorizeAsync(int categoryId, int manufacturerId, int vendorId, int[] allowedCustomerRolesIds)
        {
            // With no entity there is nothing to check, and no query runs.
            if (categoryId == 0 && manufacturerId == 0 && vendorId == 0)
            {
                return true;
            }

            // Both checks are switched off, so access is granted without a query.
            if (catalogSettings.IgnoreAcl && catalogSettings.IgnoreStoreLimitations)
            {
                return true;
            }

            DateTime startDateTime = DateTime.Now;

            string commaSeparatedAllowedCustomerRoleIds = "";

            if (!catalogSettings.IgnoreAcl)
            {
                // The roles checked are those of the current customer, read here. The
                // allowedCustomerRolesIds parameter does not feed into the check.
                var customerRoleIds = await customerService.GetCustomerRoleIdsAsync(await workContext.GetCurrentCustomerAsync(), false);
                commaSeparatedAllowedCustomerRoleIds = string.Join(',', customerRoleIds);
            }

            //filter by store
            int storeId = 0;
            if (!catalogSettings.IgnoreStoreLimitations)
            {
                storeId = (await storeContext.GetCurrentStoreAsync()).Id;
            }

            CacheKey? cacheKey = null;
            // Only a positive id selects a key, tried as category, then manufacturer, then vendor.
            // Negative ids pass the zero check above but get no key here, and are allowed at the
            // null check.
            if (categoryId > 0)
            {
                cacheKey = staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.SpeedFilters_Authorize_Category_CacheKey, categoryId, storeId, commaSeparatedAllowedCustomerRoleIds);
            }
            else if (manufacturerId > 0)
            {
                cacheKey = staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.SpeedFilters_Authorize_Manufacturer_CacheKey, manufacturerId, storeId, commaSeparatedAllowedCustomerRoleIds);
            }
            else if (vendorId > 0)
            {
                cacheKey = staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.SpeedFilters_Authorize_Vendor_CacheKey, vendorId, storeId, commaSeparatedAllowedCustomerRoleIds);
            }

            if (cacheKey == null)
            {
                return true;
            }

            // The result is cached per entity, store and role list. A false from a failed
            // procedure call is cached like any other result, because this method does not evict.
            var isAuthorized = await staticCacheManager.GetAsync(cacheKey, async () =>
            {
                var CategoryId = SqlParameterHelper.GetInt32Parameter("CategoryId", categoryId);
                var ManufacturerId = SqlParameterHelper.GetInt32Parameter("ManufacturerId", manufacturerId);
                var VendorId = SqlParameterHelper.GetInt32Parameter("VendorId", vendorId);
                var StoreId = SqlParameterHelper.GetInt32Parameter("StoreId", storeId);
                var AllowedCustomerRoleIds = SqlParameterHelper.GetStringParameter("AllowedCustomerRoleIds", commaSeparatedAllowedCustomerRoleIds);

                bool authorized = false;
                try
                {
                    // The procedure's scalar result is read as a bool.
                    authorized = await msSqlAdvancedDataProvider.ExecuteStoredProcedureAsync<bool>("SpeedFiltersAuthorize", CategoryId, ManufacturerId, VendorId, StoreId, AllowedCustomerRoleIds);
                }
                catch (Exception e)
                {
                    // Any exception denies access and is not rethrown.
                    await WriteLog("Error SpeedFiltersAuthorize -> " + e.Message);
                    authorized = false;
                }
                return authorized;
            });

            if (showDebugInfo)
            {
                TimeSpan duration = DateTime.Now - startDateTime;
                var sb = new StringBuilder();
                // Logs the outcome and timing, whether the result came from the cache or from the
                // procedure.
                sb.AppendLine($"SpeedFiltersAuthorize - time: {duration.ToString()} catId={categoryId}, manId={manufacturerId}, vendId={vendorId}, storeId={storeId}, CustRoles={commaSeparatedAllowedCustomerRoleIds}, Authorized={isAuthorized}");

                await WriteLog(sb.ToString());
            }

            return isAuthorized;
        }

        /// <summary>
        /// Get list of missing full-text indexed columns in SQL Server
        /// </summary>
        /// <returns>Returns a list of missing or unindexed full-text columns</returns>
        public virtual async Task<IList<string>> GetMissingFullTextColumnsAsync()
        {
            // Returns the column names the procedure lists. There is no try block, so a database
            // error reaches the caller.
            return await msSqlAdvancedDataProvider.QueryAsync<string>("SpeedFiltersGetMissingFullTextIndexes");
        }
    }
}
