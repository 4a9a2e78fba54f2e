/*
 * Fixed system names for the plugin's admin sidebar entries, nested by dotted suffix under one
 * base name; each property returns a constant string.
 */
namespace MelveVo.Plugin.Misc.ProductBundles;

/// <summary>
/// System names of the plugin's admin menu items
/// </summary>
public static class PluginDefaults
{
    /// <summary>
    /// Root segment that the other names begin with.
    /// </summary>
    public static string BaseSystemName => "ZENDATRA";

    public static string SidebarMenuSystemName => "ZENDATRA.ProductBundles";

    public static string SidebarMenuGroupSystemName => "ZENDATRA.ProductBundles.Group";

    public static string SidebarMenuItemSystemName => "ZENDATRA.ProductBundles.List";

    public static string SidebarMenuSettingsSystemName => "ZENDATRA.ProductBundles.Settings";
}
