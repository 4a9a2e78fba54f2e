/*
 * Central constants for the product bundles plugin: schedule task identity and interval, resource
 * prefixes, attribute names, default multipack patterns, size and length limits, a cache key and
 * view paths. Every member is an expression-bodied static property, so each value is computed
 * again on every read rather than stored.
 */
namespace MelveVo.Plugin.Misc.ProductBundles;

public static class ProductBundlesDefaults
{
    public static string TaskName => "Product Bundles Refresh";
    /// <summary>
    /// Must match the full type name of ProductBundlesTask, because install and uninstall look the
    /// schedule task up by this string.
    /// </summary>
    public static string TaskType => "MelveVo.Plugin.Misc.ProductBundles.ProductBundlesTask";
    /// <summary>
    /// Used as the schedule task's Seconds at install, so the task runs every 600 seconds (ten
    /// minutes).
    /// </summary>
    public static int TaskSeconds => 600;

    /// <summary>
    /// Passed as the mask when locale resources are removed on uninstall.
    /// </summary>
    public static string ResourceMask => PluginLog.SystemName;

    public static string AdminResourcePrefix => $"Admin.{PluginLog.SystemName}";

    public static string PublicResourcePrefix => $"MelveVo.ProductBundles";

    public static string NumberOfItemsAttributeName => "numberofitems";

    public static string HidePanelAttributeName => "hidepanel";

    /// <summary>
    /// Copied into the settings at install; stored settings, not this value, are what a shop later
    /// edits.
    /// </summary>
    public static string DefaultMultipackNamePattern => "{N} {M}-Pack";

    public static string DefaultMultipackSkuPattern => "{SKU}-PK{M}";

    public static string DefaultProductPageWidgetZone => Nop.Web.Framework.Infrastructure.PublicWidgetZones.ProductDetailsOverviewBottom;

    public static int DefaultContentsPictureSize => 80;

    public static int MultipackMinQuantity => 2;

    public static int MultipackMaxQuantity => 9999;

    public static int MaxProductNameLength => 400;

    public static int MaxSkuLength => 400;

    public static decimal MaxDiscountPercent => 99.99m;

    public static int QueryChunkSize => 1000;

    public static int LockTimeoutSeconds => 5;

    /// <summary>
    /// Each read builds a new CacheKey instance with the same key string.
    /// </summary>
    public static Nop.Core.Caching.CacheKey ProductBundlesAllCacheKey => new("MelveVo.ProductBundles.all");

    public static class ViewPaths
    {
        public static string ControllerPath => "~/Plugins/MelveVo.Misc.ProductBundles/Admin/Views";

        public static string Configure => "Configure";
    }

    /// <summary>
    /// Each read returns a new list, so a caller that adds or removes zones changes only its own
    /// copy.
    /// </summary>
    public static IList<string> ProductPageWidgetZones =>
    [
        Nop.Web.Framework.Infrastructure.PublicWidgetZones.ProductDetailsTop,
        Nop.Web.Framework.Infrastructure.PublicWidgetZones.ProductDetailsAfterBreadcrumb,
        Nop.Web.Framework.Infrastructure.PublicWidgetZones.ProductDetailsBeforePictures,
        Nop.Web.Framework.Infrastructure.PublicWidgetZones.ProductDetailsAfterPictures,
        Nop.Web.Framework.Infrastructure.PublicWidgetZones.ProductDetailsOverviewTop,
        Nop.Web.Framework.Infrastructure.PublicWidgetZones.ProductDetailsInsideOverviewButtonsBefore,
        Nop.Web.Framework.Infrastructure.PublicWidgetZones.ProductDetailsInsideOverviewButtonsAfter,
        Nop.Web.Framework.Infrastructure.PublicWidgetZones.ProductDetailsOverviewBottom,
        Nop.Web.Framework.Infrastructure.PublicWidgetZones.ProductDetailsEssentialTop,
        Nop.Web.Framework.Infrastructure.PublicWidgetZones.ProductDetailsEssentialBottom,
        Nop.Web.Framework.Infrastructure.PublicWidgetZones.ProductDetailsBeforeCollateral,
        Nop.Web.Framework.Infrastructure.PublicWidgetZones.ProductDetailsBottom,
    ];
}
