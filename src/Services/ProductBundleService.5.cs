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
    public async Task<(int processedCount, int updatedCount)> RecalculateAllFixedPriceBundlesAsync()
    {
        var bundles = await productBundleRepository.Table.OrderBy(bundle => bundle.Id).ToListAsync();
        if (!bundles.Any())
            return (0, 0);

        var bundleItems = await productBundleItemRepository.Table.ToListAsync();
        var itemsByBundleId = bundleItems
            .GroupBy(item => item.ProductBundleId)
            .ToDictionary(group => group.Key, group => (IList<ProductBundleItem>)group.OrderBy(item => item.DisplayOrder).ThenBy(item => item.Id).ToList());

        var productIds = bundles.Select(bundle => bundle.ProductId)
            .Concat(bundleItems.Select(item => item.ComponentProductId));

        var snapshots = await BuildComponentSnapshotsAsync(productIds);
        var processedCount = 0;
        var updatedCount = 0;

        foreach (var bundle in bundles)
        {
            processedCount++;

            try
            {
                if (!snapshots.TryGetValue(bundle.ProductId, out var parent) || parent.Deleted)
                {
                    await DeleteBundleAsync(bundle);
                    await logger.InformationAsync($"Fixed bundle {bundle.Id} cleared for product id {bundle.ProductId} because product is missing or deleted.");
                    continue;
                }

                if (!itemsByBundleId.TryGetValue(bundle.Id, out var items))
                    items = new List<ProductBundleItem>();

                var calculation = await CalculateBundleAsync(bundle, items, snapshots);
                if (!ApplyCalculationToBundle(bundle, parent, calculation))
                    continue;

                if (await UpdateBundleAsync(bundle, null, false, items))
                    updatedCount++;
            }
            catch (Exception ex)
            {
                await logger.ErrorAsync($"Fixed bundle recalc failed for bundle id {bundle.Id} parent product {bundle.ProductId}: {ex.Message}", ex);
            }
        }

        return (processedCount, updatedCount);
    }
}
