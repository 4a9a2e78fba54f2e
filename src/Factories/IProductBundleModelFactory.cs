/*
 * Declares the admin-side contract that builds or fills view models: bundle lists and item grids,
 * a product's bundle panel, price figures, bundle contents, multipack creation and the price-mode
 * dropdown, plus a licence check. Every member is asynchronous.
 */
using MelveVo.Plugin.Misc.ProductBundles.Domain;
using MelveVo.Plugin.Misc.ProductBundles.Models;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Domain.Catalog;

namespace MelveVo.Plugin.Misc.ProductBundles.Factories;

/// <summary>
/// Represents the product bundle model factory
/// </summary>
public interface IProductBundleModelFactory
{
    /// <summary>
    /// Returns no value, so its output reaches the caller only through the items list passed in.
    /// </summary>
    Task PreparePriceModesAsync(IList<SelectListItem> items, int selectedPriceModeId);

    Task<bool> IsLicenseValidAsync();

    Task<ProductBundlePanelModel> PrepareProductPanelModelAsync(int productId);

    /// <summary>
    /// calculation defaults to null, so callers may leave it out.
    /// </summary>
    Task<ProductBundleFiguresModel> PrepareFiguresAsync(ProductBundle bundle, Product bundleProduct, BundleCalculation calculation = null);

    Task<ProductBundleItemListModel> PrepareItemListModelAsync(ProductBundleItemSearchModel searchModel);

    Task<ProductBundleSearchModel> PrepareBundleSearchModelAsync(ProductBundleSearchModel searchModel);

    Task<ProductBundleListModel> PrepareBundleListModelAsync(ProductBundleSearchModel searchModel);

    Task<CreateMultipackModel> PrepareCreateMultipackModelAsync(CreateMultipackModel model, Product source, bool setDefaults);

    Task<BundleContentsModel> PrepareBundleContentsModelAsync(ProductBundle bundle, Product bundleProduct);
}
