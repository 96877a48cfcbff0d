/*
 * Installation-time migration that hands all schema work to the injected provider, blocking on
 * each async call with Wait.
 */
using FluentMigrator;
using Nop.Data.Migrations;

namespace MelveVo.Plugin.Misc.SpeedFilters.Data;

[NopMigration("2020/10/01 00:54:14:6151439", "MelveVo.SpeedFilters base schema",
    MigrationProcessType.Installation)]
public class SchemaMigration : FluentMigrator.Migration
{
    protected SpeedFiltersProvider _speedFiltersProvider;

    public SchemaMigration(SpeedFiltersProvider speedFiltersProvider)
    {
        _speedFiltersProvider = speedFiltersProvider;
    }

    public override void Up()
    {
        // Uninstall runs first so install starts from a cleared schema; Down runs only the
        // uninstall step.
        _speedFiltersProvider.UninstallAsync().Wait();
        _speedFiltersProvider.InstallAsync().Wait();
    }

    public override void Down()
    {
        _speedFiltersProvider.UninstallAsync().Wait();
    }
}
