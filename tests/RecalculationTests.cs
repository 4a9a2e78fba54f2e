// The recalculation rules (IProductBundleService.RecalculateAsync and CalculateAsync).
using MelveVo.Plugin.Misc.ProductBundles.Domain;
using MelveVo.Plugin.Misc.ProductBundles.Services;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Logging;
using Nop.Data;

namespace ProductBundles.Tests;

/// <summary>
/// Being in the "host" collection, these tests share the one host and database with the other test
/// classes, and xUnit does not run them in parallel.
/// </summary>
[Collection(HostCollection.Name)]
public class RecalculationTests(HostFixture host)
{
    [Fact]
    public async Task Stock_IsTheLeastComponentStockPerItem_AndComponentsWithoutStockDoNotLimit()
    {
        using var scope = host.Scope();
        var service = scope.Get<IProductBundleService>();
        var a = await scope.ProductAsync("Least A", 10m, 7);
        var b = await scope.ProductAsync("Least B", 5m, 20);
        // This component does not manage stock, so its stock of 0 must not limit the bundle.
        var free = await scope.ProductAsync("Least free", 1m, 0, product => product.ManageInventoryMethod = ManageInventoryMethod.DontManageStock);

        var limited = await scope.ProductAsync("Least bundle", 0m, 0);
        // Per item a gives 7 / 2 = 3 and b gives 20 / 1 = 20, and the free component is skipped,
        // so the bundle stock is the least, 3.
        var bundle = await scope.BundleAsync(limited, ProductBundlePriceMode.Automatic, 0m, (a, 2), (b, 1), (free, 5));
        Assert.Equal((3, ManageInventoryMethod.ManageStock), await StockAsync(scope, limited));
        // The limiting component reported is a, the one that gave the 3.
        Assert.Equal(a.Id, (await service.CalculateAsync(bundle)).LimitingComponentId);

        // A bundle whose only component does not manage stock takes that inventory method; only
        // the method is checked, not the stock of 12.
        var unlimited = await scope.ProductAsync("Least unlimited", 0m, 0, product => product.StockQuantity = 12);
        await scope.BundleAsync(unlimited, ProductBundlePriceMode.Automatic, 0m, (free, 1));
        Assert.Equal(ManageInventoryMethod.DontManageStock, (await StockAsync(scope, unlimited)).Method);

        // The free product is in both bundles; the ids are sorted because their order is not
        // asserted.
        Assert.Equal([limited.Id, unlimited.Id], (await service.GetProductsInBundle(free.Id)).Select(product => product.Id).Order());
        // Items come back in the order BundleAsync inserted them, which is also their DisplayOrder
        // 0, 1, 2.
        Assert.Equal([a.Id, b.Id, free.Id],
            (await ((ProductBundleService)service).GetProductBundleItemsAsync(bundle.Id)).Select(item => item.ComponentProductId));
    }

    [Fact]
    public async Task Stock_OfAComponentInSeveralWarehouses_IsTheirStockLessReservedSummed()
    {
        using var scope = host.Scope();
        // With several warehouses the product's own stock of 100 must be ignored in favour of the
        // warehouse rows.
        var a = await scope.ProductAsync("Warehouses A", 10m, 100, product => product.UseMultipleWarehouses = true);
        // Stock less reserved per warehouse is (10 − 2) + (5 − 1) = 12; divided by the 2 per
        // bundle this gives 6.
        foreach (var (warehouse, stock, reserved) in new[] { (1, 10, 2), (2, 5, 1) })
            await scope.Get<IRepository<ProductWarehouseInventory>>().InsertAsync(
                new ProductWarehouseInventory { ProductId = a.Id, WarehouseId = warehouse, StockQuantity = stock, ReservedQuantity = reserved });
        var product = await scope.ProductAsync("Warehouses bundle", 0m, 0);
        await scope.BundleAsync(product, ProductBundlePriceMode.Fixed, 0m, (a, 2));

        Assert.Equal((6, ManageInventoryMethod.ManageStock), await StockAsync(scope, product));
    }

    /// <summary>
    /// The sum is 10 × 2 + 5 × 1 = 25 and a 10% discount makes 22.50; the old price becomes 25 only
    /// when set to the sum, and fixed mode keeps the price of 40 and the old price of 1.
    /// </summary>
    [Theory]
    [InlineData(ProductBundlePriceMode.Automatic, true, 22.50, 25.00)]
    [InlineData(ProductBundlePriceMode.Automatic, false, 22.50, 1.00)]
    [InlineData(ProductBundlePriceMode.Fixed, true, 40.00, 1.00)]
    public async Task Price_InAutomaticModeIsTheSumLessTheDiscount_FixedModeLeavesIt(ProductBundlePriceMode mode, bool setOldPrice,
        double price, double oldPrice)
    {
        using var scope = host.Scope();
        var a = await scope.ProductAsync("Price A", 10m, 7);
        var b = await scope.ProductAsync("Price B", 5m, 20);
        var product = await scope.ProductAsync("Price bundle", 40m, 0, product => product.OldPrice = 1m);
        // The bundle is built by hand because BundleAsync always sets SetOldPriceToSum to true.
        var bundle = new ProductBundle { ProductId = product.Id, PriceModeId = (int)mode, DiscountPercent = 10m, SetOldPriceToSum = setOldPrice };
        var service = scope.Get<IProductBundleService>();
        await service.InsertBundleAsync(bundle);
        await service.InsertItemAsync(new ProductBundleItem { ProductBundleId = bundle.Id, ComponentProductId = a.Id, Quantity = 2 });
        await service.InsertItemAsync(new ProductBundleItem { ProductBundleId = bundle.Id, ComponentProductId = b.Id, Quantity = 1 });
        await service.RecalculateAsync(bundle);

        var saved = await scope.ReloadAsync(product);
        Assert.Equal(((decimal)price, (decimal)oldPrice), (saved.Price, saved.OldPrice));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Stock_IsZero_WhenAComponentIsDeletedOrManagedByAttributes(bool deleted)
    {
        using var scope = host.Scope();
        var a = await scope.ProductAsync("Gone A", 10m, 7);
        var b = await scope.ProductAsync("Gone B", 5m, 20);
        var product = await scope.ProductAsync("Gone bundle", 0m, 0);
        var bundle = await scope.BundleAsync(product, ProductBundlePriceMode.Automatic, 0m, (a, 1), (b, 1));
        // Before the change the stock is the least of 7 and 20, so 7.
        Assert.Equal(7, (await StockAsync(scope, product)).Stock);

        if (deleted)
            a.Deleted = true;
        else
            a.ManageInventoryMethod = ManageInventoryMethod.ManageStockByAttributes;
        // The component is saved first and the bundle recalculated after, so the recalculation
        // sees the deleted or by-attribute component.
        await scope.Get<IRepository<Product>>().UpdateAsync(a, false);
        await scope.Get<IProductBundleService>().RecalculateAsync(bundle);

        // Either case drops the bundle stock to 0 while the bundle keeps managing its stock.
        Assert.Equal((0, ManageInventoryMethod.ManageStock), await StockAsync(scope, product));
    }

    [Fact]
    public async Task LowStockActivity_IsAppliedBelowTheMinimumStock_AndUndoneAboveIt()
    {
        using var scope = host.Scope();
        var a = await scope.ProductAsync("Low A", 10m, 10);
        var product = await scope.ProductAsync("Low bundle", 0m, 0, product =>
        {
            product.MinStockQuantity = 2;
            product.LowStockActivity = LowStockActivity.DisableBuyButton;
        });
        var bundle = await scope.BundleAsync(product, ProductBundlePriceMode.Fixed, 0m, (a, 1));

        // Stock 1 is below the minimum of 2, so the buy button is disabled; stock 10 is above it
        // and the button is enabled again.
        await SetStockAndRecalculateAsync(scope, a, bundle, 1);
        Assert.True((await scope.ReloadAsync(product)).DisableBuyButton);
        await SetStockAndRecalculateAsync(scope, a, bundle, 10);
        Assert.False((await scope.ReloadAsync(product)).DisableBuyButton);
    }

    [Fact]
    public async Task BackInStock_NotifiesTheSubscribers_WhenTheStockComesBackFromZero()
    {
        using var scope = host.Scope();
        // The component starts at 0, so the bundle starts at 0 and the later stock of 4 counts as
        // coming back from zero.
        var a = await scope.ProductAsync("Back A", 10m, 0);
        var product = await scope.ProductAsync("Back bundle", 0m, 0, product => product.AllowBackInStockSubscriptions = true);
        var bundle = await scope.BundleAsync(product, ProductBundlePriceMode.Fixed, 0m, (a, 1));
        var subscriptions = scope.Get<IRepository<BackInStockSubscription>>();
        await subscriptions.InsertAsync(new BackInStockSubscription { ProductId = product.Id, CustomerId = 1, CreatedOnUtc = DateTime.UtcNow });

        await SetStockAndRecalculateAsync(scope, a, bundle, 4);

        // The subscription is removed once the subscriber is notified.
        Assert.Empty(await subscriptions.GetAllAsync(query => query.Where(item => item.ProductId == product.Id)));
        var text = $"Back in stock: product 'Back bundle' (ID {product.Id})";
        // Exactly one log entry for the notice of this bundle product must exist.
        Assert.Single(await scope.Get<IRepository<Log>>().GetAllAsync(query => query.Where(log => log.ShortMessage.StartsWith(text))));
    }

    /// <summary>
    /// Saves the component's new stock before recalculating, so the recalculation reads the new
    /// value from the database.
    /// </summary>
    private static async Task SetStockAndRecalculateAsync(TestScope scope, Product component, ProductBundle bundle, int stock)
    {
        component.StockQuantity = stock;
        await scope.Get<IRepository<Product>>().UpdateAsync(component, false);
        await scope.Get<IProductBundleService>().RecalculateAsync(bundle);
    }

    private static async Task<(int Stock, ManageInventoryMethod Method)> StockAsync(TestScope scope, Product product)
    {
        // Reloading reads the saved values, not those of the entity still held in memory.
        var saved = await scope.ReloadAsync(product);
        return (saved.StockQuantity, saved.ManageInventoryMethod);
    }
}
