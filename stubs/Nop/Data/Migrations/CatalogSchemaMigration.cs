// Stand-in of the host's catalog schema: creates the tables of the catalog, order, customer, currency, picture
// and vendor entities, and inserts the primary currency (US Dollar) and the admin customer.
using System.Data;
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

        Execute.WithConnection((connection, transaction) =>
        {
            InsertIfEmpty(connection, transaction, NameCompatibilityManager.GetTableName(typeof(Currency)),
                ("Name", "US Dollar"), ("CurrencyCode", "USD"), ("Rate", 1m), ("CustomFormatting", "$0.00"),
                ("Published", true), ("DisplayOrder", 1));

            InsertIfEmpty(connection, transaction, NameCompatibilityManager.GetTableName(typeof(Customer)),
                ("Username", "admin"), ("Email", "admin@localhost"), ("Active", true), ("CreatedOnUtc", DateTime.UtcNow));
        });
    }

    public override void Down()
    {
    }

    /// <summary>Inserts one row (values as parameters) into a table that has none.</summary>
    private static void InsertIfEmpty(IDbConnection connection, IDbTransaction transaction, string table, params (string Column, object Value)[] values)
    {
        using var count = connection.CreateCommand();
        count.Transaction = transaction;
        count.CommandText = $"SELECT COUNT(*) FROM \"{table}\"";
        if (Convert.ToInt64(count.ExecuteScalar()) > 0)
            return;

        using var insert = connection.CreateCommand();
        insert.Transaction = transaction;
        insert.CommandText = $"INSERT INTO \"{table}\" ({string.Join(", ", values.Select(value => $"\"{value.Column}\""))}) " +
            $"VALUES ({string.Join(", ", values.Select((_, index) => $"@p{index}"))})";

        for (var index = 0; index < values.Length; index++)
        {
            var parameter = insert.CreateParameter();
            parameter.ParameterName = $"@p{index}";
            parameter.Value = values[index].Value;
            insert.Parameters.Add(parameter);
        }

        insert.ExecuteNonQuery();
    }
}
