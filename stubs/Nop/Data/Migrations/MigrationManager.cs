// Stand-in of the host's migration manager: applies the migrations of an assembly to the SQLite database
// with FluentMigrator's SQLite runner; the VersionInfo table keeps what was applied.
using System.Reflection;
using FluentMigrator.Runner;
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Data.Migrations;

public class MigrationManager
{
    private readonly NopDataSettings _dataSettings;

    public MigrationManager(NopDataSettings dataSettings)
    {
        _dataSettings = dataSettings;
    }

    /// <summary>Applies the assembly's migrations that the database does not have yet.</summary>
    public void ApplyUpMigrations(Assembly assembly)
    {
        ArgumentNullException.ThrowIfNull(assembly);

        using var provider = new ServiceCollection()
            .AddFluentMigratorCore()
            .ConfigureRunner(runner => runner
                .AddSQLite()
                .WithGlobalConnectionString(_dataSettings.ConnectionString)
                .ScanIn(assembly).For.Migrations())
            .BuildServiceProvider(false);

        using var scope = provider.CreateScope();
        scope.ServiceProvider.GetRequiredService<IMigrationRunner>().MigrateUp();
    }
}
