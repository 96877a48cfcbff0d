// Stand-in for the host store program: builds the host's services, finds and wires the plug-in the way the
// host does (by type in its assembly and its descriptor plugin.json), installs or updates it, and serves the
// store and admin pages that the plug-in appears on. It does the host's part and no more.
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Web;

var builder = WebApplication.CreateBuilder(args);
DataSettingsManager.ConnectionString = builder.Configuration.GetConnectionString("Store");

var plugins = new PluginManager(AppContext.BaseDirectory);
HostServices.Register(builder.Services, builder.Configuration, plugins);
foreach (var startup in plugins.Startups)
    startup.ConfigureServices(builder.Services, builder.Configuration);

var app = builder.Build();
EngineContext.Current.ServiceProvider = app.Services;

await StoreDatabase.EnsureCreatedAsync(AppContext.BaseDirectory);
await plugins.InstallOrUpdateAsync(app.Services);

foreach (var startup in plugins.Startups)
    startup.Configure(app);
app.UseStaticFiles();
app.UseRouting();
HostServices.MapRoutes(app, plugins);

app.Run();

public partial class Program;
