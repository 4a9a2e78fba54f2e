// Stand-in of the host's infrastructure schema: settings, languages, locale resources, localized
// properties, log, schedule tasks and installed plug-ins, the default language (English, published) and
// the host texts the plug-in shows.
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

        // the default language and the host's own texts that the plug-in shows
        Insert.IntoTable(NameCompatibilityManager.GetTableName(typeof(Language)))
            .Row(new { Name = "English", LanguageCulture = "en-US", UniqueSeoCode = "en", Published = true, DisplayOrder = 1 });
        Insert.IntoTable(NameCompatibilityManager.GetTableName(typeof(LocaleStringResource)))
            .Row(new { LanguageId = 1, ResourceName = "Admin.Plugins.Saved", ResourceValue = "The plugin has been updated successfully." })
            .Row(new { LanguageId = 1, ResourceName = "Admin.ContentManagement.BlogComments.List", ResourceValue = "List" });
    }

    public override void Down()
    {
    }
}
