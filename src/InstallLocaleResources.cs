/*
 * Keeps the plugin's English interface texts as one key-to-text map and applies it through the
 * platform's localization service in three ways. Install writes every text, uninstall deletes
 * them, and update either rewrites them all or adds only the keys that have no text yet. The
 * service is resolved from the engine container on each call. GetResources builds a new dictionary
 * each time, so no state is shared between calls.
 */
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.ProductBundles;

/// <summary>
/// The plugin's locale resources (English)
/// </summary>
public static class InstallLocaleResources
{
    /// <summary>
    /// Keys are the resource names the rest of the plugin looks up, and values with {0}, {1} or {2}
    /// are composite format strings: "Bundles checked: {0}, updated: {1}." formatted with 12 and 3
    /// gives "Bundles checked: 12, updated: 3.". Some keys are written out literally instead of
    /// being built from a prefix, so changing a prefix leaves those keys as they are.
    /// </summary>
    private static Dictionary<string, string> GetResources()
    {
        // Prefix shared by most admin texts; the full key is the prefix plus the suffix, for
        // example the prefix plus "PriceMode.Fixed".
        var admin = ProductBundlesDefaults.AdminResourcePrefix;
        // Prefix of the storefront texts. FormatBundleItemsAsync reads BundleItemFormat,
        // BundleItemWithSkuFormat and BundleWrapperFormat under it, and their placeholders take
        // quantity, name and SKU in that order.
        var pub = ProductBundlesDefaults.PublicResourcePrefix;
        // Prefix of the labels for the settings, panel, list and multipack fields.
        var settings = "Admin.MelveVo.Plugin.Misc.ProductBundles.";
        // Literal prefix of the configuration page messages; it does not depend on the two default
        // prefixes above.
        var config = "Admin.Plugins.TorlaRio.ProductBundles.";

        // In a collection initializer the indexer assigns, so a key listed twice keeps its last
        // text instead of throwing as Add would. The multipack pattern labels name {N}, {SKU} and
        // {M} as the tokens for name, SKU and number of items.
        return new Dictionary<string, string>
        {
            [admin + "License.Error.General"] = "The licence of the Product Bundles plugin is not valid. Bundles can not be edited.",
            [admin + "License.Error.DemoPeriod"] = "The trial period of the Product Bundles plugin is over. Bundles can not be edited.",
            [admin + "Admin.List.RecalculateAll.Done"] = "Bundles checked: {0}, updated: {1}.",
            [admin + "Admin.Error.QuantityInvalid"] = "The quantity must be between 1 and 9999.",
            [admin + "Admin.Error.ProductIsNotBundle"] = "The product is not a bundle.",
            [admin + "Admin.Error.ComponentSkipped"] = "{0} was not added: {1}",
            [admin + "Admin.Error.CannotMakeBundle"] = "The product can not become a bundle: {0}",
            [admin + "Admin.Error.DiscountPercentInvalid"] = "The discount must be a number from 0 to 99.99.",
            [admin + "Admin.Error.ProductNotFound"] = "The product was not found.",
            [admin + "Admin.Info.MadeBundle"] = "The product is a bundle now.",
            [admin + "Admin.Info.DissolvedBundle"] = "The product is no longer a bundle.",
            [admin + "Admin.Info.SavedSettings"] = "The bundle settings were saved.",
            [admin + "Admin.Info.Recalculated"] = "The bundle was recalculated.",
            [admin + "Admin.Info.CreatedMultipack"] = "The multipack {0} was created.",
            [admin + "Component.Deleted"] = "The product is deleted",
            [admin + "Component.Unpublished"] = "The product is not published",
            [admin + "Component.NoInventory"] = "The product's stock is not tracked",
            [admin + "Component.ByAttributes"] = "The product's stock is tracked by attributes",
            [admin + "Component.MultipleWarehouses"] = "The stock is summed over the product's warehouses",
            [admin + "PriceMode.Fixed"] = "Fixed price",
            [admin + "PriceMode.Automatic"] = "Sum of the components less the discount",
            [admin + "Multipack.Reason.Unavailable"] = "A multipack can not be made of this product: {0}",
            [admin + "Multipack.Description"] = "Creates a new product that sells several pieces of {0} as one.",
            [admin + "Bundle.CreateReason.Unavailable"] = "The product can not become a bundle: {0}",
            [admin + "Figures.Stock.Independent"] = "Not limited by the components",
            [admin + "Figures.Stock.By"] = "limited by {0})",
            [admin + "Figures.Unknown"] = "Unknown",
            [admin + "product-not-found"] = "The product was not found.",
            [admin + "product-not-bundle-type"] = "Only a simple product can be a bundle.",
            [admin + "product-component-unsupported-type"] = "A downloadable, rental, recurring or gift card product can not be a bundle.",
            [admin + "product-attribute-management-unsupported"] = "A product whose stock is tracked by attributes can not be a bundle.",
            [admin + "product-already-assigned-as-component"] = "The product is a component of another bundle.",
            [admin + "component-not-found"] = "The product was not found.",
            [admin + "component-not-simple-product"] = "Only a simple product can be a component.",
            [admin + "component-unsupported-type"] = "A downloadable, rental, recurring or gift card product can not be a component.",
            [admin + "component-attribute-management-unsupported"] = "A product whose stock is tracked by attributes can not be a component.",
            [admin + "component-cannot-contain-itself"] = "A bundle can not contain itself.",
            [admin + "component-cannot-be-bundle"] = "A bundle can not be a component.",
            [admin + "component-already-added"] = "The product is already a component of this bundle.",
            [admin + "CreateMultipack.SourceNotAllowed"] = "A multipack can not be made of this product: {0}",
            [admin + "CreateMultipack.QuantityOutOfRange"] = "The number of items must be between 2 and 9999.",
            [admin + "CreateMultipack.NameRequired"] = "The name is required.",
            [admin + "CreateMultipack.SkuRequired"] = "The SKU is required.",
            [admin + "CreateMultipack.SkuExists"] = "A product with the SKU {0} already exists.",
            [admin + "CreateMultipack.InvalidDiscountPercent"] = "The discount must be a number from 0 to 99.99.",
            [admin + "NamePattern"] = "'{0}'",
            [pub + "SavingsFormat"] = "You save {0} against buying the items separately.",
            [pub + "BundleItemFormat"] = "{0} × {1}",
            [pub + "BundleItemWithSkuFormat"] = "{0} × {1} ({2})",
            [pub + "BundleWrapperFormat"] = "Contents: {0}",
            ["Plugins.MelveVo.ProductBundles.Info.BundleRestock"] = "The stock of the bundle was recalculated from its components.",
            ["Plugins.Misc.ZENDATRABundles.Admin.ProductBundles.EditPage.ProductBundleList"] = "Product bundles",
            ["Plugins.Misc.ZENDATRABundles.ProductBundles.ConfigurationTitle"] = "Product bundles settings",
            ["ZENDATRA.ProductBundles.Warning.NotDecorateError"] = "The product service is not the plugin's decorator: adjusting the stock of a bundle does not adjust its components.",
            [config + "Config.DefaultDiscount.Invalid"] = "The default discount must be from 0 to 99.99.",
            [config + "Config.RecalculateAll.Note"] = "The plugin is on: bundles checked: {0}, updated: {1}.",
            [config + "Multipack.NumberOfItems.Created"] = "The \"number of items\" specification attribute is set.",
            [config + "Config.LogFile.RestoreResources.Success"] = "The default texts were restored.",
            [config + "Config.NumberOfItems.NotSelected"] = "Not selected",
            [settings + "List.SearchName"] = "Product name",
            [settings + "List.SearchSku"] = "SKU",
            [settings + "Panel.PriceModeId"] = "Price",
            [settings + "Panel.DiscountPercent"] = "Discount (%)",
            [settings + "Panel.SetOldPriceToSum"] = "Show the sum of the components as the old price",
            [settings + "Settings.Enabled"] = "Enabled",
            [settings + "Settings.DefaultPriceModeId"] = "Default price of a new bundle",
            [settings + "Settings.DefaultDiscountPercent"] = "Default discount (%)",
            [settings + "Settings.DefaultSetOldPriceToSum"] = "Show the sum of the components as the old price",
            [settings + "Settings.MultipackNamePattern"] = "Multipack name pattern ({N} name, {SKU} SKU, {M} number of items)",
            [settings + "Settings.MultipackSkuPattern"] = "Multipack SKU pattern ({N} name, {SKU} SKU, {M} number of items)",
            [settings + "Settings.ShowContentsOnProductPage"] = "Show the contents on the product page",
            [settings + "Settings.ProductPageWidgetZone"] = "Widget zone of the contents",
            [settings + "Settings.ContentsPictureSize"] = "Picture size of the contents",
            [settings + "Settings.ShowSavings"] = "Show the savings",
            [settings + "Settings.AddContentsToOrderItems"] = "Write the contents on order items",
            [settings + "Settings.NumberOfItemsSpecificationAttributeId"] = "\"Number of items\" specification attribute",
            [settings + "Settings.showDebugInfo"] = "Write debug information to the log file",
            [settings + "Settings.StoreUrl"] = "Store URL",
            [settings + "Settings.SerialNumber"] = "Serial number",
            [settings + "Multipack.Fields.Quantity"] = "Number of items",
            [settings + "Multipack.Fields.Name"] = "Name",
            [settings + "Multipack.Fields.Sku"] = "SKU",
            [settings + "Multipack.Fields.PriceModeId"] = "Price",
            [settings + "Multipack.Fields.DiscountPercent"] = "Discount (%)"
        };
    }

    /// <summary>
    /// Adds the resources, or sets them back to their default texts
    /// </summary>
    public static async Task InstallAsync()
    {
        // AddOrUpdate overwrites texts that already exist, so any text an administrator edited
        // goes back to its default here.
        await EngineContext.Current.Resolve<ILocalizationService>().AddOrUpdateLocaleResourceAsync(GetResources());
    }

    /// <summary>
    /// Deletes the resources, and those whose names start with the mask
    /// </summary>
    public static async Task UnInstallAsync(string resourceMask)
    {
        // One service instance handles both deletions.
        var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
        // First removes every key in the map by its exact name, including keys that do not begin
        // with resourceMask.
        await localizationService.DeleteLocaleResourcesAsync(GetResources().Keys.ToList());
        // Then removes resources matched by the mask, which also reaches names that start with it
        // but are no longer in the map.
        await localizationService.DeleteLocaleResourcesAsync(resourceMask);
    }

    /// <summary>
    /// Adds the resources that are missing; with legacyResource all of them get their default texts again
    /// </summary>
    public static async Task UpdateAsync(bool legacyResource)
    {
        // True means a full reset, in which every text is rewritten whether it exists or not.
        if (legacyResource)
        {
            await InstallAsync();
            // Returning here skips the per-key check below, which would find nothing missing after
            // the reset.
            return;
        }

        var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
        // Collects only the keys that have no text, so texts already present are kept, whether
        // edited or not.
        var missing = new Dictionary<string, string>();
        // Costs one resource lookup per key; GetResources is called once for the whole loop.
        foreach (var (key, value) in GetResources())
        {
            // The arguments are language id 0, no logging for a missing key, an empty default and
            // return-empty-when-not-found. A missing key and a key with an empty text therefore
            // both count as missing and get the default text.
            if (string.IsNullOrEmpty(await localizationService.GetResourceAsync(key, 0, false, string.Empty, true)))
                missing[key] = value;
        }

        // When nothing is missing, no write is made.
        if (missing.Count > 0)
            await localizationService.AddOrUpdateLocaleResourceAsync(missing);
    }
}
