using MelveVo.Plugin.Misc.ProductBundles.Domain;
using Nop.Services.Caching;

namespace MelveVo.Plugin.Misc.ProductBundles.Services.Caching;

/// <summary>
/// Represents the cache event consumer for ProductBundle.
/// Clears relevant cached data when a ProductBundle is changed.
/// </summary>
public class ProductBundleCacheEventConsumer : CacheEventConsumer<ProductBundle>
{
}
