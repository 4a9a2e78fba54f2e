using Nop.Services.Security;

namespace MelveVo.Plugin.Misc.ProductBundles;

/// <summary>
/// Permissions the plugin asks for
/// </summary>
public static class Permissions
{
    public static class Settings
    {
        public const string MANAGE = StandardPermission.Configuration.MANAGE_SETTINGS;
    }
}
