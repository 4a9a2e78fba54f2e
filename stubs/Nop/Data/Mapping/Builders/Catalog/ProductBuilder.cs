// Stand-in of the host's product table mapping: defaults that make a hand-written INSERT (Name, Sku, Price ...)
// a simple, published, individually visible product.
using FluentMigrator.Builders.Create.Table;
using Nop.Core.Domain.Catalog;

namespace Nop.Data.Mapping.Builders.Catalog;

public class ProductBuilder : NopEntityBuilder<Product>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(Product.ProductTypeId)).AsInt32().NotNullable().WithDefaultValue((int)ProductType.SimpleProduct)
            .WithColumn(nameof(Product.VisibleIndividually)).AsBoolean().NotNullable().WithDefaultValue(true)
            .WithColumn(nameof(Product.OrderMinimumQuantity)).AsInt32().NotNullable().WithDefaultValue(1)
            .WithColumn(nameof(Product.Published)).AsBoolean().NotNullable().WithDefaultValue(true);
    }
}
