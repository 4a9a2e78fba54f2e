/*
 * Builds a "multipack" product that sells a fixed number of one source product as a single item,
 * and manages a number-of-items specification tag on products. CreateMultipackAsync validates its
 * input, copies the source, strips the data the copy inherited, scales weight and cost by the
 * quantity, then stores a bundle with one item that points back at the source. If any step after
 * the copy fails, the bundle and the copy are deleted and the exception is rethrown.
 * SetNumberOfItemsAsync, which creation also calls, keeps exactly one option mapping of the
 * configured attribute per product. RemoveNumberOfItemsAsync drops every such mapping.
 */
using System.Globalization;
using MelveVo.Plugin.Misc.ProductBundles.Domain;
using MelveVo.Plugin.Misc.ProductBundles.Logger;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.ProductBundles.Services;

/// <inheritdoc />
public class MultipackService : IMultipackService
{
    #region Fields

    private readonly ZENDATRALogger _logger;
    private readonly ICopyProductService _copyProductService;
    private readonly ILocalizationService _localizationService;
    private readonly IPriceCalculationService _priceCalculationService;
    private readonly IProductAttributeService _productAttributeService;
    private readonly IProductBundleService _productBundleService;
    private readonly IProductService _productService;
    private readonly ISpecificationAttributeService _specificationAttributeService;
    private readonly ProductBundlesSettings _settings;

    #endregion

    #region Ctor

    public MultipackService(
        ZENDATRALogger zendatraLogger,
        ICopyProductService copyProductService,
        ILocalizationService localizationService,
        IPriceCalculationService priceCalculationService,
        IProductAttributeService productAttributeService,
        IProductBundleService bundleService,
        IProductService productService,
        ISpecificationAttributeService specificationAttributeService,
        ProductBundlesSettings settings)
    {
        _logger = zendatraLogger;
        _copyProductService = copyProductService;
        _localizationService = localizationService;
        _priceCalculationService = priceCalculationService;
        _productAttributeService = productAttributeService;
        _productBundleService = bundleService;
        _productService = productService;
        _specificationAttributeService = specificationAttributeService;
        _settings = settings;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Writes a message only when the plugin's showDebugInfo setting is on; otherwise the call does
    /// nothing.
    /// </summary>
    private async Task LogDebugAsync(string message)
    {
        if (_settings.showDebugInfo)
            await _logger.LogMessageAsync(message);
    }

    private Task<string> GetAdminResourceAsync(string name)
    {
        // Admin resource keys are stored under a shared prefix, so callers pass only the key's
        // suffix, such as "CreateMultipack.NameRequired".
        return _localizationService.GetResourceAsync(ProductBundlesDefaults.AdminResourcePrefix + name);
    }

    /// <summary>
    /// Resets a freshly copied product so that it describes N units of the source. It changes the
    /// copy only in memory and does not save it; CreateMultipackAsync calls UpdateProductAsync
    /// afterwards.
    /// </summary>
    private async Task PrepareMultipackProductAsync(Product source, Product copy, int quantity, string sku, int priceModeId)
    {
        // Remove attribute combinations inherited by the copy.
        foreach (var combination in await _productAttributeService.GetAllProductAttributeCombinationsAsync(copy.Id))
        {
            // Combinations are removed before the attribute mappings they are built from.
            await _productAttributeService.DeleteProductAttributeCombinationAsync(combination);
        }

        // Remove attribute mappings inherited by the copy.
        foreach (var mapping in await _productAttributeService.GetProductAttributeMappingsByProductIdAsync(copy.Id))
        {
            await _productAttributeService.DeleteProductAttributeMappingAsync(mapping);
        }

        // Remove tier prices inherited by the copy.
        foreach (var tierPrice in await _productService.GetTierPricesByProductAsync(copy.Id))
        {
            await _productService.DeleteTierPriceAsync(tierPrice);
        }

        // Remove warehouse inventory inherited by the copy.
        foreach (var rec in await _productService.GetAllProductWarehouseInventoryRecordsAsync(copy.Id))
        {
            await _productService.DeleteProductWarehouseInventoryAsync(rec);
        }

        // Configure commercial attributes of the aggregated product.
        copy.Sku = sku;
        // The scaled values follow the quantity: a source weighing 0.5 with quantity 6 gives a
        // weight of 3.0, and product cost scales the same way. Stock is tracked directly on the
        // copy, in one warehouse, with no backorders, and the copy stays unpublished until someone
        // publishes it.
        copy.Gtin = null;
        copy.Weight = source.Weight * quantity;
        copy.ProductCost = source.ProductCost * quantity;
        copy.ManageInventoryMethod = ManageInventoryMethod.ManageStock;
        copy.UseMultipleWarehouses = false;
        copy.BackorderMode = BackorderMode.NoBackorders;
        copy.AllowedQuantities = null;
        copy.OrderMinimumQuantity = 1;
        copy.MinStockQuantity = 0;
        copy.OldPrice = decimal.Zero;
        copy.Published = false;
        copy.UpdatedOnUtc = DateTime.UtcNow;

        // Default price = N × single component price.
        if (priceModeId == (int)ProductBundlePriceMode.Fixed)
        {
            // Only fixed mode sets a price here; for example, 2.49 × 6 = 14.94, which is then
            // rounded by the price service. In automatic mode the price copied from the source is
            // left unchanged at this point.
            copy.Price = await _priceCalculationService.RoundPriceAsync(source.Price * quantity);
        }

        var adminComment = string.Format("Multipack: {0} x {1} (product ID {2})", quantity, source.Name, source.Id);
        // The multipack note is appended on a new line to any admin comment copied from the source
        // instead of replacing it.
        copy.AdminComment = string.IsNullOrEmpty(copy.AdminComment) ? adminComment : copy.AdminComment + Environment.NewLine + adminComment;
    }

    #endregion

    #region Create multipack

    /// <inheritdoc />
    public virtual async Task<Product> CreateMultipackAsync(
        Product source,
        int quantity,
        string name,
        string sku,
        int priceModeId,
        decimal discountPercent,
        bool setOldPriceToSum)
    {
        // 1. Validate that the source is allowed to be a multipack component.
        var reason = await _productBundleService.ValidateComponentAsync(null, source);
        if (!string.IsNullOrEmpty(reason))
            throw new NopException(string.Format(await GetAdminResourceAsync("CreateMultipack.SourceNotAllowed"), reason));

        // Quantities outside the configured minimum and maximum are rejected before anything is
        // created.
        if (quantity < ProductBundlesDefaults.MultipackMinQuantity || quantity > ProductBundlesDefaults.MultipackMaxQuantity)
            throw new NopException(await GetAdminResourceAsync("CreateMultipack.QuantityOutOfRange"));

        name = name?.Trim();
        if (string.IsNullOrEmpty(name))
            throw new NopException(await GetAdminResourceAsync("CreateMultipack.NameRequired"));

        // A name that is too long is cut to the maximum length rather than rejected.
        if (name.Length > ProductBundlesDefaults.MaxProductNameLength)
            name = name.Substring(0, ProductBundlesDefaults.MaxProductNameLength);

        sku = sku?.Trim();
        if (string.IsNullOrEmpty(sku))
            throw new NopException(await GetAdminResourceAsync("CreateMultipack.SkuRequired"));

        // The SKU is trimmed and cut to length before the uniqueness check, so the value that is
        // checked is the same value that is stored.
        if (sku.Length > ProductBundlesDefaults.MaxSkuLength)
            sku = sku.Substring(0, ProductBundlesDefaults.MaxSkuLength);

        if (await _productService.GetProductBySkuAsync(sku) is not null)
            throw new NopException(string.Format(await GetAdminResourceAsync("CreateMultipack.SkuExists"), sku));

        // 2. Pricing mode: any mode other than fixed falls back to automatic.
        if (priceModeId != (int)ProductBundlePriceMode.Fixed)
            priceModeId = (int)ProductBundlePriceMode.Automatic;

        // The discount range is checked in both modes, so an out-of-range discount throws even in
        // fixed mode, where the discount is later stored as 0.
        if (discountPercent < 0 || discountPercent > ProductBundlesDefaults.MaxDiscountPercent)
            throw new NopException(await GetAdminResourceAsync("CreateMultipack.InvalidDiscountPercent"));

        // 3. Copy the source product (unpublished, with pictures, without associated products).
        var copy = await _copyProductService.CopyProductAsync(source, name, false, true, false);

        // From this point the copied product already exists in the database, so any failure has to
        // undo it.
        try
        {
            // 4. Clean up inherited data and configure the aggregated product.
            await PrepareMultipackProductAsync(source, copy, quantity, sku, priceModeId);

            await _productService.UpdateProductAsync(copy);

            // 5. Create the bundle record.
            var bundle = new ProductBundle
            {
                ProductId = copy.Id,
                PriceModeId = priceModeId,
                DiscountPercent = priceModeId == (int)ProductBundlePriceMode.Automatic ? discountPercent : 0,
                SetOldPriceToSum = setOldPriceToSum
            };

            // bundle.Id is read by the item insert below, so the bundle must be inserted first.
            await _productBundleService.InsertBundleAsync(bundle);

            // 6. Create the single bundle item: source product × quantity.
            await _productBundleService.InsertItemAsync(new ProductBundleItem
            {
                ProductBundleId = bundle.Id,
                ComponentProductId = source.Id,
                Quantity = quantity,
                DisplayOrder = 0
            });

            // 7. Tag the number-of-items specification attribute (optional).
            await SetNumberOfItemsAsync(copy, quantity);

            // 8. Recalculate price and stock label.
            await _productBundleService.RecalculateAsync(bundle, copy, true);
        }
        catch
        {
            // Best-effort cleanup of a partially created multipack.
            try
            {
                // The bundle is looked up by the copy's product id, so cleanup works whether or
                // not InsertBundleAsync had already run.
                var createdBundle = await _productBundleService.GetBundleByProductIdAsync(copy.Id);
                if (createdBundle is not null)
                    await _productBundleService.DeleteBundleAsync(createdBundle);
            }
            catch
            {
                // Ignore cleanup failures; the main exception is more important.
            }

            // The copy is deleted outside the inner try block.
            await _productService.DeleteProductAsync(copy);

            // A bare throw rethrows the original exception and keeps its stack trace.
            throw;
        }

        await LogDebugAsync($"ProductBundles: created multipack product #{copy.Id} (SKU {copy.Sku}) x{quantity} referencing product #{source.Id} (SKU {source.Sku}).");

        return copy;
    }

    #endregion

    #region Number of items tag (specification attribute)

    /// <inheritdoc />
    public virtual async Task<SpecificationAttribute> EnsureNumberOfItemsAttributeAsync()
    {
        var attributeName = ProductBundlesDefaults.NumberOfItemsAttributeName;

        // Every attribute with a matching name is fetched, then filtered again so that only an
        // exact name match counts, after trimming and ignoring case. If several match, the first
        // one is used.
        var attributes = await _specificationAttributeService.GetSpecificationAttributesByNameAsync(attributeName, 0, int.MaxValue);
        var attribute = attributes.FirstOrDefault(
            item => string.Equals(item.Name?.Trim(), attributeName, StringComparison.InvariantCultureIgnoreCase));
        if (attribute is not null)
            return attribute;

        attribute = new SpecificationAttribute
        {
            Name = attributeName,
            DisplayOrder = 0
        };

        // The new attribute is inserted but not written to the settings; SetNumberOfItemsAsync
        // only acts once its id is stored in NumberOfItemsSpecificationAttributeId.
        await _specificationAttributeService.InsertSpecificationAttributeAsync(attribute);

        return attribute;
    }

    /// <inheritdoc />
    public virtual async Task SetNumberOfItemsAsync(Product product, int numberOfItems)
    {
        ArgumentNullException.ThrowIfNull(product);

        var attributeId = _settings.NumberOfItemsSpecificationAttributeId;
        // Tagging is skipped when no attribute id is configured or the count is zero or negative.
        if (attributeId <= 0 || numberOfItems <= 0)
            return;

        // Only tag when the configured attribute exists.
        var attribute = await _specificationAttributeService.GetSpecificationAttributeByIdAsync(attributeId);
        if (attribute is null)
            return;

        // The invariant culture keeps the option name as plain digits, for example 6 becomes "6".
        var value = numberOfItems.ToString(CultureInfo.InvariantCulture);

        var options = await _specificationAttributeService.GetSpecificationAttributeOptionsBySpecificationAttributeAsync(attributeId);
        // Options are matched by trimmed name ignoring case, so an existing option named " 6 " is
        // reused rather than duplicated.
        var option = options.FirstOrDefault(
            item => string.Equals(item.Name?.Trim(), value, StringComparison.InvariantCultureIgnoreCase));

        if (option is null)
        {
            // DisplayOrder equals the count, so options sort numerically: "2" sorts before "12".
            option = new SpecificationAttributeOption
            {
                SpecificationAttributeId = attributeId,
                Name = value,
                DisplayOrder = numberOfItems
            };

            await _specificationAttributeService.InsertSpecificationAttributeOptionAsync(option);
        }

        // Remove any previous mapping of this attribute (options with other values) so the
        // specification table has exactly one tag for the "number of items" attribute.
        var optionIds = options.Select(item => item.Id).Append(option.Id).ToHashSet();
        var mappings = (await _specificationAttributeService.GetProductSpecificationAttributesAsync(product.Id))
            .Where(mapping => optionIds.Contains(mapping.SpecificationAttributeOptionId))
            .ToList();

        // Example: a product tagged "4" and called with 6 loses its "4" mapping here and gets a
        // "6" mapping below. Calling again with 6 deletes nothing and returns at the next check.
        foreach (var mapping in mappings.Where(mapping => mapping.SpecificationAttributeOptionId != option.Id))
            await _specificationAttributeService.DeleteProductSpecificationAttributeAsync(mapping);

        // A mapping to the correct option already exists, so inserting another would create a
        // duplicate.
        if (mappings.Any(mapping => mapping.SpecificationAttributeOptionId == option.Id))
            return;

        await _specificationAttributeService.InsertProductSpecificationAttributeAsync(new ProductSpecificationAttribute
        {
            ProductId = product.Id,
            AttributeType = SpecificationAttributeType.Option,
            SpecificationAttributeOptionId = option.Id,
            AllowFiltering = false,
            ShowOnProductPage = true,
            DisplayOrder = 0
        });
    }

    /// <inheritdoc />
    public virtual async Task RemoveNumberOfItemsAsync(Product product)
    {
        ArgumentNullException.ThrowIfNull(product);

        var attributeId = _settings.NumberOfItemsSpecificationAttributeId;
        if (attributeId <= 0)
            return;

        var options = await _specificationAttributeService.GetSpecificationAttributeOptionsBySpecificationAttributeAsync(attributeId);
        var optionIds = options.Select(item => item.Id).ToHashSet();
        // With no options defined, the product cannot have any mapping of this attribute, so the
        // product lookup is skipped.
        if (!optionIds.Any())
            return;

        var mappings = (await _specificationAttributeService.GetProductSpecificationAttributesAsync(product.Id))
            .Where(mapping => optionIds.Contains(mapping.SpecificationAttributeOptionId))
            .ToList();

        // Every mapping to any option of the configured attribute is deleted, whatever its value.
        foreach (var mapping in mappings)
            await _specificationAttributeService.DeleteProductSpecificationAttributeAsync(mapping);
    }

    #endregion
}
