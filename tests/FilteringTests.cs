/*
 * Drives the plug-in's AJAX endpoint and its plain pages through the shared test host. It checks
 * rendered HTML, JSON fields, redirects and stored settings against the sample catalog.
 * FilterAsync posts one filter request and parses the JSON reply. Products asserts that the reply
 * succeeded before returning the product-section HTML, and Ids reads an id array from the reply.
 * Tests that need other settings wrap their requests in WithSettingsAsync, which saves the change
 * in the database and restores the old values afterwards, so other tests on the same host see the
 * defaults again.
 */
using System.Net;
using LinqToDB.Data;
using System.Text.Json;
using Nop.Core.Domain.Catalog;
using Xunit;

namespace SpeedFilters.Tests;

/// <summary>AJAX filtering, pager links, the products-by-specification page, the settings page and the log</summary>
[Collection("host")]
public class FilteringTests(HostFixture host)
{
    /// <summary>
    /// Always asks for the first page of nine products. The same string goes into FilterString and
    /// UrlParam, so a reply can be checked for echoing it back. Optional entity ids feed the
    /// specification page, and the query string feeds search requests.
    /// </summary>
    private async Task<JsonElement> FilterAsync(string entityName, int entityId, string filterString, string entityIds = "", string queryString = "")
    {
        var response = await host.Browser().PostAsync("/SpeedFilters/FilterProducts", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["EntityName"] = entityName, ["EntityId"] = entityId.ToString(), ["EntityIds"] = entityIds, ["PageNumber"] = "1",
            ["PageSize"] = "9", ["FilterString"] = filterString, ["QueryString"] = queryString, ["UrlParam"] = filterString
        }));
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    private static string Products(JsonElement result)
    {
        // Passes the whole reply as the failure message, so a failed request shows its error text
        // and not only false.
        Assert.True(result.GetProperty("success").GetBoolean(), result.ToString());
        return result.GetProperty("updateproductsectionhtml").GetString();
    }

    /// <summary>
    /// Sorts the ids so the assertions do not depend on the order in which the reply lists them.
    /// </summary>
    private static int[] Ids(JsonElement result, string name) => result.GetProperty(name).EnumerateArray().Select(e => e.GetInt32()).Order().ToArray();

    [Fact]
    public async Task CategoryFilteredByTwoOptionsOfOneBlockAndAPriceRange()
    {
        // Has one block per filter kind: a price range of 600 to 1500, and under specifications
        // options 1 and 2 of attribute 1, which by default match either option.
        var result = await FilterAsync("category", 2, "price/(600-1500)/specifications/(1!1/2)");
        var html = Products(result);
        Assert.Contains("Apple iMac 24", html);
        Assert.Contains("HP Pavilion Desktop", html);
        Assert.DoesNotContain("Apple Mac mini", html);
        Assert.DoesNotContain("HP Omen Gaming Desktop", html);
        // The chosen option ids 1 and 2 appear together with others, so this list is not limited
        // to the selection.
        Assert.Equal([1, 2, 6, 7, 8], Ids(result, "filterableSpecification"));
        Assert.Equal([1, 2], Ids(result, "filterableManufacturer"));
        Assert.Equal("price/(600-1500)/specifications/(1!1/2)", result.GetProperty("urlparam").GetString());
    }

    [Fact]
    public async Task ManufacturerVendorSearchAndSpecificationRequestsFindTheirProducts()
    {
        // Each entity kind narrows the catalog before its filter string applies. The cases are
        // manufacturer 3 with vendor 2, and vendor 1 with manufacturer 2 and an attribute block.
        // They also cover a search read from the query string, and the specification page taken
        // from EntityIds with an empty filter string.
        var manufacturer = Products(await FilterAsync("manufacturer", 3, "vendors/(2)"));
        Assert.Contains("Nikon Z50", manufacturer);
        Assert.DoesNotContain("Camera Starter Kit", manufacturer);

        var vendor = Products(await FilterAsync("vendor", 1, "manufacturers/(2)/attributes/(2!6)"));
        Assert.Contains("HP Omen Gaming Desktop", vendor);
        Assert.DoesNotContain("HP Pavilion Desktop", vendor);

        var search = Products(await FilterAsync("search", 0, "", queryString: "?q=omen"));
        Assert.Contains("HP Omen 16 Gaming Laptop", search);
        Assert.DoesNotContain("Nikon", search);

        var specification = Products(await FilterAsync("specificationAttribute", 0, "", entityIds: "5"));
        Assert.Contains("Apple MacBook Pro 15", specification);
        Assert.Contains("HP Omen 16 Gaming Laptop", specification);
        Assert.DoesNotContain("Apple MacBook Air 13", specification);
    }

    [Fact]
    public async Task FilteringErrorsComeBackAsMessages()
    {
        // Failures still come back as JSON with success false and a message. An unknown category
        // gets the generic load error, a two-letter search term gets the minimum-length text, and
        // category 7 gets the access message.
        var unknown = await FilterAsync("category", 999, "");
        Assert.False(unknown.GetProperty("success").GetBoolean());
        Assert.Equal("The products could not be loaded.", unknown.GetProperty("message").GetString());

        var shortTerm = await FilterAsync("search", 0, "", queryString: "?q=hp");
        Assert.Equal("Search term minimum length is 3 characters", shortTerm.GetProperty("message").GetString());

        var hidden = await FilterAsync("category", 7, "");
        Assert.Equal("You are not allowed to see these products.", hidden.GetProperty("message").GetString());
    }

    [Fact]
    public async Task FilterBlocksAndConditionsReachTheQuery()
    {
        // Tests open-ended prices: 700 and up drops HP Pavilion Desktop, and up to 699 with
        // manufacturer 2 keeps it. A bound that is not a number leaves the list unfiltered by
        // price, so the product stays.
        Assert.DoesNotContain("HP Pavilion Desktop", Products(await FilterAsync("category", 2, "price/(700-)")));
        Assert.Contains("HP Pavilion Desktop", Products(await FilterAsync("category", 2, "price/(-699)/manufacturers/(2)")));
        Assert.Contains("HP Pavilion Desktop", Products(await FilterAsync("category", 2, "price/(abc-)")));
        // With products from subcategories shown, category 4 plus a categories block for 5 lists
        // the Nikon camera and no Apple product.
        await host.WithSettingsAsync<CatalogSettings>(s => s.ShowProductsFromSubcategories = true, async () =>
        {
            var cameras = Products(await FilterAsync("category", 4, "categories/(5)"));
            Assert.Contains("Nikon Z50", cameras);
            Assert.DoesNotContain("Apple", cameras);
        });

        // Two specification groups are split by §. Under the default OR between blocks, one
        // matching group is enough. Under AND, the Omen desktop must match both groups and drops
        // out.
        var twoBlocks = "specifications/(1!2§3!7)";
        Assert.Contains("HP Omen Gaming Desktop", Products(await FilterAsync("category", 2, twoBlocks)));
        await host.WithSettingsAsync(s => s.FiltersConditionBetweenBlocks = "AND", async () =>
            Assert.DoesNotContain("HP Omen Gaming Desktop", Products(await FilterAsync("category", 2, twoBlocks))));
        // AND within a specification block asks a product to have both options of attribute 1,
        // which no desktop has, so the no-result markup comes back.
        await host.WithSettingsAsync(s => s.FiltersConditionSpecifications = "AND", async () =>
            Assert.Contains("no-result", Products(await FilterAsync("category", 2, "specifications/(1!1/2)"))));
    }

    [Fact]
    public async Task PagerLinksRedirectToTheEntityPages()
    {
        // The client does not follow redirects, so the Location header shows where each pager link
        // points. Entity pages get the page number, search gets a plain /search, and an unknown
        // category gets 404.
        var browser = host.Browser();
        async Task<string> LocationAsync(string url) => (await browser.GetAsync(url)).Headers.Location?.OriginalString;
        Assert.Equal("/desktops?pagenumber=2", await LocationAsync("/speedfilters/category/2/2"));
        Assert.Equal("/hp?pagenumber=3", await LocationAsync("/speedfilters/manufacturer/2/3"));
        Assert.Equal("/south-traders?pagenumber=2", await LocationAsync("/speedfilters/vendor/2/2"));
        Assert.Equal(HttpStatusCode.NotFound, (await browser.GetAsync("/speedfilters/category/999/2")).StatusCode);
        Assert.Equal("/search", await LocationAsync("/speedfilters/search/0/2"));
    }

    [Fact]
    public async Task ProductsBySpecificationPageShowsTheProductsAndTheFilters()
    {
        var page = await host.Browser().GetStringAsync("/speedfilters/specification/2,8");
        Assert.Contains("Intel Core i7", page);
        Assert.Contains("Apple MacBook Pro 15", page);
        Assert.DoesNotContain("HP Pavilion Desktop", page);
        Assert.Contains("data-entity-name=\"specificationAttribute\"", page);
    }

    [Fact]
    public async Task SettingsPageShowsZonesSavesAndValidates()
    {
        var browser = host.Browser();
        var form = await browser.GetStringAsync("/Admin/SpeedFilters/Configure");
        Assert.Contains("<option value=\"main_column_before\">main_column_before</option>", form);

        // Builds a complete settings form. The empty save field stands for the pressed save
        // button, and only the widget zone changes between posts.
        Dictionary<string, string> Fields(string zone) => new()
        {
            ["save"] = "", ["EnableSpeedFilters"] = "true", ["EnableFiltersForCategory"] = "true", ["EnableSpecificationsFilter"] = "true", ["WidgetZone"] = zone,
            ["SelectorForListPanel"] = ".product-grid", ["SelectorForGridPanel"] = ".product-lists", ["SelectorForPager"] = "ul.pagination",
            ["SelectorForSortOptions"] = "#products-orderby", ["SelectorForViewOptions"] = "#products-viewmode",
            ["SelectorForProductPageSize"] = "#products-pagesize", ["FiltersConditionSpecifications"] = "OR",
            ["FiltersConditionAttributes"] = "OR", ["FiltersConditionBetweenBlocks"] = "OR", ["DefaultProductSorting"] = "Position"
        };
        // Changes nothing up front, but restores the stored settings afterwards, so the zone saved
        // below does not carry over into other tests.
        await host.WithSettingsAsync(_ => { }, async () =>
        {
            var invalid = await (await browser.PostAsync("/Admin/SpeedFilters/Configure", new FormUrlEncodedContent(Fields("")))).Content.ReadAsStringAsync();
            Assert.Contains("Choose a widget zone.", invalid);
            // The rejected post leaves the stored zone at its filter_left default.
            Assert.Equal("filter_left", host.Db().Execute<string>("SELECT Value FROM Setting WHERE Name = 'speedfilterssettings.widgetzone'"));

            var saved = await (await browser.PostAsync("/Admin/SpeedFilters/Configure", new FormUrlEncodedContent(Fields("main_column_before")))).Content.ReadAsStringAsync();
            Assert.Contains("The settings have been saved.", saved);
            Assert.Equal("main_column_before", host.Db().Execute<string>("SELECT Value FROM Setting WHERE Name = 'speedfilterssettings.widgetzone'"));
            var page = await browser.GetStringAsync("/desktops");
            // The widget now renders after the center column, which is where the
            // main_column_before zone puts it.
            Assert.True(page.IndexOf("id=\"speed-filters\"") > page.IndexOf("class=\"center-2\""));
        });
    }

    [Fact]
    public async Task DebugLogIsWrittenDownloadedAndCleared()
    {
        var browser = host.Browser();
        // Clears the log first so that only entries from this test are checked.
        await browser.GetAsync("/Admin/SpeedFiltersSettings/ClearLogFile");
        // Debug output is on only for these two requests: a filter post and a search page.
        await host.WithSettingsAsync(s => s.showDebugInfo = true, async () =>
        {
            await FilterAsync("category", 2, "specifications/(1!2)");
            await browser.GetAsync("/search?q=apple");
        });

        var log = await browser.GetAsync("/Admin/SpeedFiltersSettings/GetLogFile");
        Assert.Equal("text/plain", log.Content.Headers.ContentType?.MediaType);
        var text = await log.Content.ReadAsStringAsync();
        Assert.Contains("FilterString = specifications/(1!2)", text);
        Assert.Contains("RawUrl - q=apple", text);

        // Clearing answers with a redirect and leaves an empty log behind.
        Assert.Equal(HttpStatusCode.Redirect, (await browser.GetAsync("/Admin/SpeedFiltersSettings/ClearLogFile")).StatusCode);
        Assert.Empty(await (await browser.GetAsync("/Admin/SpeedFiltersSettings/GetLogFile")).Content.ReadAsStringAsync());
    }
}
