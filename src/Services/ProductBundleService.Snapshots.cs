/*
 * Builds a dictionary of ComponentSnapshot keyed by product id. It reads product columns in chunks
 * of QueryChunkSize ids and sets TotalStock for each product. TotalStock is the product's
 * StockQuantity, but for multi-warehouse products it is the sum over warehouse rows of stock minus
 * reserved quantity. Ids with no product row are simply absent from the result, and callers treat
 * absence as a missing product. LogAsync writes debug messages only while the showDebugInfo
 * setting is on.
 */
using System.Security.Cryptography;
using MelveVo.Plugin.Misc.ProductBundles.Domain;
using MelveVo.Plugin.Misc.ProductBundles.Infrastructure;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Services.Catalog;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Security;

namespace MelveVo.Plugin.Misc.ProductBundles.Services;

public partial class ProductBundleService : IProductBundleService
{
    private async Task<Dictionary<int, ComponentSnapshot>> LoadProductSnapshotsAsync(IEnumerable<int> productIds)
    {
        var snapshots = new Dictionary<int, ComponentSnapshot>();
        // Example: ids [5, 5, 0, 7] become [5, 7], so each product is queried once and
        // non-positive ids never reach the database.
        var ids = productIds.Where(id => id > 0).Distinct().ToList();
        // Chunking keeps each Contains list, which becomes an SQL IN list, at most QueryChunkSize
        // ids long.
        foreach (var chunk in ids.Chunk(ProductBundlesDefaults.QueryChunkSize))
        {
            var chunkIds = chunk.ToList();
            var products = await _productRepository.Table
                .Where(product => chunkIds.Contains(product.Id))
                .Select(product => new ComponentSnapshot
                {
                    Id = product.Id,
                    Name = product.Name,
                    Sku = product.Sku,
                    Deleted = product.Deleted,
                    Published = product.Published,
                    ManageInventoryMethodId = product.ManageInventoryMethodId,
                    UseMultipleWarehouses = product.UseMultipleWarehouses,
                    StockQuantity = product.StockQuantity,
                    Price = product.Price,
                    OldPrice = product.OldPrice
                })
                .ToListAsync();

            foreach (var snapshot in products)
            {
                snapshot.TotalStock = snapshot.StockQuantity;
                snapshots[snapshot.Id] = snapshot;
            }
        }

        var multiWarehouseProductIds = snapshots.Values
            .Where(snapshot => snapshot.UseMultipleWarehouses)
            .Select(snapshot => snapshot.Id)
            .ToList();
        // Multi-warehouse totals are reset to zero before the warehouse query. A product with no
        // warehouse rows therefore ends with TotalStock 0, not its product-level StockQuantity.
        foreach (var snapshot in snapshots.Values.Where(snapshot => snapshot.UseMultipleWarehouses))
            snapshot.TotalStock = 0;

        foreach (var chunk in multiWarehouseProductIds.Chunk(ProductBundlesDefaults.QueryChunkSize))
        {
            var chunkIds = chunk.ToList();
            var totals = await _productWarehouseInventoryRepository.Table
                .Where(inventory => chunkIds.Contains(inventory.ProductId))
                .GroupBy(inventory => inventory.ProductId)
                .Select(group => new WarehouseStockTotal
                {
                    ProductId = group.Key,
                    Total = group.Sum(inventory => inventory.StockQuantity - inventory.ReservedQuantity)
                })
                .ToListAsync();
            foreach (var total in totals)
                if (snapshots.TryGetValue(total.ProductId, out var snapshot))
                    snapshot.TotalStock = total.Total;
        }

        return snapshots;
    }

    private async Task LogAsync(string message)
    {
        if (!_settings.showDebugInfo)
            return;

        await _zendatraLogger.LogMessageAsync(message);
    }
}
