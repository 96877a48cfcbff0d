/*
 * Starts the host program once for every test class in the host collection, on a MySQL database
 * created for this process. It removes that database when the host is disposed. Tests use Browser
 * for HTTP requests, Db for raw SQL, InScopeAsync for host services and WithSettingsAsync to
 * change settings for a single action.
 */
using LinqToDB.Data;
using MelveVo.Plugin.Misc.SpeedFilters;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;
using Nop.Core.Configuration;
using Nop.Data.DataProviders;
using Nop.Services.Configuration;
using Xunit;

namespace SpeedFilters.Tests;

/// <summary>The host program on a fresh test database of this process: schema, sample catalog and the plug-in installed on start</summary>
public class HostFixture : WebApplicationFactory<Program>
{
    /// <summary>
    /// The process id keeps concurrent test runs on separate databases.
    /// </summary>
    public static readonly string Database = $"speedfilters_test_{Environment.ProcessId}";

    public HostFixture()
    {
        var connectionString = $"Server=localhost;Database={Database};User ID=speedfilters;Password=speedfilters";
        Execute($"DROP DATABASE IF EXISTS {Database}; CREATE DATABASE {Database} CHARACTER SET utf8mb4");
        // ASP.NET Core reads the double underscore as a section separator, so this becomes
        // ConnectionStrings:Store. It must be set before the server starts.
        Environment.SetEnvironmentVariable("ConnectionStrings__Store", connectionString);
        // Reading Server builds and starts the host now, so start-up work, including the plug-in
        // install, happens in the constructor.
        _ = Server;
    }

    private static void Execute(string sql)
    {
        using var connection = new MySqlConnection("Server=localhost;User ID=speedfilters;Password=speedfilters");
        connection.Open();
        new MySqlCommand(sql, connection).ExecuteNonQuery();
    }

    protected override void Dispose(bool disposing)
    {
        // The host is shut down before its database is dropped.
        base.Dispose(disposing);
        Execute($"DROP DATABASE IF EXISTS {Database}");
    }

    public HttpClient Browser() => CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

    public DataConnection Db() => new MsSqlNopDataProvider().CreateDataConnection();

    /// <summary>Saves changed plug-in settings for the duration of an action, then restores them</summary>
    public Task WithSettingsAsync(Action<SpeedFiltersSettings> change, Func<Task> action) => WithSettingsAsync<SpeedFiltersSettings>(change, action);

    public Task WithSettingsAsync<T>(Action<T> change, Func<Task> action) where T : ISettings, new() => InScopeAsync(async sp =>
    {
        var settingService = sp.GetRequiredService<ISettingService>();
        // Settings are loaded twice so the change goes to a separate object. The original values
        // stay intact for restoring in the finally block, even when the action throws.
        var original = await settingService.LoadSettingAsync<T>();
        var changed = await settingService.LoadSettingAsync<T>();
        change(changed);
        await settingService.SaveSettingAsync(changed);
        try { await action(); }
        finally { await settingService.SaveSettingAsync(original); }
        return 0;
    });

    /// <summary>Runs the action in a request-less scope of the host's services</summary>
    public async Task<T> InScopeAsync<T>(Func<IServiceProvider, Task<T>> action)
    {
        using var scope = Services.CreateScope();
        return await action(scope.ServiceProvider);
    }
}

[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<HostFixture>;
