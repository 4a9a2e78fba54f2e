/*
 * Renders a bundle's contents as one localized line of text. It loads the bundle's items and
 * fetches their component products in one query. Each item is filled into a per-language template,
 * and the results are joined inside a wrapper template.
 */
using System.Net;
using MelveVo.Plugin.Misc.ProductBundles.Domain;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.ProductBundles.Services;

/// <summary>
/// Product bundle service
/// </summary>
public partial class ProductBundleService : IProductBundleService
{
    #region Methods

    /// <summary>
    /// Gets a short description of the bundle items
    /// </summary>
    /// <param name="bundle">Product bundle</param>
    /// <param name="languageId">Language identifier</param>
    /// <returns>Description</returns>
    public virtual async Task<string> FormatBundleItemsAsync(ProductBundle bundle, int languageId = 0)
    {
        ArgumentNullException.ThrowIfNull(bundle);

        var items = await GetItemsAsync(bundle.Id);
        // Both no items and, further down, no item with a loaded product give an empty string,
        // never the wrapper alone.
        if (!items.Any())
            return string.Empty;

        // Zero or a negative id falls back to the current working language.
        if (languageId <= 0)
            languageId = (await _workContext.GetWorkingLanguageAsync()).Id;

        //get products
        var products = await _productRepository.GetByIdsAsync(items.Select(item => item.ComponentProductId).Distinct().ToList());
        // Keyed by product id; the ids were made distinct above, so no key repeats.
        var productDict = products.ToDictionary(product => product.Id);

        //load resources
        var itemWithSkuTemplate = await _localizationService.GetResourceAsync($"{ProductBundlesDefaults.PublicResourcePrefix}BundleItemWithSkuFormat", languageId);
        var itemTemplate = await _localizationService.GetResourceAsync($"{ProductBundlesDefaults.PublicResourcePrefix}BundleItemFormat", languageId);
        var bundleTemplate = await _localizationService.GetResourceAsync($"{ProductBundlesDefaults.PublicResourcePrefix}BundleWrapperFormat", languageId);

        var formattedItems = new List<string>();
        foreach (var item in items)
        {
            //skip item without the product
            if (!productDict.TryGetValue(item.ComponentProductId, out var product))
                continue;

            // Name and SKU are HTML-encoded, so a name such as A<B shows as text inside markup.
            var name = WebUtility.HtmlEncode(await _localizationService.GetLocalizedAsync(product, product => product.Name, languageId));
            var sku = WebUtility.HtmlEncode(product.Sku ?? string.Empty);

            //items with a SKU show it
            if (!string.IsNullOrEmpty(sku))
            {
                // With the default templates, quantity 2, name Mug and SKU M1 give "2 × Mug (M1)",
                // and an item without a SKU uses the shorter "2 × Mug".
                formattedItems.Add(string.Format(itemWithSkuTemplate, item.Quantity, name, sku));
                continue;
            }

            formattedItems.Add(string.Format(itemTemplate, item.Quantity, name));
        }

        //skip empty list
        if (!formattedItems.Any())
            return string.Empty;

        // Items are joined with ", ", so two items give "Contents: 2 × Mug (M1), 1 × Lid".
        return string.Format(bundleTemplate, string.Join(", ", formattedItems));
    }
    #endregion
}
