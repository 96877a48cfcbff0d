using LinqToDB.Data;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;
using Nop.Data.DataProviders;
using Xunit;

namespace SpeedFilters.Tests;

/// <summary>The host program on a fresh test database: schema, sample catalog and the plug-in installed on start</summary>
public class HostFixture : WebApplicationFactory<Program>
{
    public const string Database = "speedfilters_test";

    public HostFixture()
    {
        var connectionString = $"Server=localhost;Database={Database};User ID=speedfilters;Password=speedfilters;Allow User Variables=true";
        using (var connection = new MySqlConnection(new MySqlConnectionStringBuilder(connectionString) { Database = "" }.ConnectionString))
        {
            connection.Open();
            using var command = new MySqlCommand($"DROP DATABASE IF EXISTS {Database}; CREATE DATABASE {Database} CHARACTER SET utf8mb4", connection);
            command.ExecuteNonQuery();
        }
        Environment.SetEnvironmentVariable("ConnectionStrings__Store", connectionString);
        _ = Server;
    }

    public HttpClient Browser() => CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

    public DataConnection Db() => new MsSqlNopDataProvider().CreateDataConnection();

    /// <summary>Runs the action in a request-less scope of the host's services</summary>
    public async Task<T> InScopeAsync<T>(Func<IServiceProvider, Task<T>> action)
    {
        using var scope = Services.CreateScope();
        return await action(scope.ServiceProvider);
    }
}

[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<HostFixture>;
