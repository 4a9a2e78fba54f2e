// Stand-in of the host's infrastructure schema: settings, languages, locale resources, localized
// properties, log, schedule tasks and installed plug-ins, and the default language (English, published).
using FluentMigrator;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Data.Extensions;
using Nop.Data.Mapping;
using Nop.Services.Plugins;

namespace Nop.Data.Migrations;

[NopMigration("2020/01/01 00:00:00:0000000", "Host stand-in infrastructure schema", MigrationProcessType.Installation)]
public class InfrastructureSchemaMigration : Migration
{
    public override void Up()
    {
        this.CreateTableIfNotExists<Setting>();
        this.CreateTableIfNotExists<Language>();
        this.CreateTableIfNotExists<LocaleStringResource>();
        this.CreateTableIfNotExists<LocalizedProperty>();
        this.CreateTableIfNotExists<Log>();
        this.CreateTableIfNotExists<ScheduleTask>();
        this.CreateTableIfNotExists<InstalledPlugin>();

        Execute.WithConnection((connection, transaction) =>
        {
            var table = NameCompatibilityManager.GetTableName(typeof(Language));

            using var count = connection.CreateCommand();
            count.Transaction = transaction;
            count.CommandText = $"SELECT COUNT(*) FROM \"{table}\"";
            if (Convert.ToInt64(count.ExecuteScalar()) > 0)
                return;

            using var insert = connection.CreateCommand();
            insert.Transaction = transaction;
            insert.CommandText = $"INSERT INTO \"{table}\" (\"Name\", \"LanguageCulture\", \"UniqueSeoCode\", \"Published\", \"DisplayOrder\") " +
                "VALUES (@name, @culture, @code, @published, @order)";
            foreach (var (name, value) in new (string, object)[]
                { ("@name", "English"), ("@culture", "en-US"), ("@code", "en"), ("@published", true), ("@order", 1) })
            {
                var parameter = insert.CreateParameter();
                parameter.ParameterName = name;
                parameter.Value = value;
                insert.Parameters.Add(parameter);
            }

            insert.ExecuteNonQuery();
        });
    }

    public override void Down()
    {
    }
}
