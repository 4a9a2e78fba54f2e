/*
 * Renders the bundle panel inside the admin product details block. Each guard returns empty
 * content: a different widget zone, additional data that is not a ProductModel with a positive Id,
 * a user without product-view permission, or a vendor user. Once all guards pass, the model
 * factory builds the panel for the product Id and the "PublicInfo" view renders it. Any exception
 * from building or rendering is logged and also yields empty content, so the product page still
 * loads.
 */
using System;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.ProductBundles.Factories;
using MelveVo.Plugin.Misc.ProductBundles.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Logging;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;

namespace MelveVo.Plugin.Misc.ProductBundles.Components;

/// <summary>
/// Product Bundles admin view component.
/// </summary>
[ViewComponent(Name = "ProductBundlesAdmin")]
public class ProductBundlesAdminViewComponent : NopViewComponent
{
    private readonly ILogger _logger;
    private readonly IPermissionService _permissionService;
    private readonly IProductBundleModelFactory _modelFactory;
    private readonly IWorkContext _workContext;

    public ProductBundlesAdminViewComponent(
        ILogger logger,
        IPermissionService permissionService,
        IProductBundleModelFactory modelFactory,
        IWorkContext workContext)
    {
        _logger = logger;
        _permissionService = permissionService;
        _modelFactory = modelFactory;
        _workContext = workContext;
    }

    /// <summary>
    /// Invoke the view component.
    /// </summary>
    /// <param name="widgetZone">Widget zone.</param>
    /// <param name="additionalData">Additional data.</param>
    /// <returns>View component result.</returns>
    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData = null)
    {
        // The zone name is compared with invariant culture, ignoring case, so
        // "productdetailsblock" and "ProductDetailsBlock" both match.
        if (!string.Equals(widgetZone, AdminWidgetZones.ProductDetailsBlock, StringComparison.InvariantCultureIgnoreCase))
            return Content("");

        // A product that has not been saved yet has Id 0, so no panel is shown until it has a real
        // Id.
        if (additionalData is not ProductModel productModel || productModel.Id <= 0)
            return Content("");

        if (!await _permissionService.AuthorizeAsync(StandardPermission.Catalog.PRODUCTS_VIEW))
            return Content("");

        // When the current customer is acting as a vendor, GetCurrentVendorAsync returns that
        // vendor and the panel is hidden.
        var vendor = await _workContext.GetCurrentVendorAsync();
        if (vendor != null)
            return Content("");

        try
        {
            var panelModel = await _modelFactory.PrepareProductPanelModelAsync(productModel.Id);
            return await ViewAsync("PublicInfo", panelModel);
        }
        catch (Exception ex)
        {
            // The log entry keeps the plugin prefix and the exception message, and the full
            // exception is passed along with it.
            await _logger.ErrorAsync($"MelveVo.ProductBundles: Failed to load product panel model: {ex.Message}", ex);
            return Content("");
        }
    }
}
