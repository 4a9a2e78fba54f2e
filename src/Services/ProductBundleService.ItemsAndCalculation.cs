using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Stores;
using MelveVo.Plugin.Misc.ProductBundles.Domain;

namespace MelveVo.Plugin.Misc.ProductBundles.Services;

/// <summary>
/// Core product bundle service — CRUD for bundles and bundle items
/// </summary>
public partial class ProductBundleService : IProductBundleService
{
    #region Nested classes

    /// <summary>
    /// In-memory lookup over loaded bundles and their items
    /// </summary>
    private sealed partial class BundleLookup
    {
        public BundleLookup(IList<ProductBundle> bundles, IList<ProductBundleItem> items)
        {
            _bundles = bundles;
            _bundlesById = bundles.ToDictionary(bundle => bundle.Id);

            _bundlesByProductId = new Dictionary<int, ProductBundle>();
            foreach (var bundle in bundles)
                BundlesByProductId.TryAdd(bundle.ProductId, bundle);

            _itemsById = items.ToDictionary(item => item.Id);

            _itemsByBundleId = items.Where(item => BundlesById.ContainsKey(item.ProductBundleId))
                .GroupBy(item => item.ProductBundleId)
                .ToDictionary(group => group.Key,
                    group => group.OrderBy(item => item.DisplayOrder).ThenBy(item => item.Id).ToList() as IList<ProductBundleItem>);

            _bundleIdsByComponentProductId = items.Where(item => BundlesById.ContainsKey(item.ProductBundleId))
                .GroupBy(item => item.ComponentProductId)
                .ToDictionary(group => group.Key,
                    group => group.Select(item => item.ProductBundleId).Distinct().ToList() as IList<int>);
        }

        public IList<ProductBundle> Bundles => _bundles;

        public Dictionary<int, ProductBundle> BundlesById => _bundlesById;

        public Dictionary<int, ProductBundle> BundlesByProductId => _bundlesByProductId;

        public Dictionary<int, ProductBundleItem> ItemsById => _itemsById;

        public Dictionary<int, IList<ProductBundleItem>> ItemsByBundleId => _itemsByBundleId;

        public Dictionary<int, IList<int>> BundleIdsByComponentProductId => _bundleIdsByComponentProductId;
    }

    #endregion

    #region Bundle item CRUD

    /// <summary>
    /// Gets a product bundle item
    /// </summary>
    /// <param name="productBundleItemId">Product bundle item identifier</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task<ProductBundleItem?> GetProductBundleItemByIdAsync(int productBundleItemId)
    {
        if (productBundleItemId <= 0)
            return null;

        return await _productBundleItemRepository.GetByIdAsync(productBundleItemId);
    }

    /// <summary>
    /// Gets all product bundle items (without pagination)
    /// </summary>
    /// <param name="productBundleId">The product bundle identifier; pass null to get all items</param>
    /// <param name="showHidden">A values indicating whether to show hidden records</param>
    /// <returns>Product bundle items list</returns>
    public async Task<IList<ProductBundleItem>> GetProductBundleItemsAsync(int? productBundleId = null, bool showHidden = false)
    {
        return await _productBundleItemRepository.GetAllAsync(query =>
        {
            return query.Where(item => !productBundleId.HasValue || item.ProductBundleId == productBundleId.Value)
                .OrderBy(item => item.Id);
        });
    }

    /// <summary>
    /// Gets bundle items grouped by bundle id, ordered as the bundle edit page displays them
    /// </summary>
    /// <param name="productBundleIds">Bundle identifiers</param>
    /// <param name="showHidden">A values indicating whether to show hidden records</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task<IDictionary<int, IList<ProductBundleItem>>> GetProductBundleItemsGroupedByBundleAsync(
        IEnumerable<int> productBundleIds,
        bool showHidden = false)
    {
        var distinctIds = productBundleIds?.Where(id => id > 0).Distinct().ToList();
        if (distinctIds is null || distinctIds.Count == 0)
            return new Dictionary<int, IList<ProductBundleItem>>();

        var items = await _productBundleItemRepository.Table
            .Where(item => distinctIds.Contains(item.ProductBundleId))
            .OrderBy(item => item.DisplayOrder)
            .ThenBy(item => item.Id)
            .ToListAsync();

        return items.GroupBy(item => item.ProductBundleId)
            .ToDictionary(group => group.Key, group => group.ToList() as IList<ProductBundleItem>);
    }

    /// <summary>
    /// Inserts a product bundle item
    /// </summary>
    /// <param name="productBundleItem">Product bundle item</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task InsertProductBundleItemAsync(ProductBundleItem productBundleItem)
    {
        if (productBundleItem is null)
            throw new ArgumentNullException(nameof(productBundleItem));

        await _productBundleItemRepository.InsertAsync(productBundleItem);
    }

    /// <summary>
    /// Updates a product bundle item
    /// </summary>
    /// <param name="productBundleItem">Product bundle item</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task UpdateProductBundleItemAsync(ProductBundleItem productBundleItem)
    {
        if (productBundleItem is null)
            throw new ArgumentNullException(nameof(productBundleItem));

        await _productBundleItemRepository.UpdateAsync(productBundleItem);
    }

    /// <summary>
    /// Deletes a product bundle item
    /// </summary>
    /// <param name="productBundleItem">Product bundle item</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task DeleteProductBundleItemAsync(ProductBundleItem productBundleItem)
    {
        if (productBundleItem is null)
            throw new ArgumentNullException(nameof(productBundleItem));

        await _productBundleItemRepository.DeleteAsync(productBundleItem, false);
    }

    #endregion

    #region Calculations

    /// <summary>
    /// Retrieves components and total price of the bundle
    /// </summary>
    /// <param name="items">Bundle items</param>
    /// <param name="snapshots">Snapshots of the bundle components, keyed by product id</param>
    /// <param name="bundle">Bundle data — discount percent and the price-display settings</param>
    public virtual async Task<BundleCalculation> CalculateBundleAsync(
        IList<ProductBundleItem> items,
        IDictionary<int, ComponentSnapshot> snapshots,
        ProductBundle bundle)
    {
        var calculation = new BundleCalculation();

        var compositeLimit = int.MaxValue;
        var hasStockLimit = false;
        var unavailableLimit = false;
        var priceIsValid = items.Any();
        var summaryPrice = decimal.Zero;

        foreach (var item in items)
        {
            snapshots.TryGetValue(item.ComponentProductId, out var snapshot);

            var quantity = Math.Max(item.Quantity, 1);

            var componentInfo = new BundleComponentInfo
            {
                ItemId = item.Id,
                ProductId = item.ComponentProductId,
                Quantity = item.Quantity,
                DisplayOrder = item.DisplayOrder,
                Name = snapshot?.Name ?? $"[product #{item.ComponentProductId}]",
                Sku = snapshot?.Sku,
                Price = snapshot?.Price ?? decimal.Zero
            };

            calculation.Components.Add(componentInfo);

            if (snapshot == null || snapshot.Deleted)
            {
                componentInfo.Deleted = true;
                unavailableLimit = true;
                priceIsValid = false;

                continue;
            }

            componentInfo.Unpublished = !snapshot.Published;
            componentInfo.MultipleWarehouses = snapshot.UseMultipleWarehouses && snapshot.ManageInventoryMethodId == (int)ManageInventoryMethod.ManageStock;
            componentInfo.Available = snapshot.TotalStock;

            summaryPrice += snapshot.Price * quantity;

            if (snapshot.ManageInventoryMethodId == (int)ManageInventoryMethod.ManageStockByAttributes)
            {
                componentInfo.ByAttributes = true;
                componentInfo.EnoughFor = 0;
                unavailableLimit = true;

                continue;
            }

            if (snapshot.ManageInventoryMethodId == (int)ManageInventoryMethod.DontManageStock)
            {
                componentInfo.NoLimit = true;

                continue;
            }

            var enoughFor = Math.Max(snapshot.TotalStock, 0) / quantity;
            componentInfo.EnoughFor = enoughFor;

            hasStockLimit = true;

            if (enoughFor < compositeLimit)
            {
                compositeLimit = enoughFor;
                calculation.LimitingComponentId = snapshot.Id;
            }
        }

        if (!items.Any() || unavailableLimit)
        {
            calculation.HasStockLimit = true;
            calculation.Stock = 0;

            if (unavailableLimit)
            {
                calculation.LimitingComponentId = 0;
            }
        }
        else
        {
            calculation.HasStockLimit = hasStockLimit;
            calculation.Stock = hasStockLimit ? compositeLimit : 0;
        }

        calculation.PriceIsValid = priceIsValid;

        if (priceIsValid)
        {
            var discount = Math.Min(Math.Max(bundle.DiscountPercent, decimal.Zero), ProductBundlesDefaults.MaxDiscountPercent);

            calculation.ComponentsSum = await _priceCalculationService.RoundPriceAsync(summaryPrice);

            calculation.Price = await _priceCalculationService.RoundPriceAsync(summaryPrice * (decimal.One - discount / 100));
            calculation.OldPrice = bundle.SetOldPriceToSum && discount > decimal.Zero && calculation.ComponentsSum > calculation.Price
                ? calculation.ComponentsSum
                : decimal.Zero;
        }

        return calculation;
    }
    #endregion
}
