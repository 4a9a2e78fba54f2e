/*
 * Gives the ProductBundle table's DiscountPercent an explicit decimal column type.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.ProductBundles.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.ProductBundles.Data;

public class ProductBundleBuilder : NopEntityBuilder<ProductBundle>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Precision 18 and scale 4, so a value such as 12.5 is stored as 12.5000.
        table.WithColumn(nameof(ProductBundle.DiscountPercent)).AsDecimal(18, 4);
    }
}
