/*
 * Recalculates every bundle in ascending id order. All bundle items are loaded once and grouped
 * per bundle, sorted by DisplayOrder and then by Id. Product snapshots for all parent and
 * component products come from a single LoadProductSnapshotsAsync call. For each bundle, a missing
 * or deleted parent removes the bundle. Otherwise RecalculateProductStockAsync is called only when
 * NeedsUpdate reports a difference. An exception in one bundle is logged and the loop moves on to
 * the next. The method returns how many bundles were visited and how many parent products were
 * written.
 */
using Nop.Core;
using Nop.Services.Catalog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.ProductBundles.Domain;
using System.Linq;

namespace MelveVo.Plugin.Misc.ProductBundles.Services;

public partial class ProductBundleService : IProductBundleService
{
    public virtual async Task<(int processedCount, int updatedCount)> RecalculateAllAsync()
    {
        var bundles = await _productBundleRepository.Table.OrderBy(bundle => bundle.Id).ToListAsync();
        if (!bundles.Any())
            return (0, 0);

        var bundleItems = await _productBundleItemRepository.Table.ToListAsync();
        var itemsByBundleId = bundleItems
            .GroupBy(item => item.ProductBundleId)
            .ToDictionary(group => group.Key, group => (IList<ProductBundleItem>)group.OrderBy(item => item.DisplayOrder).ThenBy(item => item.Id).ToList());

        // The list may repeat ids, for example a component shared by two bundles.
        // LoadProductSnapshotsAsync drops duplicates and ids of zero or below.
        var productIds = bundles.Select(bundle => bundle.ProductId)
            .Concat(bundleItems.Select(item => item.ComponentProductId));

        var snapshots = await LoadProductSnapshotsAsync(productIds);
        var processedCount = 0;
        var updatedCount = 0;

        foreach (var bundle in bundles)
        {
            // The count includes bundles that are later deleted, skipped or failing.
            processedCount++;

            try
            {
                // A parent with no snapshot, or one flagged Deleted, removes the bundle here.
                // RecalculateProductStockAsync, by contrast, keeps the bundle of a soft-deleted
                // product.
                if (!snapshots.TryGetValue(bundle.ProductId, out var parent) || parent.Deleted)
                {
                    await DeleteBundleAsync(bundle);
                    await _logger.InformationAsync($"Fixed bundle {bundle.Id} cleared for product id {bundle.ProductId} because product is missing or deleted.");
                    continue;
                }

                // A bundle without items falls back to an empty list, so CalculateBundleAsync
                // still runs for it.
                if (!itemsByBundleId.TryGetValue(bundle.Id, out var items))
                    items = new List<ProductBundleItem>();

                var calculation = await CalculateBundleAsync(items, snapshots, bundle);
                if (!NeedsUpdate(bundle, parent, calculation))
                    continue;

                // The grouped items are passed in so they are not loaded again, although the
                // component snapshots and the product are fetched again inside. The update counts
                // only when that method reports that the product was written.
                if (await RecalculateProductStockAsync(bundle, items, null, false))
                    updatedCount++;
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync($"Fixed bundle recalc failed for bundle id {bundle.Id} parent product {bundle.ProductId}: {ex.Message}", ex);
            }
        }

        return (processedCount, updatedCount);
    }
}
