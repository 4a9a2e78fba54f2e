using Nop.Core.Domain.Catalog;

namespace MelveVo.Plugin.Misc.ProductBundles.Services;

/// <summary>
/// Creates multipacks (a bundle of one product times N) and tags products with their number of items
/// </summary>
public interface IMultipackService
{
    /// <summary>
    /// Copies the source product into a new product that is a bundle of quantity × source
    /// </summary>
    /// <returns>The new multipack product</returns>
    Task<Product> CreateMultipackAsync(Product source, int quantity, string name, string sku,
        int priceModeId, decimal discountPercent, bool setOldPriceToSum);

    /// <summary>
    /// Finds the "number of items" specification attribute, or creates it
    /// </summary>
    Task<SpecificationAttribute> EnsureNumberOfItemsAttributeAsync();

    /// <summary>
    /// Tags the product with its number of items through the specification attribute set in the settings
    /// </summary>
    Task SetNumberOfItemsAsync(Product product, int numberOfItems);

    /// <summary>
    /// Removes the product's number-of-items tag
    /// </summary>
    Task RemoveNumberOfItemsAsync(Product product);
}
