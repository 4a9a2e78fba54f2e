/*
 * Reads every product bundle and every bundle item from the repositories, indexes them through
 * BundleLookup, and copies its six collections into a LookupSnapshot. The six collections are the
 * bundles, bundles by id and by product id, items by id and by bundle id, and bundle ids by
 * component product id. TryLoadDataAsync is the guarded entry point. Any exception from loading
 * goes to the debug log, and also to the error log unless it is a missing-table error. The
 * exception then becomes a null snapshot, so callers of TryLoadDataAsync must handle null.
 */
using MelveVo.Plugin.Misc.ProductBundles.Domain;
using MelveVo.Plugin.Misc.ProductBundles.Models;
using MelveVo.Plugin.Misc.ProductBundles.Factories;
using MelveVo.Plugin.Misc.ProductBundles.Services.Caching;
using Nop.Core;
using Nop.Services.Logging;

namespace MelveVo.Plugin.Misc.ProductBundles.Services;

/// <summary>
/// Provides methods related to 'ProductBundleService' functionality.
/// </summary>
public partial class ProductBundleService : IProductBundleService
{
    // Loads the bundle data; failures are logged and yield null
    private async Task<LookupSnapshot> TryLoadDataAsync()
    {
        LookupSnapshot result;

        try
        {
            result = await LoadDataAsync();
        }
        catch (Exception ex)
        {
            await LogAsync(ex.Message);
            // A missing table is recorded only in the debug log, which LogAsync writes only while
            // showDebugInfo is on. Every other failure also reaches the error log.
            if (!IsNoSuchTableException(ex))
            {
                // If writing to the error log itself throws, that exception is swallowed, so the
                // method still returns null rather than throwing from its catch block.
                try
                {
                    await _logger.ErrorAsync(ex.Message, ex, null);
                }
                catch
                {
                    // Ignore errors here
                }
            }
            result = null;
        }
        
        return result;
    }

    // Loads every bundle and bundle item into the lookup the service reads from
    private async Task<LookupSnapshot> LoadDataAsync()
    {
        // Both queries pass the query through unchanged, so all rows of both tables are loaded.
        // They are read one after the other, bundles first.
        var lookup = new BundleLookup(await _productBundleRepository.GetAllAsync(query => query),
            await _productBundleItemRepository.GetAllAsync(query => query));

        return new LookupSnapshot(lookup.Bundles, lookup.BundlesById, lookup.BundlesByProductId,
            lookup.ItemsById, lookup.ItemsByBundleId, lookup.BundleIdsByComponentProductId);
    }

    private sealed partial class BundleLookup
    {
        private readonly IList<ProductBundle> _bundles;
        private readonly Dictionary<int, ProductBundle> _bundlesById;
        private readonly Dictionary<int, ProductBundle> _bundlesByProductId;
        private readonly Dictionary<int, ProductBundleItem> _itemsById;
        private readonly Dictionary<int, IList<ProductBundleItem>> _itemsByBundleId;
        private readonly Dictionary<int, IList<int>> _bundleIdsByComponentProductId;
    }
}
