/*
 * Maps ProductBundleItem so its ProductBundleId column is an int foreign key to the ProductBundle
 * table.
 */
using System.Data;
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.ProductBundles.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.ProductBundles.Data;

public class ProductBundleItemBuilder : NopEntityBuilder<ProductBundleItem>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // With cascade delete, removing a bundle row also removes its item rows in the database.
        table
            .WithColumn(nameof(ProductBundleItem.ProductBundleId))
            .AsInt32()
            .ForeignKey<ProductBundle>(onDelete: Rule.Cascade);
    }
}
