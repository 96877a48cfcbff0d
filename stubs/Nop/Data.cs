// Stand-ins for the host's Nop.Data types. SQL Server cannot run here: the data provider opens linq2db
// connections to MariaDB through MySqlConnector with the host program's connection string.
using System.Globalization;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.MySql;

namespace Nop.Data
{
    public interface INopDataProvider
    {
        DataConnection CreateDataConnection();
        Task<IList<T>> QueryAsync<T>(string sql, params DataParameter[] parameters);
    }

    public static class DataSettingsManager
    {
        /// <summary>The store database's connection string, set by the host program on start</summary>
        public static string ConnectionString { get; set; }
    }
}

namespace Nop.Data.DataProviders
{
    public class MsSqlNopDataProvider : INopDataProvider
    {
        public DataConnection CreateDataConnection() =>
            new(new DataOptions().UseMySql(DataSettingsManager.ConnectionString, MySqlVersion.AutoDetect, MySqlProvider.MySqlConnector));

        /// <summary>Runs SQL text; a bare procedure name runs that procedure, as SQL Server does</summary>
        public async Task<IList<T>> QueryAsync<T>(string sql, params DataParameter[] parameters)
        {
            using var dataConnection = CreateDataConnection();
            var isProcedure = !sql.Trim().Contains(' ');
            return isProcedure
                ? (await dataConnection.QueryProcAsync<T>(sql.Trim(), parameters)).ToList()
                : await dataConnection.QueryToListAsync<T>(sql, parameters);
        }
    }
}

namespace Nop.Data.Migrations
{
    public enum MigrationProcessType
    {
        NoMatter,
        Installation,
        Update
    }

    /// <summary>A FluentMigrator migration whose version is its date</summary>
    public class NopMigrationAttribute(string dateTime, string description, MigrationProcessType targetMigrationProcess)
        : FluentMigrator.MigrationAttribute(
            DateTime.ParseExact(dateTime, "yyyy/MM/dd HH:mm:ss:fffffff", CultureInfo.InvariantCulture).Ticks, description)
    {
        public MigrationProcessType TargetMigrationProcess { get; } = targetMigrationProcess;
    }
}
