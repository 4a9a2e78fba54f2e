// Stand-in of the host's standard permission system names (the ones the plug-in checks).
namespace Nop.Services.Security;

public static partial class StandardPermission
{
    public static partial class Catalog
    {
        public const string PRODUCTS_VIEW = "Catalog.ProductsView";
        public const string PRODUCTS_EDIT = "Catalog.ProductsCreateEditDelete";
    }

    public static partial class Configuration
    {
        public const string MANAGE_SETTINGS = "Configuration.ManageSettings";
    }
}
