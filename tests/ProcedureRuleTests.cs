/*
 * Integration tests that drive the plug-in's filtering service, wired by the host's dependency
 * injection against the sample database, and check which product ids each mix of filters,
 * settings, store and roles yields. Every call goes through Run. Run resolves the service in a
 * fresh scope, applies in-memory settings changes, and clears the plug-in's cache on both sides so
 * one call's results never reach another. Load and Ids build on Run to assert that no error was
 * reported and to reduce the result to product ids. Most facts define a local helper that varies a
 * single parameter.
 */
using LinqToDB.Data;
using MelveVo.Plugin.Misc.SpeedFilters;
using MelveVo.Plugin.Misc.SpeedFilters.Domain;
using MelveVo.Plugin.Misc.SpeedFilters.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Xunit;
using F = MelveVo.Plugin.Misc.SpeedFilters.Models.SelectedSpeedFilterModel.FilterElement;
using Result = (Nop.Core.IPagedList<Nop.Core.Domain.Catalog.Product> Products,
    System.Collections.Generic.IList<Nop.Core.Domain.Catalog.Product> Associated,
    System.Collections.Generic.IList<MelveVo.Plugin.Misc.SpeedFilters.Domain.ProductSEOModel> Seo,
    System.Collections.Generic.IList<int> Specs, System.Collections.Generic.IList<int> Attributes,
    System.Collections.Generic.IList<int> Manufacturers, System.Collections.Generic.IList<int> SubCategories,
    (System.Collections.Generic.IList<int> Vendors, bool Error) Last);

namespace SpeedFilters.Tests;

/// <summary>The rules that filtering rests on, through the plug-in's service as the host wires it (ids: stubs/sql/sample_data.sql)</summary>
[Collection("host")]
public class ProcedureRuleTests(HostFixture host)
{
    /// <summary>
    /// Default customer roles for most calls; role 3 sees product 14 but not product 15, as
    /// StoreAndRolesLimitTheProducts shows.
    /// </summary>
    private static readonly int[] Role = [3];
    /// <summary>
    /// Key prefix of the plug-in's cached entries, removed around every call so a result cached
    /// under other settings is never reused.
    /// </summary>
    private const string CachePrefix = "MelveVo.plugin.";

    /// <summary>Runs the call in a scope whose settings were changed first (never saved), with the plug-in's cache cleared before and after</summary>
    private Task<T> Run<T>(Func<ISpeedFiltersService, Task<T>> call, Action<SpeedFiltersSettings> set = null, Action<CatalogSettings> catalog = null) =>
        host.InScopeAsync(async sp =>
        {
            // The settings objects are mutated in this scope only, so other tests keep the host's
            // values.
            set?.Invoke(sp.GetRequiredService<SpeedFiltersSettings>());
            catalog?.Invoke(sp.GetRequiredService<CatalogSettings>());
            var cache = sp.GetRequiredService<IStaticCacheManager>();
            // Clearing before the call matters because the settings just changed may not be part
            // of the cache key, so an earlier entry could otherwise answer.
            await cache.RemoveByPrefixAsync(CachePrefix);
            // The finally clears the cache again even when the call throws, so later tests start
            // from a cold cache.
            try { return await call(sp.GetRequiredService<ISpeedFiltersService>()); }
            finally { await cache.RemoveByPrefixAsync(CachePrefix); }
        });

    private async Task<Result> Load(Func<ISpeedFiltersService, Task<Result>> call, Action<SpeedFiltersSettings> set = null)
    {
        var result = await Run(call, set);
        // The last tuple element carries both the vendor ids and the service's error flag, so
        // every filtered load fails fast if the service reported an error.
        Assert.False(result.Last.Error);
        return result;
    }

    /// <summary>
    /// Ids are returned in the service's order; callers wrap them in Sorted only where membership,
    /// not order, is the rule under test.
    /// </summary>
    private async Task<int[]> Ids(Func<ISpeedFiltersService, Task<Result>> call, Action<SpeedFiltersSettings> set = null) =>
        (await Load(call, set)).Products.Select(p => p.Id).ToArray();

    /// <summary>
    /// Ascending sort gives a fixed order for comparing sets of ids.
    /// </summary>
    private static int[] Sorted(IEnumerable<int> ids) => ids.Order().ToArray();

    /// <summary>
    /// Passes specification filter elements and sets how options combine inside one block and
    /// between blocks.
    /// </summary>
    private Task<int[]> BySpecs(string inBlock, string between, params F[] specs) =>
        Ids(s => s.GetFilteredProductsAsync(storeId: 1, allowedCustomerRolesIds: Role, filteredSpecs: specs),
            c => { c.FiltersConditionSpecifications = inBlock; c.FiltersConditionBetweenBlocks = between; });

    [Fact]
    public async Task SpecificationOptionsCombineWithAndOrInsideAndBetweenBlocks()
    {
        // Options 1 and 2 share block 1 and option 4 sits in block 2, so pairs can be tested
        // within one block and across blocks.
        F i5 = new() { BlockId = 1, Id = 1 }, i7 = new() { BlockId = 1, Id = 2 }, small = new() { BlockId = 2, Id = 4 };
        // With OR inside the block, the result is the union of the products having option 1 or
        // option 2.
        Assert.Equal(new[] { 1, 2, 4, 5, 6, 14 }, Sorted(await BySpecs("OR", "OR", i5, i7)));
        // With AND inside the block nothing matches, so no product has both options of block 1.
        Assert.Empty(await BySpecs("AND", "OR", i5, i7));
        Assert.Equal(new[] { 2, 4, 6, 14 }, Sorted(await BySpecs("OR", "OR", i5, small)));
        // AND between blocks keeps only products with option 1 and option 4, narrowing the OR
        // result {2, 4, 6, 14} to {4, 6}.
        Assert.Equal(new[] { 4, 6 }, Sorted(await BySpecs("OR", "AND", i5, small)));
        // product 2 has option 6 without AllowFiltering
        Assert.Equal(new[] { 1 }, await BySpecs("OR", "OR", new F { BlockId = 2, Id = 6 }));
    }

    [Fact]
    public async Task PageSpecOptionsNeedAnyOptionOfEveryAttribute()
    {
        // Page-level specification ids with no block settings; options of one attribute are ORed
        // and different attributes are ANDed.
        Task<int[]> BySpecIds(params int[] specIds) => Ids(s => s.GetFilteredProductsAsync(specIds: specIds, storeId: 1, allowedCustomerRolesIds: Role));
        Assert.Equal(new[] { 1, 2, 4, 5, 6, 14 }, Sorted(await BySpecIds(1, 2)));
        // Options 1 and 4 belong to different attributes, so this matches the AND-between-blocks
        // result {4, 6}.
        Assert.Equal(new[] { 4, 6 }, Sorted(await BySpecIds(1, 4)));
        // Option 6 again yields only product 1, the same as the filter-element case above.
        Assert.Equal(new[] { 1 }, await BySpecIds(6));

        // Filter lists are built from the products left by the final list argument [7]:
        // manufacturers 2 and 3 and a base price range of 699 to 1599.
        var f = await Run(s => s.GetSpeedFiltersAsync(0, 0, 0, new SearchModel(), [7]));
        Assert.Equal(new[] { 2, 3 }, Sorted(f.sfManufacturers.Select(m => m.Id)));
        Assert.Equal((699m, 1599m), (f.PriceMinBase, f.PriceMaxBase));
    }

    [Fact]
    public async Task AttributeBlockMatchesValuesByName()
    {
        Task<int[]> ByAttributes(string inBlock, params F[] atrs) =>
            Ids(s => s.GetFilteredProductsAsync(storeId: 1, allowedCustomerRolesIds: Role, filteredAtrs: atrs), c => c.FiltersConditionAttributes = inBlock);
        // Value ids 7 and 12 must select the same products, since the fact's rule is that
        // attribute values match by name.
        Assert.Equal(new[] { 4, 5, 6 }, Sorted(await ByAttributes("OR", new F { BlockId = 1, Id = 7 })));
        Assert.Equal(new[] { 4, 5, 6 }, Sorted(await ByAttributes("OR", new F { BlockId = 1, Id = 12 })));
        // OR inside the attribute block returns every product that has either value.
        Assert.Equal(new[] { 1, 2, 3, 7 }, Sorted(await ByAttributes("OR", new F { BlockId = 2, Id = 1 }, new F { BlockId = 2, Id = 6 })));
        // AND inside the block keeps only products 1 and 2, which offer both values 1 and 2.
        Assert.Equal(new[] { 1, 2 }, Sorted(await ByAttributes("AND", new F { BlockId = 2, Id = 1 }, new F { BlockId = 2, Id = 2 })));
    }

    [Fact]
    public async Task PriceBoundsAreInclusiveAndEachIsOptional()
    {
        Task<int[]> ByPrice(decimal? min, decimal? max) =>
            Ids(s => s.GetFilteredProductsAsync(storeId: 1, allowedCustomerRolesIds: Role, priceMin: min, priceMax: max));
        // Both bounds are inclusive; a product priced exactly at 999 or 1149 would still be
        // returned.
        Assert.Equal(new[] { 4, 6, 9 }, Sorted(await ByPrice(999, 1149)));
        // A null maximum leaves the range open above 1500.
        Assert.Equal(new[] { 5, 7 }, Sorted(await ByPrice(1500, null)));
        // A null minimum leaves the range open below 699.
        Assert.Equal(new[] { 2, 10, 14 }, Sorted(await ByPrice(null, 699)));
    }

    [Fact]
    public async Task KeywordsSearchNamesAndSkuThenDescriptionsAndTagsOnRequest()
    {
        Task<int[]> Search(string keywords, bool descriptions = false, bool tags = false) =>
            Ids(s => s.GetFilteredProductsAsync(storeId: 1, allowedCustomerRolesIds: Role, keywords: keywords, searchDescriptions: descriptions, searchProductTags: tags));
        // Without the extra flags only names and SKUs are searched.
        Assert.Equal(new[] { 3, 7 }, Sorted(await Search("omen")));
        Assert.Equal(new[] { 4 }, await Search("MBA"));
        // The word occurs only in a description, so it is found only once descriptions are
        // searched on the next line.
        Assert.Empty(await Search("fingerprint"));
        Assert.Equal(new[] { 6 }, await Search("fingerprint", descriptions: true));
        Assert.Equal(new[] { 1 }, await Search("Retina", descriptions: true));
        Assert.Empty(await Search("travel"));
        // "travel" matches only product tags, which are searched only when the tags flag is set.
        Assert.Equal(new[] { 4, 8 }, Sorted(await Search("travel", tags: true)));
    }

    [Fact]
    public async Task SubCategoriesBringTheirDescendants()
    {
        Task<int[]> InCategory(int categoryId, bool fromSubs, params int[] subs) =>
            Ids(s => s.GetFilteredProductsAsync(categoryId: categoryId, subCategoriesIds: subs, storeId: 1, allowedCustomerRolesIds: Role, ShowProductsFromSubcategories: fromSubs));
        // Without subcategories only products placed directly in category 3 are returned;
        // including subcategories adds product 7.
        Assert.Equal(new[] { 4, 5, 6 }, Sorted(await InCategory(3, false)));
        Assert.Equal(new[] { 4, 5, 6, 7 }, Sorted(await InCategory(3, true)));
        // Category 1 holds no products itself, so it is empty until its descendants are included.
        Assert.Empty(await InCategory(1, false));
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 14 }, Sorted(await InCategory(1, true)));
        // Passing subcategory 3 narrows category 1 to that branch and its descendants.
        Assert.Equal(new[] { 4, 5, 6, 7 }, Sorted(await InCategory(1, true, 3)));
        // The same branch is returned with no category and subcategories off, so the subcategory
        // list alone brings descendants.
        Assert.Equal(new[] { 4, 5, 6, 7 }, Sorted(await InCategory(0, false, 3)));
    }

    [Fact]
    public async Task FeaturedProductsAreLeftOutOnRequest()
    {
        Task<int[]> Notebooks(bool? featured) =>
            Ids(s => s.GetFilteredProductsAsync(categoryId: 3, storeId: 1, allowedCustomerRolesIds: Role, featuredProducts: featured));
        // false drops product 5 from the notebooks, while null applies no featured rule.
        Assert.Equal(new[] { 4, 6 }, Sorted(await Notebooks(false)));
        Assert.Equal(new[] { 4, 5, 6 }, Sorted(await Notebooks(null)));
    }

    [Fact]
    public async Task OutOfStockTrackedProductsAreHiddenOnRequest()
    {
        Task<int[]> Cameras(bool hide) =>
            Ids(s => s.GetFilteredProductsAsync(categoryId: 5, storeId: 1, allowedCustomerRolesIds: Role), c => c.HideUnStockProducts = hide);
        Assert.Equal(new[] { 8, 9, 10 }, Sorted(await Cameras(false)));
        // Hiding out-of-stock tracked products removes product 9 from the cameras.
        Assert.Equal(new[] { 8, 10 }, Sorted(await Cameras(true)));
    }

    [Fact]
    public async Task StoreAndRolesLimitTheProducts()
    {
        Task<int[]> Page(int categoryId, int storeId, params int[] roles) =>
            Ids(s => s.GetFilteredProductsAsync(categoryId: categoryId, storeId: storeId, allowedCustomerRolesIds: roles));
        // Role 3 adds product 14 and role 99 adds product 15; several roles give the union of what
        // each role sees.
        Assert.Equal(new[] { 1, 2, 3, 14 }, Sorted(await Page(2, 1, 3)));
        Assert.Equal(new[] { 1, 2, 3, 15 }, Sorted(await Page(2, 1, 99)));
        Assert.Equal(new[] { 1, 2, 3, 14, 15 }, Sorted(await Page(2, 1, 3, 99)));
        // Role 1 sees only the products with no role limit.
        Assert.Equal(new[] { 1, 2, 3 }, Sorted(await Page(2, 1, 1)));
        Assert.Equal(new[] { 8, 9, 10 }, Sorted(await Page(5, 1, 3)));
        // Store 2 adds product 16. Store 0 gives the same list, so product 16 is not excluded when
        // no store is given.
        Assert.Equal(new[] { 8, 9, 10, 16 }, Sorted(await Page(5, 2, 3)));
        Assert.Equal(new[] { 8, 9, 10, 16 }, Sorted(await Page(5, 0, 3)));
    }

    [Fact]
    public async Task ManufacturerAndVendorListsNarrowTheProducts()
    {
        Task<int[]> Page(int[] manufacturers, int[] vendors) =>
            Ids(s => s.GetFilteredProductsAsync(manufacturerIds: manufacturers, vendorIds: vendors, storeId: 1, allowedCustomerRolesIds: Role));
        // Ids are compared unsorted because one manufacturer alone must keep its display order: 3,
        // 2, 6, 7.
        Assert.Equal(new[] { 3, 2, 6, 7 }, await Page([2], null)); // one manufacturer alone: its display order
        // Several manufacturers give the union of their products.
        Assert.Equal(new[] { 1, 4, 5, 8, 9, 10, 14 }, Sorted(await Page([1, 3], null)));
        Assert.Equal(new[] { 7, 8, 9 }, Sorted(await Page(null, [2])));
        // Manufacturer and vendor lists are ANDed: manufacturer 2's {2, 3, 6, 7} and vendor 2's
        // {7, 8, 9} share only product 7.
        Assert.Equal(new[] { 7 }, await Page([2], [2]));
    }

    [Fact]
    public async Task PagesCountAllMatchesAndFollowEachSortOrder()
    {
        // The default page size of int.MaxValue puts every match on one page, so the full order
        // can be checked.
        Task<Result> Desktops(ProductSortingEnum orderBy, int pageIndex = 0, int pageSize = int.MaxValue) =>
            Load(s => s.GetFilteredProductsAsync(categoryId: 2, storeId: 1, allowedCustomerRolesIds: Role, pageIndex: pageIndex, pageSize: pageSize, orderBy: orderBy));
        async Task<int[]> Order(ProductSortingEnum orderBy) => (await Desktops(orderBy)).Products.Select(p => p.Id).ToArray();
        // Each sort order is checked against the exact id sequence of the four desktops.
        Assert.Equal(new[] { 2, 3, 1, 14 }, await Order(ProductSortingEnum.Position));
        Assert.Equal(new[] { 1, 14, 3, 2 }, await Order(ProductSortingEnum.NameAsc));
        Assert.Equal(new[] { 2, 3, 14, 1 }, await Order(ProductSortingEnum.NameDesc));
        Assert.Equal(new[] { 14, 2, 3, 1 }, await Order(ProductSortingEnum.PriceAsc));
        Assert.Equal(new[] { 1, 3, 2, 14 }, await Order(ProductSortingEnum.PriceDesc));
        Assert.Equal(new[] { 14, 3, 2, 1 }, await Order(ProductSortingEnum.CreatedOn));

        // With page size 3, four matches fill page 0 with three products and leave one for page 1.
        var first = (await Desktops(ProductSortingEnum.Position, 0, 3)).Products;
        var second = (await Desktops(ProductSortingEnum.Position, 1, 3)).Products;
        Assert.Equal(new[] { 2, 3, 1 }, first.Select(p => p.Id));
        Assert.Equal(new[] { 14 }, second.Select(p => p.Id));
        // Both pages report the full count of 4, and TotalPages is 4 divided by 3 rounded up,
        // which is 2.
        Assert.Equal((4, 2, 4, 2), (first.TotalCount, first.TotalPages, second.TotalCount, second.TotalPages));
    }

    [Fact]
    public async Task FilterableIdsCoverAllPages()
    {
        // Page size 1 returns one product, while the filterable id lists must still cover all four
        // matches.
        var r = await Load(s => s.GetFilteredProductsAsync(categoryId: 3, storeId: 1, allowedCustomerRolesIds: Role, ShowProductsFromSubcategories: true, pageSize: 1),
            c => c.EnableSubCategoriesFilter = true);
        Assert.Single(r.Products);
        Assert.Equal(4, r.Products.TotalCount);
        // Specification, attribute, manufacturer, subcategory and vendor ids are gathered from
        // every match, not only the product on the page.
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 7, 8 }, Sorted(r.Specs));
        Assert.Equal(new[] { 2, 6, 7, 8, 10, 11 }, Sorted(r.Attributes));
        Assert.Equal(new[] { 1, 2 }, Sorted(r.Manufacturers));
        Assert.Equal(new[] { 6 }, r.SubCategories);
        Assert.Equal(new[] { 1, 2 }, Sorted(r.Last.Vendors));

        // Turning off the manufacturer and vendor filters leaves their id lists empty.
        var off = await Load(s => s.GetFilteredProductsAsync(categoryId: 3, storeId: 1, allowedCustomerRolesIds: Role, pageSize: 1),
            c => c.EnableManufacturersFilter = c.EnableVendorsFilter = false);
        Assert.Equal((0, 0), (off.Manufacturers.Count, off.Last.Vendors.Count));
    }

    [Fact]
    public async Task GroupedProductBringsItsAssociatedProducts()
    {
        var r = await Load(s => s.GetFilteredProductsAsync(categoryId: 5, storeId: 1, allowedCustomerRolesIds: Role));
        // Category 5 lists the grouped product 10 before 8 and 9.
        Assert.Equal(new[] { 10, 8, 9 }, r.Products.Select(p => p.Id));
        // Products 11 and 12 come back only as associated products of the group, not in the
        // product page.
        Assert.Equal(new[] { 11, 12 }, r.Associated.Select(p => p.Id));
    }

    [Fact]
    public async Task SeoNamesFollowThePage()
    {
        // With page size 2, SEO names are returned only for the products on the page.
        var r = await Load(s => s.GetFilteredProductsAsync(categoryId: 5, storeId: 1, languageId: 1, allowedCustomerRolesIds: Role, pageSize: 2),
            c => c.PrepareSpecificationAttributes = true);
        // The pairs follow page order, 10 then 8, with language 1's slugs.
        Assert.Equal(new[] { (10, "camera-starter-kit"), (8, "nikon-z50") }, r.Seo.Select(m => (m.ProductId, m.SeName)));
    }

    [Fact]
    public async Task AuthorizeChecksEachEntityKind()
    {
        Task<bool> Authorize(int categoryId, int manufacturerId, int vendorId) => Run(s => s.AuthorizeAsync(categoryId, manufacturerId, vendorId, Role));
        // With no category, manufacturer or vendor given there is nothing to check, so access is
        // granted.
        Assert.True(await Authorize(0, 0, 0));
        Assert.True(await Authorize(2, 0, 0));
        Assert.False(await Authorize(9, 0, 0)); // unpublished
        Assert.False(await Authorize(7, 0, 0)); // ACL role 99 only
        Assert.False(await Authorize(8, 0, 0)); // store 2 only
        Assert.True(await Authorize(0, 3, 0));  // ACL role 3
        Assert.True(await Authorize(0, 1, 0));
        Assert.True(await Authorize(0, 0, 1));
        Assert.False(await Authorize(0, 0, 3)); // not active
    }

    [Fact]
    public async Task CategoryFiltersListWhatItsProductsOffer()
    {
        // Enables the subcategory filter and, in the catalog settings, products from
        // subcategories, so category 1's filters are built from its descendants' products.
        Task<SpeedFilter> Computers(bool eachLevel) => Run(s => s.GetSpeedFiltersAsync(1, 0, 0, new SearchModel(), []),
            c => { c.EnableSubCategoriesFilter = true; c.EnableFilterForEachLevelSubCategory = eachLevel; },
            catalog => catalog.ShowProductsFromSubcategories = true);
        var f = await Computers(false);
        // The error message is passed to the assertion so a failure shows why the service reported
        // an error.
        Assert.False(f.hasError, f.ErrorMessage);
        Assert.Equal((599m, 2399m), (f.PriceMinBase, f.PriceMaxBase));
        Assert.Equal(new[] { 1, 2, 3 }, f.specificationAttributes.Select(a => a.Id));
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8 }, Sorted(f.specificationAttributeOptions.Select(o => o.Id)));
        Assert.Equal(new[] { 1, 2 }, Sorted(f.productAttributes.Select(a => a.Id)));
        // Attribute values are listed with their attribute id and display name, sorted by value
        // id.
        Assert.Equal(new[] { (1, 2, "8 GB"), (2, 2, "16 GB"), (6, 2, "32 GB"), (7, 1, "Silver"), (8, 1, "Gold"), (10, 1, "Space Gray"), (11, 1, "Black") },
            f.productAttributesOptions.Select(o => (o.Id, o.ProductAttributeId, o.Name)).OrderBy(o => o.Id));
        Assert.Equal(new[] { 1, 2 }, Sorted(f.sfManufacturers.Select(m => m.Id)));
        Assert.Equal(new[] { 1, 2 }, Sorted(f.sfVendors.Select(v => v.Id)));
        Assert.Equal(new[] { 1 }, f.SubCategories.Select(c => c.Id));
        Assert.Equal(new[] { 2, 3 }, f.SubCategoryOptions.Select(c => c.Id));

        // With a filter for each subcategory level, category 3 is also listed and its child 6
        // becomes an option.
        var each = await Computers(true);
        Assert.Equal(new[] { 1, 3 }, each.SubCategories.Select(c => c.Id));
        Assert.Equal(new[] { 2, 3, 6 }, each.SubCategoryOptions.Select(c => c.Id));
    }

    [Fact]
    public async Task FullTextModesMatchPhraseAnyOrAllWords()
    {
        Task<int[]> Search(FulltextSearchMode mode) =>
            Ids(s => s.GetFilteredProductsAsync(storeId: 1, allowedCustomerRolesIds: Role, keywords: "desktop gaming"),
                c => { c.UseFullTextSearch = true; c.FullTextMode = mode; });
        // ExactMatch treats the keywords as one phrase, and no product contains "desktop gaming"
        // in that order.
        Assert.Empty(await Search(FulltextSearchMode.ExactMatch));
        // Or matches products containing either word; And needs both words and leaves only product
        // 3.
        Assert.Equal(new[] { 1, 2, 3, 7, 14 }, Sorted(await Search(FulltextSearchMode.Or)));
        Assert.Equal(new[] { 3 }, await Search(FulltextSearchMode.And));
        // Reversing the words to "gaming desktop" gives a phrase that product 3 contains.
        Assert.Equal(new[] { 3 }, await Ids(s => s.GetFilteredProductsAsync(storeId: 1, allowedCustomerRolesIds: Role, keywords: "gaming desktop"),
            c => { c.UseFullTextSearch = true; c.FullTextMode = FulltextSearchMode.ExactMatch; }));
    }

    [Fact]
    public async Task MissingFullTextColumnsAreListedWhenTheIndexIsGone()
    {
        // The cast is needed because this check is not part of the service interface.
        Task<IList<string>> Missing() => Run(s => ((SpeedFiltersService)s).GetMissingFullTextColumnsAsync());
        Assert.Empty(await Missing());
        using var db = host.Db();
        // Dropping the full-text index makes all three indexed columns count as missing.
        await db.ExecuteAsync("ALTER TABLE Product DROP INDEX FT_Product_Name_Descriptions");
        try
        {
            Assert.Equal(new[] { "FullDescription", "Name", "ShortDescription" }, (await Missing()).Order());
        }
        finally
        {
            // The index is recreated in finally, so later tests in the shared host collection
            // still have full-text search even if the assertion fails.
            await db.ExecuteAsync("ALTER TABLE Product ADD FULLTEXT INDEX FT_Product_Name_Descriptions (Name, ShortDescription, FullDescription)");
        }
        // Once the index is back, no column is reported missing.
        Assert.Empty(await Missing());
    }
}
