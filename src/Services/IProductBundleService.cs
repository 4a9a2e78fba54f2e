/*
 * Declares the asynchronous contract for creating, updating, looking up, listing, searching and
 * deleting product bundles and their bundle items, and for fetching catalog products by a single
 * product id; every member returns a Task.
 */
using MelveVo.Plugin.Misc.ProductBundles.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Core;

namespace MelveVo.Plugin.Misc.ProductBundles.Services;

public partial interface IProductBundleService
{
    #region Common

    Task InsertProductBundleAsync(ProductBundle productBundle);
    Task InsertProductBundleItemAsync(ProductBundleItem productBundleItem);

    Task UpdateProductBundleAsync(ProductBundle productBundle);
    Task UpdateProductBundleItemAsync(ProductBundleItem productBundleItem);

    Task<ProductBundle> GetProductBundleByIdAsync(int productBundleId);
    /// <summary>
    /// An item is addressed by the pair of a bundle id and a product id rather than by its own id.
    /// </summary>
    Task<ProductBundleItem> GetProductBundleItemByIdAsync(int productBundleId, int productId);

    Task<IList<ProductBundle>> GetAllProductBundleAsync();
    /// <summary>
    /// With the default page size of int.MaxValue, one page holds every bundle unless the caller
    /// passes a smaller size.
    /// </summary>
    Task<IPagedList<ProductBundle>> GetAllProductBundleAsync(int pageIndex = 0, int pageSize = int.MaxValue);
    Task<IPagedList<ProductBundle>> SearchProductBundles(string name = "", string sku = "", int pageIndex = 0, int pageSize = int.MaxValue, bool showHidden = false);

    Task<IList<ProductBundleItem>> GetProductBundleItemsByProductBundleIdAsync(int productBundleId);

    Task DeleteProductBundleAsync(ProductBundle productBundle);
    Task DeleteProductBundlesAsync(IList<ProductBundle> productBundles);

    Task DeleteProductBundleItemAsync(ProductBundleItem productBundleItem);

    Task<IList<Product>> GetProductsInBundle(int productId);

    #endregion
}
