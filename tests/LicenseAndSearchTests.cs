/*
 * Checks two pieces of plug-in logic without HTTP: the licence status of a store with no key, and
 * how SearchModel parses a search query string.
 */
using MelveVo.Plugin.Misc.SpeedFilters.Domain;
using MelveVo.Plugin.Misc.SpeedFilters.Logger;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace SpeedFilters.Tests;

[Collection("host")]
public class LicenseAndSearchTests(HostFixture host)
{
    [Fact]
    public async Task StoreWithoutKeyIsNotRegistered()
    {
        var status = await host.InScopeAsync(sp => sp.GetRequiredService<TestDataPlugin>().GetLicenseStatusAsync());
        Assert.Equal(LicenseStatus.NotRegistered, status);
    }

    [Fact]
    public void SearchQueryStringReadsAdvancedKeysOnlyWhenAdvanced()
    {
        // A leading question mark is accepted, and the term is decoded and trimmed. Without
        // advs=true, the cid and sid keys are ignored.
        var simple = SearchModel.FromQueryString("?q=%20apple%20mac&cid=3&sid=true", false);
        Assert.Equal("apple mac", simple.QueryStringForSearch);
        Assert.False(simple.AdvancedSearch);
        Assert.Equal(0, simple.CategoryId);
        Assert.False(simple.SearchInDescriptions);

        var advanced = SearchModel.FromQueryString("q=x&advs=true&cid=3&isc=true&mid=2&vid=5&sid=true", false);
        Assert.True(advanced.AdvancedSearch);
        // With advs=true the other keys are read, except vid, which counts only when the second
        // argument is true, as the next line shows.
        Assert.Equal((3, true, 2, 0, true), (advanced.CategoryId, advanced.IncludeSubCategories, advanced.ManufacturerId, advanced.VendorId, advanced.SearchInDescriptions));
        Assert.Equal(5, SearchModel.FromQueryString("q=x&advs=true&vid=5", true).VendorId);
        // A null query string gives an empty term.
        Assert.Equal("", SearchModel.FromQueryString(null, true).QueryStringForSearch);
    }
}
