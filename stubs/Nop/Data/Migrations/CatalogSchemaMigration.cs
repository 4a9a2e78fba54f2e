// Stand-in of the host's catalog schema: creates the tables of the catalog, order, customer, currency, picture
// and vendor entities, and inserts the primary currency (US Dollar) and the admin customer.
using FluentMigrator;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Vendors;
using Nop.Data.Extensions;
using Nop.Data.Mapping;

namespace Nop.Data.Migrations;

/// <summary>
/// The migration creates only these 18 tables, where nopCommerce's schema migration creates the
/// tables of all its entities.
/// </summary>
[NopMigration("2020/01/01 00:00:10:0000000", "Host stand-in catalog schema", MigrationProcessType.Installation)]
public class CatalogSchemaMigration : Migration
{
    public override void Up()
    {
        this.CreateTableIfNotExists<Product>();
        this.CreateTableIfNotExists<ProductWarehouseInventory>();
        this.CreateTableIfNotExists<ProductAttributeMapping>();
        this.CreateTableIfNotExists<ProductAttributeValue>();
        this.CreateTableIfNotExists<ProductAttributeCombination>();
        this.CreateTableIfNotExists<TierPrice>();
        this.CreateTableIfNotExists<SpecificationAttribute>();
        this.CreateTableIfNotExists<SpecificationAttributeOption>();
        this.CreateTableIfNotExists<ProductSpecificationAttribute>();
        this.CreateTableIfNotExists<StockQuantityHistory>();
        this.CreateTableIfNotExists<Picture>();
        this.CreateTableIfNotExists<ProductPicture>();
        this.CreateTableIfNotExists<BackInStockSubscription>();
        this.CreateTableIfNotExists<Customer>();
        this.CreateTableIfNotExists<Order>();
        this.CreateTableIfNotExists<OrderItem>();
        this.CreateTableIfNotExists<Currency>();
        this.CreateTableIfNotExists<Vendor>();

        // nopCommerce adds its currencies and admin customer through the installation service, not
        // through the schema migration; here the migration inserts one row of each.
        Insert.IntoTable(NameCompatibilityManager.GetTableName(typeof(Currency)))
            .Row(new { Name = "US Dollar", CurrencyCode = "USD", Rate = 1m, CustomFormatting = "$0.00", Published = true, DisplayOrder = 1 });
        Insert.IntoTable(NameCompatibilityManager.GetTableName(typeof(Customer)))
            .Row(new { Username = "admin", Email = "admin@localhost", Active = true, CreatedOnUtc = DateTime.UtcNow });
    }

    public override void Down()
    {
    }
}
