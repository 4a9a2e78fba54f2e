/*
 * Holds the plugin's cache key for resolved theme paths, and a new CacheKey is built on each read
 * of the property.
 */
using Nop.Core.Caching;

namespace MelveVo.Plugin.Misc.ProductBundles.Infrastructure.Cache;

public static class ProductBundlesCacheKeys {
    public const string PluginPrefix = "MelveVo.ProductBundles.";
    public static CacheKey THEMES_PATH_CacheKey => new(PluginPrefix + "currentTheme.View");
}
