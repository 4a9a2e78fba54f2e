using MelveVo.Plugin.Misc.ProductBundles.Domain;
using Nop.Services.Caching;

namespace MelveVo.Plugin.Misc.ProductBundles.Services.Caching;

/// <summary>
/// Represents the cache event consumer for ProductBundleItem.
/// Clears relevant cached data when a ProductBundleItem is changed.
/// </summary>
public class ProductBundleItemCacheEventConsumer : CacheEventConsumer<ProductBundleItem>
{
}
