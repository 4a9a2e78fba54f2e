/*
 * Wraps the bundle and bundle-item repositories for insert, update, delete and lookup. It also
 * joins bundles to catalog products for search and for reverse lookup, and sends low-stock
 * notifications. The repositories, logger and localization settings are fields shared with the
 * class's other parts. The two GetAllProductBundleAsync overloads read through the all-bundles
 * cache key, while the search and item lookups build LINQ queries on the tables directly.
 */
using MelveVo.Plugin.Misc.ProductBundles.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Vendors;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Vendors;

namespace MelveVo.Plugin.Misc.ProductBundles.Services;

public partial class ProductBundleService : IProductBundleService
{
    #region Common

    public async Task InsertProductBundleAsync(ProductBundle productBundle)
    {
        await _productBundleRepository.InsertAsync(productBundle);
    }
    public async Task UpdateProductBundleAsync(ProductBundle productBundle)
    {
        await _productBundleRepository.UpdateAsync(productBundle);
    }
    public async Task<ProductBundle> GetProductBundleByIdAsync(int productBundleId)
    {
        return await _productBundleRepository.GetByIdAsync(productBundleId, cache => default);
    }
    public async Task<IList<ProductBundle>> GetAllProductBundleAsync()
    {
        // Results are cached under the all-bundles key, and the paged overload below uses the same
        // key, so both read the same cached list.
        var query = await _productBundleRepository.GetAllAsync(query => query, getCacheKey: cache => cache.PrepareKey(ProductBundlesDefaults.ProductBundlesAllCacheKey));
        return query.ToList();
    }
    public async Task<IPagedList<ProductBundle>> GetAllProductBundleAsync(int pageIndex = 0, int pageSize = int.MaxValue)
    {
        var query = await _productBundleRepository.GetAllAsync(query => query, getCacheKey: cache => cache.PrepareKey(ProductBundlesDefaults.ProductBundlesAllCacheKey));
        // Paging happens in memory over the full list: pageIndex 2 with pageSize 10 returns
        // bundles 21 to 30, and the default size returns all of them on one page.
        return query.ToPagedList(pageIndex, pageSize);
    }
    public async Task<IPagedList<ProductBundle>> SearchProductBundles(string name = "",
        string sku = "",
        int pageIndex = 0,
        int pageSize = int.MaxValue,
        bool showHidden = false)
    {
        // The inner join drops bundles that have no product row, and the Where drops bundles whose
        // product is flagged deleted.
        var query = (from bundle in _productBundleRepository.Table
            join product in _productRepository.Table on bundle.ProductId equals product.Id
            select new { bundle, product })
            .Where(x => !x.product.Deleted)
            .Select(x => new
            {
                x.bundle,
                x.product
            });

        if (!string.IsNullOrWhiteSpace(name))
        {
            // Filters are trimmed and matched as substrings; a null, empty or whitespace filter
            // adds no condition.
            var nameValue = name.Trim();
            query = query.Where(x => x.product.Name.Contains(nameValue));
        }

        if (!string.IsNullOrWhiteSpace(sku))
        {
            var skuValue = sku.Trim();
            query = query.Where(x => x.product.Sku.Contains(skuValue));
        }

        // Bundle id breaks ties between equal product names, so the pages stay in a stable order.
        query = query
            .OrderBy(x => x.product.Name)
            .ThenBy(x => x.bundle.Id);

        return await query.Select(x => x.bundle).ToPagedListAsync(pageIndex, pageSize);
    }
    public async Task<ProductBundleItem> GetProductBundleItemByIdAsync(int productBundleId, int productId)
    {
        // Matches on the pair of bundle and component product, not on an item id, and returns null
        // when that component is not in the bundle.
        return await _productBundleItemRepository.Table.Where(x => x.ProductBundleId == productBundleId && x.ComponentProductId == productId).FirstOrDefaultAsync();
    }


    public async Task<IList<ProductBundleItem>> GetProductBundleItemsByProductBundleIdAsync(int productBundleId)
    {
        // Sorted by component product id, not by display order.
        var query = from u in _productBundleItemRepository.Table
                    orderby u.ComponentProductId
                    where u.ProductBundleId == productBundleId
                    select u;

        return await query.ToListAsync();

    }

    public async Task DeleteProductBundleAsync(ProductBundle productBundle)
    {
        await _productBundleRepository.DeleteAsync(productBundle);
    }
    public async Task DeleteProductBundlesAsync(IList<ProductBundle> productBundles)
    {
        // Each bundle is deleted with its own call, and a null list throws.
        foreach (var productBundle in productBundles)
        {
            await _productBundleRepository.DeleteAsync(productBundle);
        }
    }

    public async Task<IList<Product>> GetProductsInBundle(int productId)
    {
        // Reverse lookup that returns the bundle products using productId as a component, leaving
        // out deleted ones.
        var query = from pbi in _productBundleItemRepository.Table
                    join bundle in _productBundleRepository.Table on pbi.ProductBundleId equals bundle.Id
                    join product in _productRepository.Table on bundle.ProductId equals product.Id
                    where pbi.ComponentProductId == productId && !product.Deleted
                    select product;

        return await query.ToListAsync();
    }

    private async Task SendQuantityBelowNotificationsAsync(Product product)
    {
        try
        {
            var workflowMessageService = EngineContext.Current.Resolve<IWorkflowMessageService>();
            // Both messages are sent in the default admin language.
            var languageId = _localizationSettings.DefaultAdminLanguageId;
            await workflowMessageService.SendQuantityBelowStoreOwnerNotificationAsync(product, languageId);

            // VendorId 0 means the product has no vendor, so only the store owner is notified.
            if (product.VendorId == 0)
                return;

            var vendorService = EngineContext.Current.Resolve<IVendorService>();
            var vendor = await vendorService.GetVendorByIdAsync(product.VendorId);
            if (vendor is not null)
                await workflowMessageService.SendQuantityBelowVendorNotificationAsync(product, vendor, languageId);
        }
        catch (Exception exc)
        {
            // A failure in either message is logged and not rethrown, so the caller carries on.
            await _logger.ErrorAsync($"ProductBundleService.SendQuantityBelowNotificationsAsync({product.Id}) failed: {exc.Message}", exc);
        }
    }
    #endregion
}
