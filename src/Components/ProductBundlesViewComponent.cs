/*
 * Shows a bundle's contents on the public product page. It runs a series of gates in order, and
 * each failure returns empty content: the plugin and the product-page display setting are both on,
 * the zone matches the configured zone, the data is a ProductDetailsModel with a positive Id, a
 * bundle exists for that product, the license is not expired, and the product exists and is not
 * deleted. The factory then builds the contents model from the bundle and the product. That model
 * is rendered through a theme-resolved BundleContents view only when it has at least one item.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.ProductBundles.Factories;
using MelveVo.Plugin.Misc.ProductBundles.Helpers;
using MelveVo.Plugin.Misc.ProductBundles.Logger;
using MelveVo.Plugin.Misc.ProductBundles.Models;
using MelveVo.Plugin.Misc.ProductBundles.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Catalog;
using Nop.Services.Logging;
using Nop.Web.Framework.Components;
using Nop.Web.Models.Catalog;

namespace MelveVo.Plugin.Misc.ProductBundles.Components;

/// <summary>
/// Product Bundles view component.
/// </summary>
[ViewComponent(Name = "ProductBundles")]
public class ProductBundlesViewComponent : NopViewComponent
{
    private readonly FNSLogger _fnsLogger;
    private readonly ILogger _logger;
    private readonly IProductBundleModelFactory _modelFactory;
    private readonly IProductBundleService _bundleService;
    private readonly IProductService _productService;
    private readonly ProductBundlesSettings _settings;
    private readonly TestDataPlugin _testDataPlugin;

    public ProductBundlesViewComponent(
        FNSLogger fnsLogger,
        ILogger logger,
        IProductBundleModelFactory modelFactory,
        IProductBundleService bundleService,
        IProductService productService,
        ProductBundlesSettings settings,
        TestDataPlugin vsn)
    {
        _fnsLogger = fnsLogger;
        _logger = logger;
        _modelFactory = modelFactory;
        _bundleService = bundleService;
        _productService = productService;
        _settings = settings;
        _testDataPlugin = vsn;
    }

    /// <summary>
    /// Logs a debug message when debug mode is enabled in settings.
    /// </summary>
    /// <param name="message">The message to log.</param>
    private async Task LogDebugAsync(string message)
    {
        // Debug messages go to the plugin's own logger, and only while showDebugInfo is set, so
        // normal runs write nothing.
        if (_settings.showDebugInfo)
            await _fnsLogger.LogMessageAsync(message);
    }

    /// <summary>
    /// Invoke the view component.
    /// </summary>
    /// <param name="widgetZone">Widget zone — must match <see cref="ProductBundlesSettings.ProductPageWidgetZone"/>.</param>
    /// <param name="additionalData">Additional data.</param>
    /// <returns>View component result.</returns>
    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData = null)
    {
        // Both flags must be on: with Enabled true but ShowContentsOnProductPage false, nothing
        // renders.
        if (!_settings.Enabled || !_settings.ShowContentsOnProductPage)
            return Content("");

        // A null or empty zone is rejected before the comparison. The match is ordinal and ignores
        // case.
        if (string.IsNullOrEmpty(widgetZone) ||
            !string.Equals(widgetZone, _settings.ProductPageWidgetZone, StringComparison.OrdinalIgnoreCase))
            return Content("");

        if (additionalData is not ProductDetailsModel productDetailsModel || productDetailsModel.Id <= 0)
            return Content("");

        // A null result means this product is not a bundle, so the license check and the remaining
        // lookups are skipped.
        var bundle = await _bundleService.GetBundleByProductIdAsync(productDetailsModel.Id);
        if (bundle == null)
            return Content("");

        // Check license status before allowing this product to show any bundle content.
        // On failure: log error, return empty silently.
        LicenseStatus licenseStatus;
        try
        {
            licenseStatus = await _testDataPlugin.GetLicenseStatusAsync();
        }
        catch (Exception ex)
        {
            // A failure while logging is swallowed, so a broken logger cannot turn a license
            // lookup error into a page error.
            try { await _logger.ErrorAsync(ex.Message, ex); }
            catch { /* best-effort */ }
            return Content("");
        }

        // Only Expired and TrialExpired suppress the content. Every other status continues to
        // rendering.
        if (licenseStatus == LicenseStatus.Expired || licenseStatus == LicenseStatus.TrialExpired)
        {
            await LogDebugAsync($"ProductBundles: license {licenseStatus} → bundle content suppressed");
            return Content("");
        }

        // The product entity is loaded by Id, so a missing product or one flagged Deleted is
        // caught before the model is built.
        var contentsProduct = await _productService.GetProductByIdAsync(productDetailsModel.Id);
        if (contentsProduct == null || contentsProduct.Deleted)
            return Content("");

        var model = await _modelFactory.PrepareBundleContentsModelAsync(bundle, contentsProduct);
        // An empty item list renders nothing instead of an empty view.
        if (!model.Items.Any())
            return Content("");

        // The view path is resolved by file name through the theme helper, and the view is
        // rendered from whatever path it returns.
        var viewPath = await ResolveViewPathHelper.GetThemesPathAsync("BundleContents.cshtml");
        return await ViewAsync(viewPath, model);
    }
}
