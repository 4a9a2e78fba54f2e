/*
 * Redirects inventory adjustments for bundle products to their component products and passes every
 * other adjustment to the wrapped product service. AdjustInventoryAsync resolves the plugin
 * settings and bundle service per call, then either adjusts the product normally or expands the
 * bundle through ApplyBundleInventoryAsync. Attribute values that select other products are
 * expanded as well, and nested calls re-enter AdjustInventoryAsync. Every product touched is
 * recorded in a shared deferral context, and only the outermost call recalculates them, once, at
 * the end.
 */
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Localization;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Logging;

namespace MelveVo.Plugin.Misc.ProductBundles.Services;

/// <summary>
/// Intercepts inventory adjustments so that adjusting a bundle product adjusts
/// the inventory of its component products instead.
///
/// Bundle products selected through attribute values of an ordinary product are
/// expanded the same way. The affected products are collected in a deferral
/// context and the outermost adjustment recalculates them once at the end.
/// </summary>
public class BundleProductServiceDecorator : ProductServiceDecoratorBase
{
    /// <summary>
    /// Services are resolved from this provider on each use rather than injected, so settings and
    /// the bundle service are read fresh for every adjustment.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;

    public BundleProductServiceDecorator(IProductService inner, 
        IServiceProvider serviceProvider) : base(inner)
    {
        _serviceProvider = serviceProvider;
    }

    public override async Task AdjustInventoryAsync(Product product,
        int quantityToChange,
        string attributesXml = "",
        string message = "")
    {
        // A null product or a zero quantity goes to the wrapped service unchanged, with no bundle
        // lookup.
        if (product == null || quantityToChange == 0)
        {
            await _inner.AdjustInventoryAsync(product, quantityToChange, attributesXml, message);
            
            return;
        }

        IProductBundleService? bundleService = null;
        Domain.ProductBundle? bundle = null;
        // Any failure while reading settings or looking up the bundle is logged, and the
        // adjustment then falls back to the plain path.
        try
        {
            var settings = _serviceProvider.GetRequiredService<ProductBundlesSettings>();
            if (settings.Enabled)
            {
                bundleService = _serviceProvider.GetRequiredService<IProductBundleService>();
                bundle = await bundleService.GetBundleByProductIdAsync(product.Id);
            }
        }
        catch (Exception ex)
        {
            bundleService = null;
            await LogErrorAsync(ex);
        }

        // This is null when the plugin is disabled or the lookup above failed.
        if (bundleService == null)
        {
            await _inner.AdjustInventoryAsync(product, quantityToChange, attributesXml, message);
            
            return;
        }

        // The out flag is true only for the call that opened the scope; recursive calls made while
        // it is open get false and add to the same affected set.
        var context = BundleRecalculationContext.EnterDeferral(out var isOuter);
        try
        {
            // A product that is not a bundle keeps its normal adjustment and then has its
            // attribute-selected bundles expanded.
            if (bundle == null)
            {
                await _inner.AdjustInventoryAsync(product, quantityToChange, attributesXml, message);
                
                context.AddAffected(product.Id);
                await ApplyBundleComponentInventoryForAttributesAsync(
                    bundleService, context, quantityToChange, attributesXml, message);
                
                return;
            }

            await ApplyBundleInventoryAsync(bundleService, context, bundle, product,
                quantityToChange, attributesXml, message);
        }
        finally
        {
            // This runs even when an adjustment throws, so the scope is always left.
            var pending = context.LeaveDeferral(isOuter);

            //only the outermost scope recalculates the affected products
            if (isOuter)
            {
                // Recalculation errors are logged but not rethrown, so a completed inventory
                // change is not reported as a failure.
                try
                {
                    if (pending.Count > 0)
                        await bundleService.RecalculateByProductIdsAsync(pending);
                }
                catch (Exception ex)
                {
                    await LogErrorAsync(ex);
                }
                finally
                {
                    // Clearing in a finally keeps a failed recalculation from leaving stale state
                    // for the next adjustment.
                    BundleRecalculationContext.Clear();
                }
            }
        }
    }

    private async Task ApplyBundleInventoryAsync(IProductBundleService bundleService,
        BundleRecalculationContext context,
        Domain.ProductBundle bundle, Product bundleProduct,
        int quantityToChange,
        string attributesXml,
        string message)
    {
        // The bundle product's own stock is never passed to the wrapped service here; only its
        // components are adjusted.
        var items = await bundleService.GetItemsAsync(bundle.Id);

        // For example, the message "Order placed" with SKU ABC and the fallback pattern becomes
        // "Order placed (bundle 'ABC')".
        var adjustmentMessage = (message ?? string.Empty)
            + " (bundle " + await FormatBundleNameAsync(bundleProduct) + ")";

        foreach (var component in items)
        {
            var componentProduct = await _inner.GetProductByIdAsync(component.ComponentProductId);
            if (componentProduct == null || componentProduct.Deleted)
            {
                //a component pointing at a missing or deleted product is logged and skipped
                await LogWarningAsync($"Product bundle component item points at missing or deleted product #{component.ComponentProductId} " +
                    $"(bundle '{bundleProduct.Name}' #{bundleProduct.Id}).");
                
                continue;
            }

            await _inner.AdjustInventoryAsync(componentProduct,
                quantityToChange * Math.Max(component.Quantity, 1), string.Empty,
                adjustmentMessage);

            context.AddAffected(componentProduct.Id);
        }

        if (!string.IsNullOrEmpty(attributesXml))
        {
            var attributeValues = await _serviceProvider.GetRequiredService<IProductAttributeParser>().ParseProductAttributeValuesAsync(attributesXml);
            
            // Only attribute values tied to another product are handled. The public method is
            // re-entered, so an associated product that is itself a bundle is expanded in turn.
            // With quantityToChange -2 and value quantity 2, it changes by -4.
            foreach (var value in attributeValues.Where(value => value.AttributeValueType == AttributeValueType.AssociatedToProduct))
            {
                var associatedProduct = await _inner.GetProductByIdAsync(value.AssociatedProductId);
                if (associatedProduct == null)
                    continue;
                
                await AdjustInventoryAsync(associatedProduct,
                    quantityToChange * value.Quantity,
                    string.Empty, message);
            }
        }

        // The bundle is marked affected even though only its components' stock changed.
        context.AddAffected(bundleProduct.Id);
    }
    
    /// <summary>
    /// Expands bundle products selected through attribute values of an
    /// independent (non-bundle) product adjustment.
    /// </summary>
    private async Task ApplyBundleComponentInventoryForAttributesAsync(
        IProductBundleService bundleService,
        BundleRecalculationContext context,
        int quantityToChange,
        string attributesXml,
        string message)
    {
        // Without attributes, there is nothing to expand.
        if (string.IsNullOrEmpty(attributesXml))
            return;

        var attributeValues = await _serviceProvider.GetRequiredService<IProductAttributeParser>().ParseProductAttributeValuesAsync(attributesXml);
        foreach (var value in attributeValues.Where(value => value.AttributeValueType == AttributeValueType.AssociatedToProduct))
        {
            var associatedBundle = await bundleService.GetBundleByProductIdAsync(value.AssociatedProductId);
            // Associated products that are not bundles are skipped here.
            if (associatedBundle == null)
                continue;

            var associatedProduct = await _inner.GetProductByIdAsync(value.AssociatedProductId);
            if (associatedProduct == null)
                continue;

            // The bundle quantity scales by the attribute value quantity before the component
            // multipliers apply.
            await ApplyBundleInventoryAsync(bundleService, context, associatedBundle, associatedProduct,
                quantityToChange * value.Quantity, 
                string.Empty, 
                message);
        }
    }

    //formats the bundle's SKU (or id) through the admin language resource pattern
    private async Task<string> FormatBundleNameAsync(Product bundleProduct)
    {
        // An empty SKU falls back to the numeric product id.
        var name = string.IsNullOrEmpty(bundleProduct.Sku) 
            ? bundleProduct.Id.ToString() 
            : bundleProduct.Sku;
        
        try
        {
            var resourceKey = ProductBundlesDefaults.AdminResourcePrefix + "NamePattern";
            var localizationService = _serviceProvider.GetRequiredService<ILocalizationService>();
            var defaultLanguageId = _serviceProvider.GetRequiredService<LocalizationSettings>().DefaultAdminLanguageId;
            // When a default admin language is set, the resource is read in that language, with
            // "'{0}'" as the default. Otherwise, the lookup uses the overload without a language.
            var pattern = defaultLanguageId > 0
                ? await localizationService.GetResourceAsync(
                    resourceKey,
                    defaultLanguageId, true, "'{0}'", false)
                : await localizationService.GetResourceAsync(resourceKey);

            return string.Format(pattern, name);
        }
        catch
        {
            // Any failure, including a pattern that string.Format rejects, yields the name in
            // single quotes.
            return string.Format("'{0}'", name);
        }
    }
    
    private async Task LogErrorAsync(Exception ex)
    {
        try
        {
            // GetService returns null instead of throwing when no logger is registered.
            var logger = _serviceProvider.GetService<ILogger>();
            if (logger != null)
                await logger.ErrorAsync($"Product bundles plugin: {ex.Message}", ex);
        }
        catch
        {
            //logging must never be able to break an inventory adjustment
        }
    }

    private async Task LogWarningAsync(string message)
    {
        try
        {
            var logger = _serviceProvider.GetService<ILogger>();
            if (logger != null)
                await logger.WarningAsync(message);
        }
        catch
        {
            //logging must never be able to break an inventory adjustment
        }
    }
}
