/*
 * Declares the asynchronous contract for product bundles: reading and paged search, inserting,
 * updating and deleting bundles and their items, validating bundle and component products,
 * recalculating, and formatting contents per language. Every member returns a Task, so callers
 * await each call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.ProductBundles.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;

namespace MelveVo.Plugin.Misc.ProductBundles.Services;

/// <summary>
/// Provides CRUD, validation and calculation services for
/// <see cref="ProductBundle"/> aggregates and their
/// <see cref="ProductBundleItem"/> children.
/// </summary>
public partial interface IProductBundleService
{
    #region Read

    Task<IList<ProductBundle>> GetAllBundlesAsync();
    Task<ProductBundle> GetBundleByIdAsync(int bundleId);
    Task<ProductBundle> GetBundleByProductIdAsync(int productId);
    Task<IList<ProductBundle>> GetBundlesByComponentIdAsync(int componentProductId);
    Task<IList<ProductBundleItem>> GetItemsAsync(int bundleId);
    Task<ProductBundleItem> GetItemByIdAsync(int itemId);
    Task<bool> IsBundleOrComponentAsync(int productId);
    /// <summary>
    /// The name and sku filters are passed together with a page index and page size, and the result
    /// is an IPagedList rather than a plain list.
    /// </summary>
    Task<IPagedList<ProductBundle>> SearchBundlesAsync(string name, string sku, int pageIndex, int pageSize);

    #endregion

    #region Write

    Task InsertBundleAsync(ProductBundle bundle);
    Task UpdateBundleAsync(ProductBundle bundle);
    Task DeleteBundleAsync(ProductBundle bundle);
    Task InsertItemAsync(ProductBundleItem item);
    Task UpdateItemAsync(ProductBundleItem item);
    Task DeleteItemAsync(ProductBundleItem item);

    #endregion

    #region Validation

    Task<string> ValidateBundleProductAsync(Product product);
    Task<string> ValidateComponentAsync(ProductBundle bundle, Product component);

    #endregion

    #region Calculation

    Task<BundleCalculation> CalculateAsync(ProductBundle bundle);
    /// <summary>
    /// productInstance defaults to null and isNewBundle to false, so callers may pass only the
    /// bundle.
    /// </summary>
    Task<bool> RecalculateAsync(ProductBundle bundle, Product productInstance = null, bool isNewBundle = false);
    Task<int> RecalculateByProductIdsAsync(ICollection<int> productIds, Product updatedInstance = null);
    /// <summary>
    /// The result is a named tuple, so one call reports both the checked and updated counts.
    /// </summary>
    Task<(int processedCount, int updatedCount)> RecalculateAllAsync();

    #endregion

    #region Formatting

    Task<string> FormatContentsAsync(ProductBundle bundle, int languageId);

    #endregion
}
