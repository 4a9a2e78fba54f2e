using System.Linq;
using MelveVo.Plugin.Misc.ProductBundles.Domain;
using Nop.Core.Domain.Catalog;

namespace MelveVo.Plugin.Misc.ProductBundles.Services;

/// <summary>
/// Product bundle service implementation
/// </summary>
public partial class ProductBundleService : IProductBundleService
{
    /// <summary>
    /// Recalculates product stock based on the bundle composition.
    /// Deletes the bundle when the linked product no longer exists.
    /// </summary>
    /// <param name="bundle">The bundle instance.</param>
    /// <param name="items">Loaded bundle items, or <c>null</c> to load them on demand.</param>
    /// <param name="productInstance">Optional already-loaded product, saving one entity fetch.</param>
    /// <param name="isNewBundle">
    /// Pass <see langword="true"/> on the first recalc of a brand-new bundle; low stock
    /// activities and notifications are then skipped.
    /// </param>
    /// <returns><c>true</c> when the parent product was updated.</returns>
    public async Task<bool> RecalculateProductStockAsync(
        ProductBundle bundle,
        IList<ProductBundleItem> items = null,
        Product productInstance = null,
        bool isNewBundle = false)
    {
        ArgumentNullException.ThrowIfNull(bundle);

        // The product is being written by a recalculation already in progress:
        // calculating it again here would only repeat that work.
        if (BundleRecalculationContext.Current?.IsWriting(bundle.ProductId) == true)
            return false;

        var gate = _gates.GetOrAdd(bundle.Id, _ => new SemaphoreSlim(1, 1));

        // A timed-out wait goes on without the gate, so Release only runs when the gate was acquired.
        var acquired = await gate.WaitAsync(TimeSpan.FromSeconds(ProductBundlesDefaults.LockTimeoutSeconds));

        try
        {
            var calculation = items is null
                ? await CalculateAsync(bundle)
                : await CalculateBundleAsync(items, await LoadProductSnapshotsAsync(items.Select(item => item.ComponentProductId)), bundle);

            var product = productInstance ?? await _productRepository.GetByIdAsync(bundle.ProductId);

            // The bundle product is gone: the orphaned bundle record is deleted.
            if (product is null)
            {
                await DeleteBundleAsync(bundle);

                await LogAsync(
                    $"Bundle {bundle.Id} not found because product {bundle.ProductId} has been deleted. Bundle deleted.");

                return false;
            }

            // A soft-deleted product is not restocked here, but its bundle is kept.
            if (product.Deleted)
                return false;

            var previousStock = product.StockQuantity;
            var productChanged = false;

            var manageInventoryMethod = calculation.HasStockLimit ?
                ManageInventoryMethod.ManageStock :
                ManageInventoryMethod.DontManageStock;

            var preserveStock = product.ManageInventoryMethodId == (int)ManageInventoryMethod.ManageStock
                && manageInventoryMethod == ManageInventoryMethod.DontManageStock;

            if (product.ManageInventoryMethodId != (int)manageInventoryMethod)
            {
                product.ManageInventoryMethod = manageInventoryMethod;
                productChanged = true;
            }

            // Bundle stock is always managed directly, never through warehouse assignments.
            if (product.UseMultipleWarehouses)
            {
                product.UseMultipleWarehouses = false;
                productChanged = true;
            }

            if (calculation.HasStockLimit && product.StockQuantity != calculation.Stock)
            {
                product.StockQuantity = calculation.Stock;
                productChanged = true;
            }

            // Price is recalculated on every stock recalc, keeping it in step with the components.
            if (bundle.PriceModeId == (int)ProductBundlePriceMode.Automatic && calculation.PriceIsValid)
            {
                if (decimal.Round(product.Price, 4) != calculation.Price)
                {
                    product.Price = calculation.Price;
                    productChanged = true;
                }

                if (bundle.SetOldPriceToSum && decimal.Round(product.OldPrice, 4) != calculation.OldPrice)
                {
                    product.OldPrice = calculation.OldPrice;
                    productChanged = true;
                }
            }

            var stockQuantityChanged = calculation.HasStockLimit && product.StockQuantity != previousStock;

            // Crossing the minimum stock threshold applies the low stock activity; moving back
            // above it undoes the activity, publishing again only when the catalog setting asks for it.
            if (stockQuantityChanged && !isNewBundle)
            {
                var previouslyAtOrBelowThreshold = previousStock <= product.MinStockQuantity;
                var nowAtOrBelowThreshold = product.StockQuantity <= product.MinStockQuantity;

                if (previouslyAtOrBelowThreshold != nowAtOrBelowThreshold)
                {
                    switch (product.LowStockActivity)
                    {
                        case LowStockActivity.DisableBuyButton:
                            product.DisableBuyButton = nowAtOrBelowThreshold;
                            product.DisableWishlistButton = nowAtOrBelowThreshold;
                            break;
                        case LowStockActivity.Unpublish:
                            if (nowAtOrBelowThreshold || _catalogSettings.PublishBackProductWhenCancellingOrders)
                                product.Published = !nowAtOrBelowThreshold;
                            break;
                    }
                }
            }

            if (preserveStock
                && !isNewBundle
                && previousStock <= product.MinStockQuantity)
            {
                switch (product.LowStockActivity)
                {
                    case LowStockActivity.DisableBuyButton:
                        product.DisableBuyButton = false;
                        product.DisableWishlistButton = false;
                        break;
                    case LowStockActivity.Unpublish:
                    {
                        if (_catalogSettings.PublishBackProductWhenCancellingOrders)
                            product.Published = true;
                        break;
                    }
                }
            }

            if (!productChanged)
                return false;

            product.UpdatedOnUtc = DateTime.UtcNow;

            var writeToken = BundleRecalculationContext.BeginWrite(product.Id);
            try
            {
                await _productService.UpdateProductAsync(product);
            }
            finally
            {
                BundleRecalculationContext.EndWrite(product.Id, writeToken);
            }

            if (stockQuantityChanged)
            {
                await _productService.AddStockQuantityHistoryEntryAsync(
                    product,
                    product.StockQuantity - previousStock,
                    product.StockQuantity,
                    product.WarehouseId,
                    await _localizationService.GetResourceAsync("Plugins.MelveVo.ProductBundles.Info.BundleRestock"));
            }

            // The bundle came back in stock: tell its subscribers.
            if (!isNewBundle
                && previousStock <= 0
                && product.StockQuantity > 0
                && product.ManageInventoryMethod == ManageInventoryMethod.ManageStock
                && product.BackorderMode == BackorderMode.NoBackorders
                && product.AllowBackInStockSubscriptions
                && product.Published
                && !product.Deleted)
            {
                try
                {
                    await _backInStockSubscriptionService.SendNotificationsToSubscribersAsync(product);
                }
                catch (Exception exc)
                {
                    await _logger.ErrorAsync(
                        $"Back-in-stock notifications for bundle {product.Id} failed: {exc.Message}",
                        exc);
                }
            }

            // Warn the admin when the stock drops below the configured notify quantity.
            if (!isNewBundle
                && stockQuantityChanged
                && product.StockQuantity < previousStock
                && product.ManageInventoryMethod == ManageInventoryMethod.ManageStock
                && product.StockQuantity < product.NotifyAdminForQuantityBelow)
            {
                await SendQuantityBelowNotificationsAsync(product);
            }

            await LogAsync(
                $"Bundle {bundle.Id}: product {product.Id} ({product.Sku}) stock changed from {previousStock} to {product.StockQuantity}, " +
                $"price {product.Price} (was {product.OldPrice}).");

            return true;
        }
        finally
        {
            if (acquired)
                gate.Release();
        }
    }
}
