/*
 * Creates both bundle tables if they are missing, then adds three indexes, each only if it is not
 * already there, so a repeated Up adds no duplicates. The bundle table is created first because
 * the item table's foreign key points at it. The ProductBundleId index also depends on whether the
 * item table existed before this run.
 */
using FluentMigrator;
using MelveVo.Plugin.Misc.ProductBundles.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping;
using Nop.Data.Migrations;

namespace MelveVo.Plugin.Misc.ProductBundles.Data;

[NopMigration("2026/11/30 22:41:17:6283957", "MelveVo.ProductBundles base schema",
    MigrationProcessType.NoMatter)]
public class SchemaMigration : Migration
{
    private const string ProductBundleProductIdIndex = "IX_ZENDATRA_ProductBundle_ProductId";
    private const string BundleItemBundleIdIndex = "IX_ZENDATRA_ProductBundleItem_ProductBundleId";
    private const string BundleItemProductIdIndex = "IX_ZENDATRA_ProductBundleItem_ComponentProductId";

    /// <summary>
    /// Table names come from NameCompatibilityManager on each access, so the index checks use the
    /// same mapped names as table creation.
    /// </summary>
    private static string ProductBundleTable => NameCompatibilityManager.GetTableName(typeof(ProductBundle));

    private static string ProductBundleItemTable => NameCompatibilityManager.GetTableName(typeof(ProductBundleItem));

    public override void Up()
    {
        this.CreateTableIfNotExists<ProductBundle>();

        // Read before the next line creates the table, so it records whether the item table
        // existed before this run. On a fresh install it is false.
        var bundleItemTableExists = Schema.Table(ProductBundleItemTable).Exists();

        this.CreateTableIfNotExists<ProductBundleItem>();

        // This index is unique, so each ProductId can appear in at most one bundle row.
        if (!Schema.Table(ProductBundleTable).Index(ProductBundleProductIdIndex).Exists())
            Create.Index(ProductBundleProductIdIndex).OnTable(ProductBundleTable)
                .OnColumn(nameof(ProductBundle.ProductId)).Ascending().WithOptions().Unique().WithOptions()
                .NonClustered();

        // Runs only when the item table predated this run, so a fresh install skips this index.
        if (bundleItemTableExists &&
            !Schema.Table(ProductBundleItemTable).Index(BundleItemBundleIdIndex).Exists())
            Create.Index(BundleItemBundleIdIndex).OnTable(ProductBundleItemTable)
                .OnColumn(nameof(ProductBundleItem.ProductBundleId)).Ascending().WithOptions().NonClustered();

        // This index is not unique, so one ComponentProductId may appear in many item rows.
        if (!Schema.Table(ProductBundleItemTable).Index(BundleItemProductIdIndex).Exists())
            Create.Index(BundleItemProductIdIndex).OnTable(ProductBundleItemTable)
                .OnColumn(nameof(ProductBundleItem.ComponentProductId)).Ascending().WithOptions().NonClustered();
    }

    public override void Down()
    {
    }
}
