// Stand-in for the host store program's wiring: services, plug-in discovery and lifecycle, routes, contexts.
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using FluentValidation.AspNetCore;
using LinqToDB;
using LinqToDB.Async;
using LinqToDB.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Routing;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Vendors;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Data.DataProviders;
using Nop.Data.Migrations;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Services.Tax;
using Nop.Services.Themes;
using Nop.Services.Vendors;
using Nop.Web.Factories;
using Nop.Web.Framework.Mvc.Routing;

namespace Nop.Web;

/// <summary>Finds the plug-in by its descriptor and its types, and owns its install, uninstall and update</summary>
public class PluginManager
{
    private const string InstalledKey = "pluginmanager.installed.";

    public PluginManager(string root)
    {
        Descriptor = JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(Path.Combine(root, "plugin.json")));
        Assembly = Assembly.Load(AssemblyName.GetAssemblyName(Path.Combine(root, Descriptor.FileName)));
        Types = Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract).ToList();
        PluginType = Types.First(t => typeof(IPlugin).IsAssignableFrom(t));
        Startups = Types.Where(t => typeof(INopStartup).IsAssignableFrom(t)).Select(t => (INopStartup)Activator.CreateInstance(t))
            .OrderBy(s => s.Order).ToList();
    }

    public PluginDescriptor Descriptor { get; }
    public Assembly Assembly { get; }
    public IList<Type> Types { get; }
    public Type PluginType { get; }
    public IList<INopStartup> Startups { get; }
    public bool IsInstalled { get; private set; }

    /// <summary>
    /// On each install, every migration type in the assembly runs in version order, with no record
    /// of which ones have already been applied. nopCommerce's migration manager tracks the versions
    /// it has applied.
    /// </summary>
    private IEnumerable<FluentMigrator.Migration> Migrations(IServiceProvider services) => Types
        .Where(t => t.GetCustomAttribute<NopMigrationAttribute>() != null)
        .OrderBy(t => t.GetCustomAttribute<NopMigrationAttribute>().Version)
        .Select(t => (FluentMigrator.Migration)ActivatorUtilities.CreateInstance(services, t));

    private async Task SetInstalledVersionAsync(string version)
    {
        using var db = new MsSqlNopDataProvider().CreateDataConnection();
        // Installed state is kept as a setting row named by this prefix and the plug-in's system
        // name. nopCommerce instead keeps its list of installed plug-ins in a plugins file under
        // App_Data.
        var key = InstalledKey + Descriptor.SystemName.ToLowerInvariant();
        await db.GetTable<Setting>().Where(s => s.Name == key).DeleteAsync();
        if (version != null)
            await db.InsertAsync(new Setting { Name = key, Value = version });
        IsInstalled = version != null;
    }

    public async Task InstallAsync(IServiceProvider services)
    {
        foreach (var migration in Migrations(services))
            migration.Up();
        await services.GetRequiredService<IPlugin>().InstallAsync();
        await SetInstalledVersionAsync(Descriptor.Version);
    }

    public async Task UninstallAsync(IServiceProvider services)
    {
        await services.GetRequiredService<IPlugin>().UninstallAsync();
        foreach (var migration in Migrations(services).Reverse())
            migration.Down();
        await SetInstalledVersionAsync(null);
    }

    /// <summary>Installs the plug-in when it is not installed, updates it when the installed version is older</summary>
    public async Task InstallOrUpdateAsync(IServiceProvider root)
    {
        using var scope = root.CreateScope();
        var installed = await scope.ServiceProvider.GetRequiredService<ISettingService>()
            .GetSettingByKeyAsync<string>(InstalledKey + Descriptor.SystemName);
        if (installed == null)
            await InstallAsync(scope.ServiceProvider);
        else if (Version.Parse(installed) < Version.Parse(Descriptor.Version))
        {
            await scope.ServiceProvider.GetRequiredService<IPlugin>().UpdateAsync(installed, Descriptor.Version);
            await SetInstalledVersionAsync(Descriptor.Version);
        }
        else
            IsInstalled = true;
    }
}

/// <summary>Creates the store's schema and sample catalog when they are missing</summary>
public static class StoreDatabase
{
    public static async Task RunScriptAsync(DataConnection db, string path)
    {
        foreach (var batch in Regex.Split(await File.ReadAllTextAsync(path), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            if (!string.IsNullOrWhiteSpace(batch))
                await db.ExecuteAsync(batch);
    }

    public static async Task EnsureCreatedAsync(string root)
    {
        using var db = new MsSqlNopDataProvider().CreateDataConnection();
        var tables = await db.ExecuteAsync<int>("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = 'Product'");
        if (tables > 0)
            return;
        await RunScriptAsync(db, Path.Combine(root, "sql", "schema.sql"));
        await RunScriptAsync(db, Path.Combine(root, "sql", "sample_data.sql"));
    }
}

public static class HostServices
{
    private static readonly Type[] HostSettings = [typeof(CatalogSettings), typeof(VendorSettings), typeof(MediaSettings), typeof(OrderSettings), typeof(WidgetSettings)];

    public static void Register(IServiceCollection services, IConfiguration configuration, PluginManager plugins)
    {
        services.AddHttpContextAccessor();
        services.AddSingleton(plugins);
        services.AddSingleton<IStaticCacheManager, MemoryCacheManager>();
        services.AddSingleton<INopFileProvider>(new NopFileProvider(AppContext.BaseDirectory));
        services.AddSingleton<NotificationService>();
        services.AddSingleton<INotificationService>(sp => sp.GetRequiredService<NotificationService>());
        services.AddScoped<INopDataProvider, MsSqlNopDataProvider>();
        services.AddScoped<ISettingService, SettingService>();
        services.AddScoped<ILocalizationService, LocalizationService>();
        services.AddScoped<CatalogService>();
        services.AddScoped<ICategoryService>(sp => sp.GetRequiredService<CatalogService>());
        services.AddScoped<IManufacturerService>(sp => sp.GetRequiredService<CatalogService>());
        services.AddScoped<ISpecificationAttributeService>(sp => sp.GetRequiredService<CatalogService>());
        services.AddScoped<IVendorService>(sp => sp.GetRequiredService<CatalogService>());
        services.AddScoped<ProductService>();
        services.AddScoped<IProductService>(sp => sp.GetRequiredService<ProductService>());
        services.AddScoped<IProductReviewService>(sp => sp.GetRequiredService<ProductService>());
        services.AddScoped<IPriceCalculationService>(sp => sp.GetRequiredService<ProductService>());
        services.AddScoped<IPriceFormatter, PriceFormatter>();
        services.AddScoped<IUrlRecordService, UrlRecordService>();
        services.AddScoped<ICustomerService, CustomerService>();
        services.AddScoped<IStoreService, StoreService>();
        services.AddScoped<ICurrencyService, CurrencyService>();
        services.AddScoped<ITaxService, TaxService>();
        services.AddScoped<IPictureService, PictureService>();
        services.AddScoped<IPermissionService, PermissionService>();
        services.AddScoped<Nop.Services.Logging.ILogger, DefaultLogger>();
        services.AddScoped<IEventPublisher, EventPublisher>();
        services.AddScoped<IThemeContext, ThemeContext>();
        services.AddScoped<IWorkContext, WorkContext>();
        services.AddScoped<IStoreContext, StoreContext>();
        services.AddScoped<IWebHelper, WebHelper>();
        services.AddScoped<INopUrlHelper, NopUrlHelper>();
        services.AddScoped<CatalogModelFactory>();
        services.AddScoped<ICatalogModelFactory>(sp => sp.GetRequiredService<CatalogModelFactory>());
        services.AddScoped<IProductModelFactory>(sp => sp.GetRequiredService<CatalogModelFactory>());
        services.AddScoped<SlugRouteTransformer>();

        // the plug-in: its settings, event consumers and the plug-in itself, found by type
        foreach (var type in HostSettings.Concat(plugins.Types.Where(t => typeof(ISettings).IsAssignableFrom(t))))
            services.AddScoped(type, sp => sp.GetRequiredService<ISettingService>()
                .LoadSettingAsync(type, sp.GetRequiredService<IStoreContext>().GetCurrentStoreAsync().GetAwaiter().GetResult().Id).GetAwaiter().GetResult());
        foreach (var type in plugins.Types)
            foreach (var consumer in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
                services.AddScoped(consumer, type);
        services.AddScoped(plugins.PluginType);
        services.AddScoped(sp =>
        {
            var plugin = (IPlugin)sp.GetRequiredService(plugins.PluginType);
            plugin.PluginDescriptor = plugins.Descriptor;
            return plugin;
        });

        services.AddControllersWithViews(options =>
        {
            options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true;
        }).AddApplicationPart(plugins.Assembly);
        services.AddFluentValidationAutoValidation();
    }

    public static void MapRoutes(WebApplication app, PluginManager plugins)
    {
        app.MapDynamicControllerRoute<SlugRouteTransformer>("{SeName}");
        app.MapControllerRoute("Search", "search", new { controller = "Catalog", action = "Search" });
        app.MapControllerRoute("areaRoute", "{area:exists}/{controller=Home}/{action=Index}/{id?}");
        app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
        foreach (var provider in plugins.Types.Where(t => typeof(IRouteProvider).IsAssignableFrom(t))
                     .Select(t => (IRouteProvider)Activator.CreateInstance(t)).OrderByDescending(p => p.Priority))
            provider.RegisterRoutes(app);
    }
}

/// <summary>Resolves a search-engine name through the url records to the Catalog page of its entity</summary>
public class SlugRouteTransformer : DynamicRouteValueTransformer
{
    public override async ValueTask<RouteValueDictionary> TransformAsync(HttpContext httpContext, RouteValueDictionary values)
    {
        var slug = values["SeName"] as string;
        using var db = new MsSqlNopDataProvider().CreateDataConnection();
        var record = await db.GetTable<UrlRecord>().FirstOrDefaultAsync(r => r.Slug == slug && r.IsActive);
        // Only category, manufacturer and vendor slugs resolve. Any other entity, or an unknown or
        // inactive slug, gives null and the route does not match. nopCommerce's transformer also
        // routes products, topics and other entities and redirects to a slug's active form.
        var key = record?.EntityName switch
        {
            "Category" => "categoryId",
            "Manufacturer" => "manufacturerId",
            "Vendor" => "vendorId",
            _ => null
        };
        return key == null ? null : new RouteValueDictionary
        {
            ["controller"] = "Catalog",
            ["action"] = record.EntityName,
            [key] = record.EntityId,
            ["SeName"] = slug
        };
    }
}

/// <summary>One language, one currency and the current customer (id 1, whose roles are in the database)</summary>
public class WorkContext : IWorkContext
{
    /// <summary>
    /// Every request gets this same customer. nopCommerce finds the customer from the sign-in or
    /// the guest cookie.
    /// </summary>
    private static readonly Customer Customer = new() { Id = 1 };

    public Task<Customer> GetCurrentCustomerAsync() => Task.FromResult(Customer);
    public Customer OriginalCustomerIfImpersonated => null;
    /// <summary>
    /// Language and currency are new fixed objects on each call. nopCommerce chooses them from the
    /// customer and the store.
    /// </summary>
    public Task<Language> GetWorkingLanguageAsync() => Task.FromResult(new Language { Id = 1, Name = "English", LanguageCulture = "en-US" });
    public Task<Currency> GetWorkingCurrencyAsync() => Task.FromResult(new Currency { Id = 1, CurrencyCode = "USD", DisplayLocale = "en-US", Rate = 1 });
}

/// <summary>The store's one store; there is no store scope to choose in the admin area</summary>
public class StoreContext(IStoreService storeService) : IStoreContext
{
    private Store _store;

    /// <summary>
    /// The first store is taken and kept for the scope, whatever the request's host. nopCommerce
    /// matches the host against the stores' hosts.
    /// </summary>
    public async Task<Store> GetCurrentStoreAsync() => _store ??= (await storeService.GetAllStoresAsync()).First();
    public Task<int> GetActiveStoreScopeConfigurationAsync() => Task.FromResult(0);
}

public class WebHelper(IHttpContextAccessor httpContextAccessor, IConfiguration configuration) : IWebHelper
{
    /// <summary>
    /// useSsl is ignored and the scheme comes from the request, while nopCommerce builds the scheme
    /// from useSsl. Outside a request, the configured Store:Url is returned as it stands.
    /// </summary>
    public string GetStoreHost(bool useSsl)
    {
        var request = httpContextAccessor.HttpContext?.Request;
        return request == null ? configuration["Store:Url"] : $"{request.Scheme}://{request.Host}/";
    }

    public string GetStoreLocation(bool? useSsl = null) =>
        GetStoreHost(useSsl ?? false).TrimEnd('/') + (httpContextAccessor.HttpContext?.Request.PathBase.Value ?? "") + "/";

    public bool IsCurrentConnectionSecured() => httpContextAccessor.HttpContext?.Request.IsHttps ?? false;
}

/// <summary>The host's widget invoker: asks the active widget plug-in for its zones and invokes its view component</summary>
public class WidgetViewComponent(IPlugin plugin, WidgetSettings widgetSettings) : ViewComponent
{
    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData = null)
    {
        IList<Type> components = [];
        // Only the one loaded plug-in is considered. nopCommerce's component asks its widget
        // plug-in manager for every active widget plug-in for the zone.
        if (plugin is Nop.Services.Cms.IWidgetPlugin widget && widgetSettings.ActiveWidgetSystemNames.Contains(plugin.PluginDescriptor.SystemName)
            && (await widget.GetWidgetZonesAsync()).Contains(widgetZone))
            components.Add(widget.GetWidgetViewComponent(widgetZone));
        return View((widgetZone, additionalData, components));
    }
}
