/*
 * Builds the admin and storefront view models for product bundles and multipacks from bundle
 * records, catalog products and the bundle service's calculations. The product panel, the figures,
 * the content grid and the bundle list all read bundle data through IProductBundleService. They
 * turn its figures into text using localized resources and the primary store currency. A license
 * check and a PRODUCTS_EDIT permission check decide whether admin models are marked editable. The
 * storefront contents model adds pictures, links and an optional tax-adjusted savings line in the
 * working currency. Price amounts share one cached primary currency lookup, and multipack names
 * and SKUs are built by filling placeholders in configured patterns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.ProductBundles.Domain;
using MelveVo.Plugin.Misc.ProductBundles.Infrastructure;
using MelveVo.Plugin.Misc.ProductBundles.Models;
using MelveVo.Plugin.Misc.ProductBundles.Services;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Directory;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Services.Tax;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Framework.Mvc.Routing;

namespace MelveVo.Plugin.Misc.ProductBundles.Factories;

/// <summary>
/// Represents the product bundle model factory implementation.
/// </summary>
public class ProductBundleModelFactory : IProductBundleModelFactory
{
    #region Fields

    private readonly CatalogSettings _catalogSettings;
    private readonly CurrencySettings _currencySettings;
    private readonly IAclService _aclService;
    private readonly ICurrencyService _currencyService;
    private readonly ILocalizationService _localizationService;
    private readonly ILogger _logger;
    private readonly INopUrlHelper _nopUrlHelper;
    private readonly IPermissionService _permissionService;
    private readonly IPictureService _pictureService;
    private readonly IPriceCalculationService _priceCalculationService;
    private readonly IPriceFormatter _priceFormatter;
    private readonly IProductBundleService _bundleService;
    private readonly IProductService _productService;
    private readonly IStoreMappingService _storeMappingService;
    private readonly ITaxService _taxService;
    private readonly IWorkContext _workContext;
    private readonly ProductBundlesSettings _settings;
    /// <summary>
    /// Supplies the license status checked by IsLicenseValidAsync and the license message shown on
    /// the product panel when that check fails.
    /// </summary>
    private readonly TestDataPlugin _vsn;

    /// <summary>
    /// Primary store currency, loaded on first use by FormatPriceAsync and kept for the life of
    /// this instance. If the lookup returns null, the field stays null and the lookup runs again on
    /// the next call.
    /// </summary>
    private Currency _primaryStoreCurrency;

    #endregion

    #region Ctor

    public ProductBundleModelFactory(CatalogSettings catalogSettings,
        CurrencySettings currencySettings,
        IAclService aclService,
        ICurrencyService currencyService,
        ILocalizationService localizationService,
        ILogger logger,
        INopUrlHelper nopUrlHelper,
        IPermissionService permissionService,
        IPictureService pictureService,
        IPriceCalculationService priceCalculationService,
        IPriceFormatter priceFormatter,
        IProductBundleService bundleService,
        IProductService productService,
        IStoreMappingService storeMappingService,
        ITaxService taxService,
        IWorkContext workContext,
        ProductBundlesSettings settings,
        TestDataPlugin vsn)
    {
        _catalogSettings = catalogSettings;
        _currencySettings = currencySettings;
        _aclService = aclService;
        _currencyService = currencyService;
        _localizationService = localizationService;
        _logger = logger;
        _nopUrlHelper = nopUrlHelper;
        _permissionService = permissionService;
        _pictureService = pictureService;
        _priceCalculationService = priceCalculationService;
        _priceFormatter = priceFormatter;
        _bundleService = bundleService;
        _productService = productService;
        _storeMappingService = storeMappingService;
        _taxService = taxService;
        _workContext = workContext;
        _settings = settings;
        _vsn = vsn;
    }

    #endregion

    #region Methods

    #region helpers

    /// <summary>
    /// Gets product bundles property values from resource file.
    /// </summary>
    /// <param name="name">Resource name.</param>
    /// <returns>Resource string value.</returns>
    private Task<string> GetResourceAsync(string name)
        => _localizationService.GetResourceAsync($"{ProductBundlesDefaults.AdminResourcePrefix}{name}");

    /// <summary>
    /// Formats a fixed price for administrative UI output.
    /// </summary>
    /// <param name="price">Price value.</param>
    /// <returns>Formatted price.</returns>
    private async Task<string> FormatPriceAsync(decimal price)
    {
        // The lazy assignment means only the first successful lookup hits the currency service.
        _primaryStoreCurrency ??= await _currencyService.GetCurrencyByIdAsync(_currencySettings.PrimaryStoreCurrencyId);

        // Without a primary currency the amount is written culture-invariantly with two decimals,
        // so 12.5 becomes "12.50" and no currency symbol is shown.
        return _primaryStoreCurrency is null
            ? price.ToString("0.00", CultureInfo.InvariantCulture)
            : await _priceFormatter.FormatPriceAsync(price, true, _primaryStoreCurrency);
    }

    /// <summary>
    /// Normalizes the terminal punctuation of a note.
    /// </summary>
    /// <param name="note">Component note.</param>
    /// <returns>Normalized note.</returns>
    private static string TrimPeriod(string note)
        => note.TrimEnd('.') + ".";

    /// <summary>
    /// Formats a storefront component label.
    /// </summary>
    /// <param name="name">Product name or placeholder.</param>
    /// <param name="sku">Product SKU.</param>
    /// <returns>Formatted label.</returns>
    private static string ComponentLabel(string name, string sku)
        => string.IsNullOrEmpty(sku) ? name : $"{name} (SKU: {sku})";

    /// <summary>
    /// Builds the administrative description of one bundle component.
    /// </summary>
    /// <param name="component">Calculated component.</param>
    /// <returns>Component note.</returns>
    private async Task<string> DescribeComponentAsync(BundleComponentInfo component)
    {
        // Notes are collected in a fixed order: deleted, unpublished, no inventory, by attributes,
        // multiple warehouses. With no flags set the result is an empty string.
        var notes = new List<string>();

        if (component.Deleted)
            notes.Add(await GetResourceAsync("Component.Deleted"));

        if (component.Unpublished)
            notes.Add(await GetResourceAsync("Component.Unpublished"));

        if (component.NoLimit)
            notes.Add(await GetResourceAsync("Component.NoInventory"));

        if (component.ByAttributes)
            notes.Add(await GetResourceAsync("Component.ByAttributes"));

        if (component.MultipleWarehouses)
            notes.Add(await GetResourceAsync("Component.MultipleWarehouses"));

        // Each resource text gets exactly one closing period, so "Deleted..." and "Deleted" both
        // become "Deleted.". The notes are then joined with a bullet separator.
        return string.Join(" • ", notes.Select(TrimPeriod));
    }

    #endregion

    #region methods

    /// <summary>
    /// Prepare price mode select list items.
    /// </summary>
    /// <param name="items">Target price mode items.</param>
    /// <param name="selectedPriceModeId">Selected price mode identifier.</param>
    public virtual async Task PreparePriceModesAsync(IList<SelectListItem> items, int selectedPriceModeId)
    {
        // Appends and never clears, so a caller that reuses a list must empty it first. When the
        // selected id matches neither mode, no item is selected.
        ArgumentNullException.ThrowIfNull(items);

        items.Add(new SelectListItem
        {
            Value = ((int)ProductBundlePriceMode.Fixed).ToString(),
            Text = await GetResourceAsync("PriceMode.Fixed"),
            Selected = selectedPriceModeId == (int)ProductBundlePriceMode.Fixed
        });

        items.Add(new SelectListItem
        {
            Value = ((int)ProductBundlePriceMode.Automatic).ToString(),
            Text = await GetResourceAsync("PriceMode.Automatic"),
            Selected = selectedPriceModeId == (int)ProductBundlePriceMode.Automatic
        });
    }

    /// <summary>
    /// Determines whether the current license permits activation.
    /// </summary>
    /// <returns><see langword="true" /> when activation is permitted.</returns>
    public virtual async Task<bool> IsLicenseValidAsync()
    {
        // Every status other than Expired and TrialExpired counts as valid.
        try
        {
			var status = await _vsn.GetLicenseStatusAsync();
			return status != LicenseStatus.Expired &&
				status != LicenseStatus.TrialExpired;
        }
        catch (Exception ex)
        {
            // Failures in the license check are logged. Failures of the logger itself are
            // swallowed, so the method always returns a result rather than throwing.
            try
            {
                await _logger.ErrorAsync(ex.Message, ex);
            }
            catch
            {
            }

            // Any exception means activation is treated as not permitted.
            return false;
        }
    }

	/// <summary>
	/// Prepares the product page model.
	/// </summary>
	/// <param name="productId">Product identifier.</param>
	/// <returns>Product page model.</returns>
	public virtual async Task<ProductBundlePanelModel> PrepareProductPanelModelAsync(int productId)
    {
        // Resolves the service collection from the engine container to check whether the product
        // service decorator is registered. This is filled before the product lookup, so the flag
        // is reported even for unknown products.
        var model = new ProductBundlePanelModel
        {
            ProductId = productId,
            PluginEnabled = _settings.Enabled,
            IsDecoratorActive = ProductServiceDecoration
                .IsInChain(EngineContext.Current.Resolve<Microsoft.Extensions.DependencyInjection.IServiceCollection>())
        };

        // License and permission are settled before the product lookup, so even a missing product
        // returns a model with these flags set.
        model.IsLicenseValid = await IsLicenseValidAsync();

        if (!model.IsLicenseValid)
            model.LicenseMessage = await _vsn.GetMessageAboutLicenceAsync();
        model.HasEditPermission = await _permissionService.AuthorizeAsync(StandardPermission.Catalog.PRODUCTS_EDIT);
        // Editing requires both a valid license and the catalog edit permission.
        model.CanEdit = model.IsLicenseValid && model.HasEditPermission;

        var product = await _productService.GetProductByIdAsync(productId);
        // For an unknown product only the license, permission and decorator fields are filled.
        if (product is null)
            return model;

        var bundle = await _bundleService.GetBundleByProductIdAsync(productId);
        if (bundle is not null)
        {
            model.IsBundle = true;
            model.BundleId = bundle.Id;
            model.PriceModeId = bundle.PriceModeId;
            model.DiscountPercent = bundle.DiscountPercent;
            model.SetOldPriceToSum = bundle.SetOldPriceToSum;

            await PreparePriceModesAsync(model.AvailablePriceModes, bundle.PriceModeId);

            // The calculation is done once and passed to PrepareFiguresAsync, so the figures and
            // the warnings below use the same numbers.
            var calculation = await _bundleService.CalculateAsync(bundle);

            model.Figures = await PrepareFiguresAsync(bundle, product, calculation);

            // Only deleted components and components stocked by attributes become panel warnings.
            // When both flags are set, the deleted reason wins.
            foreach (var component in calculation.Components
                .Where(component => component.Deleted || component.ByAttributes))
            {
                var reason = component.Deleted
                    ? await GetResourceAsync("Component.Deleted")
                    : await GetResourceAsync("Component.ByAttributes");

                model.Warnings.Add($"{ComponentLabel(component.Name, component.Sku)}: {reason}");
            }

            model.ItemSearchModel.ProductId = productId;
            model.ItemSearchModel.SetGridPageSize();
            // A bundle product returns here, so the used-in-bundles list and the multipack and
            // bundle eligibility checks are only computed for non-bundle products.
            return model;
        }

        // The product may be a component of other bundles.
        var bundles = await _bundleService.GetBundlesByComponentIdAsync(productId);
        if (bundles.Any())
        {
            // Loads all owning bundle products in one call and indexes them by id for the loop
            // below.
            var bundleProducts = (await _productService.GetProductsByIdsAsync(
                    bundles.Select(item => item.ProductId).ToArray()))
                .ToDictionary(item => item.Id);

            foreach (var item in bundles)
            {
                // Bundles whose product can no longer be loaded are left out of the list.
                if (!bundleProducts.TryGetValue(item.ProductId, out var bundleProduct))
                    continue;

                // Loads the items of each bundle separately to find this product's row. If no row
                // matches, the quantity is shown as 0.
                var component = (await _bundleService.GetItemsAsync(item.Id)).FirstOrDefault(row => row.ComponentProductId == productId);
                model.UsedInBundles.Add(new UsedInBundleModel
                {
                    ProductId = bundleProduct.Id,
                    Name = bundleProduct.Name,
                    Sku = bundleProduct.Sku,
                    Quantity = component?.Quantity ?? 0
                });
            }
        }

        // A null or empty reason from the validator means a multipack may be created. Any other
        // text is inserted into the localized "unavailable" template.
        var multipackReason = await _bundleService.ValidateComponentAsync(null, product);
        model.CanCreateMultipack = string.IsNullOrEmpty(multipackReason);
        if (!model.CanCreateMultipack)
            model.CannotCreateMultipackReason = string.Format(await GetResourceAsync("Multipack.Reason.Unavailable"), multipackReason);

        // Follows the same rule as the multipack check: an empty reason allows the product to be
        // turned into a bundle.
        var bundleReason = await _bundleService.ValidateBundleProductAsync(product);
        model.CanMakeBundle = string.IsNullOrEmpty(bundleReason);
        if (!model.CanMakeBundle)
            model.CannotMakeBundleReason = string.Format(await GetResourceAsync("Bundle.CreateReason.Unavailable"), bundleReason);

        return model;
    }

    /// <summary>
    /// Prepares the administrative KPI section.
    /// </summary>
    /// <param name="bundle">Product bundle.</param>
    /// <param name="bundleProduct">Bundle product.</param>
    /// <param name="calculation">Optional already calculated values.</param>
    /// <returns>KPI section model.</returns>
    public virtual async Task<ProductBundleFiguresModel> PrepareFiguresAsync(
        ProductBundle bundle,
        Product bundleProduct,
        BundleCalculation calculation = null)
    {
        // The bundle is required. The bundle product may be null, in which case the price falls
        // back to the "unknown" text and StockQuantity stays null.
        ArgumentNullException.ThrowIfNull(bundle);

        // Callers that already hold a calculation pass it in to avoid a second calculation.
        // Otherwise it is computed here.
        calculation ??= await _bundleService.CalculateAsync(bundle);

        var model = new ProductBundleFiguresModel();

        // Without a stock limit the bundle's availability does not depend on its components, so an
        // "independent" text replaces the number.
        if (!calculation.HasStockLimit)
        {
            model.StockText = await GetResourceAsync("Figures.Stock.Independent");
        }
        else
        {
            model.StockText = calculation.Stock.ToString(CultureInfo.InvariantCulture);
            // The limiting component is named only when its id is positive and it is present in
            // the calculated components. Otherwise only the stock number is shown.
            var limiting = calculation.Components.FirstOrDefault(component => component.ProductId == calculation.LimitingComponentId);
            if (calculation.LimitingComponentId > 0 && limiting is not null)
                model.StockText += " (" + string.Format(await GetResourceAsync("Figures.Stock.By"), ComponentLabel(limiting.Name, limiting.Sku));
        }

        // An invalid calculated price shows "unknown" instead of a possibly wrong sum.
        model.ComponentsSumText = calculation.PriceIsValid ? await FormatPriceAsync(calculation.ComponentsSum) : await GetResourceAsync("Figures.Unknown");

        // In automatic mode with a valid calculation, the calculated price is shown. For example,
        // price 90 with old price 100 and SetOldPriceToSum gives "90.00" followed by "100.00"
        // inside a pb-discount span, which the view must render as HTML.
        if (bundle.PriceModeId == (int)ProductBundlePriceMode.Automatic && calculation.PriceIsValid)
        {
            model.PriceText = await FormatPriceAsync(calculation.Price);

            if (bundle.SetOldPriceToSum && calculation.OldPrice > 0)
                model.PriceText += $" (<span class=\"pb-discount\">{await FormatPriceAsync(calculation.OldPrice)}</span>)";
        }
        else
        {
            // Fixed mode, or an automatic price that could not be calculated, shows the price
            // stored on the bundle product.
            model.PriceText = bundleProduct is not null ? await FormatPriceAsync(bundleProduct.Price) : await GetResourceAsync("Figures.Unknown");
        }

        model.StockQuantity = bundleProduct?.StockQuantity;

        return model;
    }

    /// <summary>
    /// Prepares a page of calculated bundle contents.
    /// </summary>
    /// <param name="searchModel">Search model.</param>
    /// <returns>Content page.</returns>
    public virtual async Task<ProductBundleItemListModel> PrepareItemListModelAsync(ProductBundleItemSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        // A product that is not a bundle yields an empty, correctly paged grid.
        var bundle = await _bundleService.GetBundleByProductIdAsync(searchModel.ProductId);
        var rows = new List<BundleComponentInfo>();

        // All components are calculated and then paged in memory, so each page request
        // recalculates the whole bundle.
        if (bundle is not null)
            rows = (await _bundleService.CalculateAsync(bundle)).Components.ToList();

        var pagedRows = rows.ToPagedList(searchModel);

        // Deleted components and components without an inventory limit show "-" for stock. A
        // missing EnoughFor value shows "-", and deleted components show "-" for price.
        return await new ProductBundleItemListModel().PrepareToGridAsync(searchModel, pagedRows, () => pagedRows.SelectAwait(async row => new ProductBundleItemModel
        {
            Id = row.ItemId,
            ComponentProductId = row.ProductId,
            ProductName = row.Name,
            Sku = row.Sku,
            Quantity = row.Quantity,
            DisplayOrder = row.DisplayOrder,
            Stock = row.Deleted || row.NoLimit ? "-" : row.Available.ToString(CultureInfo.InvariantCulture),
            EnoughFor = row.EnoughFor.HasValue ? row.EnoughFor.Value.ToString(CultureInfo.InvariantCulture) : "-",
            Price = row.Deleted ? "-" : await FormatPriceAsync(row.Price),
            Notes = await DescribeComponentAsync(row)
        }));
    }

    /// <summary>
    /// Prepares the administrative bundle search model.
    /// </summary>
    /// <param name="searchModel">Search model.</param>
    /// <returns>Prepared search model.</returns>
    public virtual async Task<ProductBundleSearchModel> PrepareBundleSearchModelAsync(ProductBundleSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        searchModel.IsLicenseValid = await IsLicenseValidAsync();
        // Unlike the product panel, CanEdit here reflects only the permission. The license result
        // is reported separately.
        searchModel.CanEdit = await _permissionService.AuthorizeAsync(StandardPermission.Catalog.PRODUCTS_EDIT);
        searchModel.SetGridPageSize();

        return searchModel;
    }

    /// <summary>
    /// Prepares the administrative bundle list.
    /// </summary>
    /// <param name="searchModel">Search model.</param>
    /// <returns>Bundle list model.</returns>
    public virtual async Task<ProductBundleListModel> PrepareBundleListModelAsync(ProductBundleSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        // The grid's one-based page number is passed minus one as the page index.
        var bundles = await _bundleService.SearchBundlesAsync(
            searchModel.SearchName,
            searchModel.SearchSku,
            searchModel.Page - 1,
            searchModel.PageSize);

        // Bundle products for the whole page are fetched in one call and indexed by id.
        var bundleProducts = (await _productService.GetProductsByIdsAsync(
                bundles.Select(bundle => bundle.ProductId).ToArray()))
            .ToDictionary(product => product.Id);

        // Items are loaded once per bundle on the page and cached, so the component lookup and the
        // row projection can share them.
        var itemsByBundleId = new Dictionary<int, IList<ProductBundleItem>>();
        foreach (var bundle in bundles)
            itemsByBundleId[bundle.Id] = await _bundleService.GetItemsAsync(bundle.Id);

        // Component products across all bundles on the page are fetched in one call, with
        // duplicate ids removed.
        var components = (await _productService.GetProductsByIdsAsync(
                itemsByBundleId.Values.SelectMany(items => items).Select(item => item.ComponentProductId).Distinct().ToArray()))
            .ToDictionary(product => product.Id);

        // The mode labels are resolved once, not once per row.
        var fixedText = await GetResourceAsync("PriceMode.Fixed");
        var automaticText = await GetResourceAsync("PriceMode.Automatic");
        string ComponentText(ProductBundleItem item)
        {
            // A component whose product cannot be loaded is shown by its id, for example "3 ×
            // #42". A loaded one gives, for example, "2 × Mug".
            if (!components.TryGetValue(item.ComponentProductId, out var component))
                return $"{item.Quantity} × #{item.ComponentProductId}";

            return $"{item.Quantity} × {component.Name}";
        }

        return await new ProductBundleListModel().PrepareToGridAsync(searchModel, bundles, () => bundles.SelectAwait(async bundle =>
        {
            bundleProducts.TryGetValue(bundle.ProductId, out var bundleProduct);
            var items = itemsByBundleId[bundle.Id];
            // Components are joined with " + ", for example "2 × Mug + 1 × Box". A bundle with no
            // items gives an empty string.
            var contents = string.Join(" + ", items.Select(ComponentText));

            // When the bundle product is missing, the name falls back to "#" plus the product id,
            // stock and price show "-", and Published is false. Stock also shows "-" when
            // inventory is not managed.
            return new ProductBundleModel
            {
                Id = bundle.Id,
                ProductId = bundle.ProductId,
                Name = bundleProduct?.Name ?? $"#{bundle.ProductId}",
                Sku = bundleProduct?.Sku,
                ComponentsCount = items.Count,
                Contents = contents,
                Stock = bundleProduct is not null && bundleProduct.ManageInventoryMethod != ManageInventoryMethod.DontManageStock
                    ? bundleProduct.StockQuantity.ToString(CultureInfo.InvariantCulture)
                    : "-",
                Price = bundleProduct is not null ? await FormatPriceAsync(bundleProduct.Price) : "-",
                PriceMode = bundle.PriceModeId == (int)ProductBundlePriceMode.Automatic ? automaticText : fixedText,
                Published = bundleProduct?.Published ?? false
            };
        }));
    }

    /// <summary>
    /// Prepares the dialog model for creating a multipack.
    /// </summary>
    /// <param name="model">Target model.</param>
    /// <param name="source">Source product.</param>
    /// <param name="setDefaults"><see langword="true" /> to replace previous user input with defaults.</param>
    /// <returns>Prepared model.</returns>
    public virtual async Task<CreateMultipackModel> PrepareCreateMultipackModelAsync(CreateMultipackModel model, Product source, bool setDefaults)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(source);

        model.ProductId = source.Id;
        model.SourceName = source.Name;
        model.SourceSku = source.Sku;
        // Blank configured patterns fall back to the plugin defaults. The patterns and the
        // description are refreshed on every call, whatever setDefaults says.
        model.NamePattern = string.IsNullOrWhiteSpace(_settings.MultipackNamePattern)
            ? ProductBundlesDefaults.DefaultMultipackNamePattern
            : _settings.MultipackNamePattern;
        model.SkuPattern = string.IsNullOrWhiteSpace(_settings.MultipackSkuPattern)
            ? ProductBundlesDefaults.DefaultMultipackSkuPattern
            : _settings.MultipackSkuPattern;
        model.Description = string.Format(await GetResourceAsync("Multipack.Description"), source.Name);

        // When setDefaults is false, the quantity, price mode, discount, name and SKU the user
        // entered are kept as they are.
        if (setDefaults)
        {
            model.Quantity = 2;
            // Any configured default other than Fixed maps to Automatic, so an unknown mode id
            // never reaches the form.
            model.PriceModeId = _settings.DefaultPriceModeId != (int)ProductBundlePriceMode.Fixed
                ? (int)ProductBundlePriceMode.Automatic
                : (int)ProductBundlePriceMode.Fixed;
            model.DiscountPercent = _settings.DefaultDiscountPercent;
            // The default name and SKU are built for the default quantity of 2. For example, a
            // pattern "{N} x{M}" with name "Mug" gives "Mug x2".
            model.Name = ApplyPattern(model.NamePattern, source.Name, source.Sku, model.Quantity);
            model.Sku = ApplyPattern(model.SkuPattern, source.Name, source.Sku, model.Quantity);
        }

        // Clearing first keeps repeated preparation of the same model from duplicating the mode
        // options.
        model.AvailablePriceModes.Clear();
        await PreparePriceModesAsync(model.AvailablePriceModes, model.PriceModeId);

        return model;
    }

    /// <summary>
    /// Prepares the inline storefront content overview model.
    /// </summary>
    /// <param name="bundle">Product bundle.</param>
    /// <param name="bundleProduct">Bundle product.</param>
    /// <returns>Inline storefront overview model.</returns>
    public virtual async Task<BundleContentsModel> PrepareBundleContentsModelAsync(ProductBundle bundle, Product bundleProduct)
    {
        ArgumentNullException.ThrowIfNull(bundle);
        ArgumentNullException.ThrowIfNull(bundleProduct);

        // A zero or negative configured size falls back to the default picture size.
        var pictureSize = _settings.ContentsPictureSize > 0 ? _settings.ContentsPictureSize : ProductBundlesDefaults.DefaultContentsPictureSize;
        var model = new BundleContentsModel { ProductId = bundleProduct.Id, PictureSize = pictureSize };
        var items = await _bundleService.GetItemsAsync(bundle.Id);

        if (items.Any())
        {
            var componentsById = (await _productService.GetProductsByIdsAsync(
                    items.Select(item => item.ComponentProductId).Distinct().ToArray()))
                .ToDictionary(product => product.Id);

            // Sum of the component prices bought separately, in the primary currency and before
            // tax. It is the basis for the savings text.
            var separateSum = 0m;
            var showSavings = _settings.ShowSavings;

            foreach (var item in items)
            {
                // Missing or deleted components are left out of the list and turn off the savings
                // text, because the separate sum would be incomplete.
                if (!componentsById.TryGetValue(item.ComponentProductId, out var component) || component.Deleted)
                {
                    showSavings = false;
                    continue;
                }

                // Quantities below 1 count as 1. For example, price 10 with quantity 3 adds 30,
                // and quantity 0 adds 10.
                separateSum += component.Price * Math.Max(item.Quantity, 1);

                // Unpublished or hidden components, and components blocked by store mapping or
                // ACL, are still listed and still counted in the sum, but get no link.
                var accessible = component.Published && component.VisibleIndividually &&
                    await _storeMappingService.AuthorizeAsync(component) && await _aclService.AuthorizeAsync(component);
                // Only the first product picture is used. Products without pictures get the
                // default picture at the same size.
                var picture = (await _pictureService.GetPicturesByProductIdAsync(component.Id, 1)).FirstOrDefault();
                var pictureUrl = picture is not null
                    ? (await _pictureService.GetPictureUrlAsync(picture, pictureSize)).Url
                    : await _pictureService.GetDefaultPictureUrlAsync(pictureSize);

                model.Items.Add(new BundleContentsItemModel
                {
                    ProductId = component.Id,
                    Name = await _localizationService.GetLocalizedAsync(component, x => x.Name),
                    Url = accessible ? await _nopUrlHelper.RouteGenericUrlAsync(component) : null,
                    PictureUrl = pictureUrl,
                    Quantity = item.Quantity,
                    Sku = _catalogSettings.ShowSkuOnProductDetailsPage ? component.Sku : null
                });
            }

            // Savings appear only when the setting is on, every component was found, the bundle is
            // priced automatically and the discount is positive.
            if (showSavings && bundle.PriceModeId == (int)ProductBundlePriceMode.Automatic && bundle.DiscountPercent > 0)
            {
                // The rounded separate sum minus the bundle product's price. For example, 30 minus
                // 27 gives a saving of 3. A zero or negative result shows no text.
                var saving = await _priceCalculationService.RoundPriceAsync(separateSum) - bundleProduct.Price;
                if (saving > 0)
                {
                    // The saving is put through the product tax calculation before it is converted
                    // to the customer's working currency and formatted into the localized
                    // template.
                    var (savingWithTax, _) = await _taxService.GetProductPriceAsync(bundleProduct, saving);
                    var savingInWorkingCurrency = await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(savingWithTax, await _workContext.GetWorkingCurrencyAsync());
                    var template = await _localizationService.GetResourceAsync($"{ProductBundlesDefaults.PublicResourcePrefix}SavingsFormat");
                    model.SavingsText = string.Format(template, await _priceFormatter.FormatPriceAsync(savingInWorkingCurrency));
                }
            }
        }

        return model;
    }

    /// <summary>
    /// Applies name, SKU and quantity placeholders to a pattern.
    /// </summary>
    /// <param name="pattern">Pattern to apply.</param>
    /// <param name="name">Source name.</param>
    /// <param name="sku">Source SKU.</param>
    /// <param name="quantity">Source quantity.</param>
    /// <returns>Result of the pattern.</returns>
    public virtual string ApplyPattern(string pattern, string name, string sku, int quantity)
    {
        // A null or empty pattern gives an empty string, not the source name.
        if (string.IsNullOrEmpty(pattern))
            return string.Empty;

        // Placeholders match regardless of case and are upper-cased before the switch, so "{n}"
        // works like "{N}". "{M}" is the only remaining match and gives the quantity. Other braces
        // stay as written, and the result is trimmed.
        return System.Text.RegularExpressions.Regex.Replace(
            pattern,
            @"\{(N|SKU|M)\}",
            match => match.Groups[1].Value.ToUpperInvariant() switch
            {
                "N" => name ?? string.Empty,
                "SKU" => sku ?? string.Empty,
                _ => quantity.ToString(CultureInfo.InvariantCulture)
            },
            System.Text.RegularExpressions.RegexOptions.IgnoreCase).Trim();
    }

    #endregion

    #endregion
}
