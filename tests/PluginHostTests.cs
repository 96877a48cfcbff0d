/*
 * Uses raw SQL on the test database and HTTP requests to the host to check the plug-in's
 * lifecycle. Installing, uninstalling and updating must add and remove its stored procedures,
 * settings, locale resource and active widget entry. Other tests cover the admin menu, the
 * warnings page, the filter cache's reaction to entity events, the widget zone settings, and when
 * the widget appears on storefront pages. All test classes share one host and database, so the
 * uninstall test reinstalls at its end and the cache test restores the product price.
 */
using LinqToDB;
using LinqToDB.Data;
using MelveVo.Plugin.Misc.SpeedFilters;
using MelveVo.Plugin.Misc.SpeedFilters.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Events;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Plugins;
using Nop.Web;
using Xunit;

namespace SpeedFilters.Tests;

/// <summary>The plug-in's lifecycle, menu, warnings, cache and widget as the host program runs them</summary>
[Collection("host")]
public class PluginHostTests(HostFixture host)
{
    private int Count(string sql) => host.Db().Execute<int>(sql);

    /// <summary>
    /// Counts the stored routines in the current database whose names start with SpeedFilters.
    /// </summary>
    private int Procedures() => Count("SELECT COUNT(*) FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA = DATABASE() AND ROUTINE_NAME LIKE 'SpeedFilters%'");

    private int PluginSettings() => Count("SELECT COUNT(*) FROM Setting WHERE Name LIKE 'speedfilterssettings.%'");

    private int PluginResources() => Count("SELECT COUNT(*) FROM LocaleStringResource WHERE ResourceName = 'plugins.misc.melvevo.speedfilters'");

    private string ActiveWidgets() => host.Db().Execute<string>("SELECT Value FROM Setting WHERE Name = 'widgetsettings.activewidgetsystemnames'") ?? "";

    private async Task<bool> WidgetShownAsync(string url) => (await host.Browser().GetStringAsync(url)).Contains("id=\"speed-filters\"");

    [Fact]
    public void InstallCreatesProceduresSettingsWidgetAndResources()
    {
        // A fresh install leaves five procedures, more than forty settings, the widget listed as
        // active and one locale resource.
        Assert.Equal(5, Procedures());
        Assert.True(PluginSettings() > 40);
        Assert.Contains("MelveVo.SpeedFilters", ActiveWidgets());
        Assert.Equal(1, PluginResources());
    }

    [Fact]
    public async Task UninstallRemovesEverythingAndInstallRestoresIt()
    {
        var browser = host.Browser();
        // The admin endpoints answer with a redirect. After uninstall every trace is gone,
        // including the widget on a category page and the menu link.
        Assert.Equal(302, (int)(await browser.PostAsync("/Admin/Plugin/Uninstall", null)).StatusCode);
        Assert.Equal((0, 0, 0), (Procedures(), PluginSettings(), PluginResources()));
        Assert.DoesNotContain("MelveVo.SpeedFilters", ActiveWidgets());
        Assert.False(await WidgetShownAsync("/desktops"));
        Assert.DoesNotContain("/Admin/SpeedFilters/Configure", await browser.GetStringAsync("/Admin"));

        // Installing again brings the procedures and the widget back, so later tests find the
        // plug-in as it was at start.
        await browser.PostAsync("/Admin/Plugin/Install", null);
        Assert.Equal(5, Procedures());
        Assert.Contains("MelveVo.SpeedFilters", ActiveWidgets());
        Assert.True(await WidgetShownAsync("/desktops"));
    }

    [Fact]
    public async Task OlderInstalledVersionIsUpdatedOnStart()
    {
        using (var db = host.Db())
        {
            // Simulates an older install: both version settings are set back and one procedure is
            // dropped.
            db.Execute("UPDATE Setting SET Value = '3.00' WHERE Name = 'pluginmanager.installed.melvevo.speedfilters'");
            db.Execute("UPDATE Setting SET Value = '300' WHERE Name = 'speedfilterssettings.version'");
            db.Execute("DROP PROCEDURE SpeedFiltersAuthorize");
        }
        // The update raises both versions, to 302 and 3.07, and recreates the dropped procedure.
        await host.Services.GetRequiredService<PluginManager>().InstallOrUpdateAsync(host.Services);

        Assert.Equal("302", host.Db().Execute<string>("SELECT Value FROM Setting WHERE Name = 'speedfilterssettings.version'"));
        Assert.Equal("3.07", host.Db().Execute<string>("SELECT Value FROM Setting WHERE Name = 'pluginmanager.installed.melvevo.speedfilters'"));
        Assert.Equal(5, Procedures());
    }

    [Fact]
    public async Task AdminMenuLinksToTheSettingsPage()
    {
        var browser = host.Browser();
        var menu = await browser.GetStringAsync("/Admin");
        Assert.Contains("<a href=\"/Admin/SpeedFilters/Configure\">Speed Filters</a>", menu);
        Assert.Contains("name=\"WidgetZone\"", await browser.GetStringAsync("/Admin/SpeedFilters/Configure"));
    }

    [Fact]
    public async Task WarningsPageListsTheLicenceWarning()
    {
        var page = await host.Browser().GetStringAsync("/Admin/Common/Warnings");
        Assert.Contains("class=\"CopyrightRemovalKey\"", page);
        Assert.Contains("is not registered", page);
    }

    [Fact]
    public async Task EntityEventClearsCachedFilters()
    {
        async Task<decimal> MaxPriceAsync() => await host.InScopeAsync(async sp =>
            (await sp.GetRequiredService<ISpeedFiltersService>().GetSpeedFiltersAsync(2, 0, 0, new(), [])).PriceMaxBase);

        // The first call fills the cache. A price written straight to the database is not seen
        // until a product update event is published.
        Assert.Equal(1499, await MaxPriceAsync());
        host.Db().Execute("UPDATE Product SET Price = 1799 WHERE Id = 1");
        try
        {
            Assert.Equal(1499, await MaxPriceAsync());
            await host.InScopeAsync(async sp =>
            {
                await sp.GetRequiredService<IEventPublisher>().PublishAsync(new EntityUpdatedEvent<Product>(new Product { Id = 1 }));
                return 0;
            });
            Assert.Equal(1799, await MaxPriceAsync());
        }
        finally
        {
            // Puts the price back and publishes the event again, so the cached maximum matches the
            // restored data for other tests.
            host.Db().Execute("UPDATE Product SET Price = 1499 WHERE Id = 1");
            await host.InScopeAsync(async sp =>
            {
                await sp.GetRequiredService<IEventPublisher>().PublishAsync(new EntityUpdatedEvent<Product>(new Product { Id = 1 }));
                return 0;
            });
        }
    }

    [Fact]
    public async Task WidgetPlumbingFollowsTheSettings()
    {
        await host.InScopeAsync(async sp =>
        {
            var plugin = (IWidgetPlugin)sp.GetRequiredService<IPlugin>();
            Assert.Equal(["filter_left"], await plugin.GetWidgetZonesAsync());
            Assert.Equal("SpeedFiltersViewComponent", plugin.GetWidgetViewComponent("filter_left").Name);
            Assert.EndsWith("/Admin/SpeedFilters/Configure", plugin.GetConfigurationPageUrl());
            // Changes the settings object resolved in this scope without saving it. The plug-in
            // then reports no zones, so it reads this same instance.
            sp.GetRequiredService<SpeedFiltersSettings>().EnableSpeedFilters = false;
            Assert.Empty(await plugin.GetWidgetZonesAsync());
            return 0;
        });
    }

    [Fact]
    public async Task WidgetIsRenderedOnACategoryPage()
    {
        var page = await host.Browser().GetStringAsync("/desktops");
        Assert.Contains("data-entity-name=\"category\"", page);
        Assert.Contains("data-entity-id=\"2\"", page);
        Assert.Contains("Intel Core i7", page);
        Assert.DoesNotContain("Apple MacBook Pro 15", await host.Browser().GetStringAsync("/notebooks"));
    }

    [Fact]
    public async Task WidgetHonoursSkipListsPageSwitchesAndSearchTermLength()
    {
        // The skip list is comma separated, with spaces allowed. Desktops (category 2) loses the
        // widget while notebooks keeps it.
        await host.WithSettingsAsync(s => s.SkipFiltersforCategories = "5, 2", async () =>
        {
            Assert.False(await WidgetShownAsync("/desktops"));
            Assert.True(await WidgetShownAsync("/notebooks"));
        });
        // Turning off manufacturer filters hides the widget on the HP page but not on
        // /north-wholesale. The check after the block shows that the setting was restored.
        await host.WithSettingsAsync(s => s.EnableFiltersForManufacturer = false, async () =>
        {
            Assert.False(await WidgetShownAsync("/hp"));
            Assert.True(await WidgetShownAsync("/north-wholesale"));
        });
        Assert.True(await WidgetShownAsync("/hp"));
        // Search pages show the widget only for terms of at least three characters.
        Assert.True(await WidgetShownAsync("/search?q=apple"));
        Assert.False(await WidgetShownAsync("/search?q=ap"));
    }
}
