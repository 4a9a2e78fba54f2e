namespace MelveVo.Plugin.Misc.ProductBundles.Domain;

/// <summary>
/// How the price of a bundle product is set
/// </summary>
public enum ProductBundlePriceMode
{
    /// <summary>
    /// The price is entered on the bundle product
    /// </summary>
    Fixed = 0,

    /// <summary>
    /// The price is the sum of the components less the bundle's discount
    /// </summary>
    Automatic = 1
}
