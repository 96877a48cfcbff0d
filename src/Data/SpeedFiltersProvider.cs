/*
 * Loads SQL scripts from the plugin's Data folder and runs them, but only when the configured
 * provider is the MS SQL one. Install runs db_script.sql, uninstall runs an inline script and then
 * db_uninstall.sql, and update refreshes locale resources.
 */
using System.Text;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.SpeedFilters.Logger;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Data.DataProviders;

namespace MelveVo.Plugin.Misc.SpeedFilters.Data;

public class SpeedFiltersProvider
{
    #region Fields
    private readonly INopDataProvider _dataProvider;
    private readonly INopFileProvider _fileProvider;
    #endregion

    #region Ctor
    public SpeedFiltersProvider(INopDataProvider nopDataProvider, INopFileProvider fileProvider)
    {
        _dataProvider = nopDataProvider;
        _fileProvider = fileProvider;
    }
    #endregion

    #region Methods
    public async Task InstallAsync()
    {
        await InvokeSqlScriptAsync("db_script.sql");
    }

    public async Task UninstallAsync()
    {
        var sql = "";
        // For any other provider sql stays empty, so the inline step is skipped.
        if (_dataProvider is MsSqlNopDataProvider)
        {
            sql = "/* uninstall script */";
        }

        if (!string.IsNullOrWhiteSpace(sql))
        {
            await ExecuteScript(sql);
        }

        await InvokeSqlScriptAsync("db_uninstall.sql");
    }

    public async Task UpdateAsync(int version)
    {
        await InstallLocaleResources.UpdateAsync();

        // Only version 302 reruns the install script; other versions just refresh locale
        // resources.
        if (version == 302)
        {
            await InvokeSqlScriptAsync("db_script.sql");
        }
    }

    private async Task<string> GetSqlFromFileAsync(string file)
    {
        var filePath = _fileProvider.MapPath(PluginLog.Folder + "Data/" + file);

        // A missing file yields an empty string, which ExecuteScript treats as nothing to run.
        if (!_fileProvider.FileExists(filePath))
            return "";

        return await _fileProvider.ReadAllTextAsync(filePath, Encoding.Default);
    }

    private async Task InvokeSqlScriptAsync(string file)
    {
        var sql = await GetSqlFromFileAsync(file);
        await ExecuteScript(sql);
    }

    private async Task ExecuteScript(string script)
    {
        if (!string.IsNullOrWhiteSpace(script))
        {
            // Blank scripts are skipped. The script goes to the resolved
            // MsSqlAdvancedNopDataProvider, which splits it on GO lines and runs each batch on one
            // connection.
            if (_dataProvider is MsSqlNopDataProvider)
            {
                var dataProvider = EngineContext.Current.Resolve<MsSqlAdvancedNopDataProvider>();
                await dataProvider.ExecuteSqlScriptAsync(script);
            }
        }
    }
    #endregion
}
