/*
 * Serves the admin screens and AJAX endpoints that turn a catalog product into a bundle of
 * component products, edit its components and pricing settings, and derive a multipack product
 * from one source product. Every action first turns away users tied to a vendor, and most write
 * actions also check the license through the model factory. Edits follow a fixed sequence: save
 * the item or bundle, call UpdateBundleAsync, then RecalculateAsync, then sync the multipack item
 * count through UpdateNumberOfItemsAsync. JSON actions reply through ResultJson, whose optional
 * figures carry the recalculated stock, component sum and price back to the page. Popup actions
 * re-render plugin views located by Page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.ProductBundles.Domain;
using MelveVo.Plugin.Misc.ProductBundles.Factories;
using MelveVo.Plugin.Misc.ProductBundles.Logger;
using MelveVo.Plugin.Misc.ProductBundles.Models;
using MelveVo.Plugin.Misc.ProductBundles.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Models.Catalog;

namespace MelveVo.Plugin.Misc.ProductBundles.Controllers;

/// <summary>
/// Controller for ProductBundle
/// </summary>
public class ProductBundleAdminController : BaseAdminController
{
    #region Fields

    /// <summary>
    /// nopCommerce's product model factory, reused for the related-product search grid that lists
    /// candidate components.
    /// </summary>
    private readonly IProductModelFactory _productModelFactory;
    /// <summary>
    /// Debug logger, written to only through LogMessageAsync and so only when showDebugInfo is on.
    /// </summary>
    private readonly ZENDATRALogger _zendatraLogger;
    private readonly ILocalizationService _localizationService;
    /// <summary>
    /// Platform log for caught exceptions, written whatever the debug setting is.
    /// </summary>
    private readonly ILogger _logger;
    /// <summary>
    /// Keeps a product's multipack item count in step with its bundle and creates multipack
    /// products.
    /// </summary>
    private readonly IMultipackService _multipackService;
    private readonly INotificationService _notificationService;
    /// <summary>
    /// Builds the plugin's grid and popup models, reports whether the license is valid and formats
    /// the bundle figures returned after saves.
    /// </summary>
    private readonly IProductBundleModelFactory _modelFactory;
    private readonly IProductBundleService _bundleService;
    private readonly IProductService _productService;
    private readonly IWorkContext _workContext;
    /// <summary>
    /// Defaults used when a bundle or multipack is created, plus the debug-logging switch.
    /// </summary>
    private readonly ProductBundlesSettings _settings;
    /// <summary>
    /// Supplies the license message that the list and popup pages show as an error notification.
    /// </summary>
    private readonly TestDataPlugin _testDataPlugin;

    #endregion

    #region Ctor

    /// <summary>
    /// Ctor
    /// </summary>
    public ProductBundleAdminController(IProductModelFactory productModelFactory, ZENDATRALogger zendatraLogger, ILocalizationService localizationService, ILogger logger, IMultipackService multipackService, INotificationService notificationService, IProductBundleModelFactory modelFactory, IProductBundleService bundleService, IProductService productService, IWorkContext workContext, ProductBundlesSettings settings, TestDataPlugin testDataPlugin)
    {
        // Stores the injected services as given, with no null checks, so each dependency must be
        // resolvable by the container.
        this._productModelFactory = productModelFactory;
        this._zendatraLogger = zendatraLogger;
        this._localizationService = localizationService;
        this._logger = logger;
        this._multipackService = multipackService;
        this._notificationService = notificationService;
        this._modelFactory = modelFactory;
        this._bundleService = bundleService;
        this._productService = productService;
        this._workContext = workContext;
        this._settings = settings;
        this._testDataPlugin = testDataPlugin;
    }
    #endregion

    #region Custom sections

    /// <summary>
    /// Builds the virtual path of a plugin view: Page("List") gives
    /// ~/Plugins/MelveVo.Misc.ProductBundles/Admin/Views/List.cshtml, so views are found in the
    /// plugin folder rather than in the admin area's default view locations.
    /// </summary>
    private static string Page(string name)
    {
        return "~/Plugins/MelveVo.Misc.ProductBundles/Admin/Views/" + name + ".cshtml";
    }

    /// <summary>
    /// Looks up a localized resource under the plugin's admin prefix, so
    /// L("Admin.Info.Recalculated") reads AdminResourcePrefix followed by that key; callers fill
    /// any placeholders in the text with string.Format.
    /// </summary>
    private Task<string> L(string name)
    {
        return _localizationService.GetResourceAsync(ProductBundlesDefaults.AdminResourcePrefix + name);
    }

    /// <summary>
    /// Writes a debug line only when showDebugInfo is enabled; otherwise the message is dropped.
    /// </summary>
    private async Task LogMessageAsync(string message)
    {
        if (_settings.showDebugInfo)
        {
            await _zendatraLogger.LogMessageAsync(message);
        }
    }

    /// <summary>
    /// A null or empty license message shows no notification at all.
    /// </summary>
    private async Task ShowPluginErrorNotificationAsync()
    {
        var message = await _testDataPlugin.GetMessageAboutLicenceAsync();
        if (!string.IsNullOrEmpty(message))
        { 
            _notificationService.ErrorNotification(message, true);
        }
    }

    /// <summary>
    /// True when the work context has a current vendor; each action calls this first and denies
    /// vendor accounts before doing anything else.
    /// </summary>
    private async Task<bool> IsVendorAsync()
    {
        return await _workContext.GetCurrentVendorAsync() != null;
    }

    /// <summary>
    /// Shapes the JSON the bundle panel reads: success and message are always present, while stock,
    /// componentsSum, price and stockQuantity are filled only when figures are passed and are null
    /// otherwise.
    /// </summary>
    private JsonResult ResultJson(bool success, string message, ProductBundleFiguresModel figures = null)
    {
        return Json(new
        {
            success,
            message,
            stock = figures?.StockText,
            componentsSum = figures?.ComponentsSumText,
            price = figures?.PriceText,
            stockQuantity = figures?.StockQuantity
        });
    }

    /// <summary>
    /// Shared reply for MakeBundle and SaveBundle when the license check fails: success false with
    /// the general license message.
    /// </summary>
    private async Task<JsonResult> ResultLicenceErrorJsonAsync()
    {
        var msg = await L("License.Error.General");

        return ResultJson(false, msg);
    }

    /// <summary>
    /// Syncs the product's multipack item count after a component change, acting only when the
    /// count was or becomes exactly one. Going from 2 to 1 sets the count to the remaining item's
    /// quantity, 1 to 2 or 1 to 0 removes it, and 3 to 2 changes nothing. Errors are logged and
    /// swallowed, so a failed sync does not fail an edit that is already saved.
    /// </summary>
    private async Task UpdateNumberOfItemsAsync(ProductBundle bundle, int countBefore)
    {
        try
        {
            var itemsAfter = await _bundleService.GetItemsAsync(bundle.Id);
            var countAfter = itemsAfter.Count;

            // Skips the product lookup when neither count is one, since multipack status cannot
            // change then.
            if ((countBefore == 1) || (countAfter == 1))
            {
                var product = await _productService.GetProductByIdAsync(bundle.ProductId);

                // A missing or deleted bundle product is left untouched.
                if ((product != null) && (!product.Deleted))
                {

                    // A bundle with a single component is a multipack;
                    // with any other number of components it stops being one.

                    if (countAfter == 1)
                    {
                        // The single component's quantity becomes the multipack count, so one item
                        // with quantity 6 makes a pack of 6.
                        await _multipackService.SetNumberOfItemsAsync(product, itemsAfter[0].Quantity);
                    }
                    else
                    {
                        await _multipackService.RemoveNumberOfItemsAsync(product);
                    }
                }
            }
        }
        catch (Exception exception)
        {
            await _logger.ErrorAsync($"Recalculate bundle error for bundle ID {bundle.Id}: {exception.Message}", exception);
        }
    }

    /// <summary>
    /// Trims the text, turns commas into dots and parses with the invariant culture, so "12,5" and
    /// " 12.5 " both give 12.5. A comma is always read as the decimal point, so "1,000" gives 1.
    /// Null or blank text counts as a valid zero. The range check is left to the caller.
    /// </summary>
    private static bool TryParseDiscountPercent(string value, out decimal percent)
    {
        value = (value ?? string.Empty).Trim().Replace(',', '.');
        if (string.IsNullOrEmpty(value))
        {
            percent = 0;
            return true;
        }

        return decimal.TryParse(value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out percent);
    }

    /// <summary>
    /// Renders the bundle list page with an empty search model and shows any license notification.
    /// </summary>
    [CheckPermission("Catalog.ProductsView")]
    public async Task<IActionResult> List()
    {
        if (await IsVendorAsync())
            return AccessDeniedView();

        var model = await _modelFactory.PrepareBundleSearchModelAsync(new ProductBundleSearchModel());
        await ShowPluginErrorNotificationAsync();

        return View(Page("List"), model);
    }

    /// <summary>
    /// Grid data source that returns the requested page of bundles as JSON; vendors get the JSON
    /// access-denied reply instead of a view.
    /// </summary>
    [HttpPost]
    [CheckPermission("Catalog.ProductsView")]
    public async Task<IActionResult> List(ProductBundleSearchModel searchModel)
    {
        if (await IsVendorAsync())
            return await AccessDeniedJsonAsync();

        var model = await _modelFactory.PrepareBundleListModelAsync(searchModel);
        
        return Json(model);
    }

    /// <summary>
    /// Recalculates every bundle and reports the checked and updated counts through the two
    /// placeholders of the localized Done message. Any exception becomes an error notification, and
    /// in both cases the user is redirected back to the list.
    /// </summary>
    [HttpPost]
    [CheckPermission("Catalog.ProductsCreateEditDelete")]
    public async Task<IActionResult> RecalculateAll()
    {
        if (await IsVendorAsync())
            return AccessDeniedView();

        try
        {
            var (checkedCount, updatedCount) = await _bundleService.RecalculateAllAsync();

            _notificationService.SuccessNotification(
                string.Format(await L("Admin.List.RecalculateAll.Done"), checkedCount, updatedCount), true);
        }
        catch (Exception exception)
        {
            await _notificationService.ErrorNotificationAsync(exception);
        }

        return RedirectToAction("List");
    }

    /// <summary>
    /// Posobně jako List() pro Related produkty.
    /// </summary>
    [HttpPost]
    [CheckPermission("Catalog.ProductsView")]
    public async Task<IActionResult> ComponentList(ProductBundleItemSearchModel searchModel)
    {
        if (await IsVendorAsync())
            return await AccessDeniedJsonAsync();

        var model = await _modelFactory.PrepareItemListModelAsync(searchModel);

        return Json(model);
    }

    /// <summary>
    /// Posobně jako RelatedProductUpdate() pro Related produkty.
    /// </summary>
    [HttpPost]
    [CheckPermission("Catalog.ProductsCreateEditDelete")]
    public async Task<IActionResult> ComponentUpdate(ProductBundleItemModel model)
    {
        if (await IsVendorAsync())
            return await AccessDeniedJsonAsync();

        if (!await _modelFactory.IsLicenseValidAsync())
        {
            var msg = await L("License.Error.General");

            return ErrorJson(msg);
        }

        var item = await _bundleService.GetItemByIdAsync(model.Id)
            ?? throw new ArgumentException("No item found with the specified id");

        // Quantity is checked only after the item lookup, so an unknown id throws even when the
        // quantity is also invalid.
        if ((model.Quantity < 1) || (model.Quantity > ProductBundlesDefaults.MultipackMaxQuantity))
        {
            var msg = await L("Admin.Error.QuantityInvalid");

            return ErrorJson(msg);
        }

        item.Quantity = model.Quantity;
        item.DisplayOrder = model.DisplayOrder;

        await _bundleService.UpdateItemAsync(item);

        // The bundle is reloaded through the item's bundle id; if it no longer exists, the item
        // stays saved and nothing is recalculated.
        var bundle = await _bundleService.GetBundleByIdAsync(item.ProductBundleId);
        if (bundle != null)
        {
            await _bundleService.UpdateBundleAsync(bundle);
            await _bundleService.RecalculateAsync(bundle);

            // A quantity edit does not change the item count, so the current count serves as the
            // count before. With exactly one component this refreshes the multipack count to the
            // new quantity, for example from 4 to 6.
            int itemsCount = (await _bundleService.GetItemsAsync(bundle.Id)).Count;
            await UpdateNumberOfItemsAsync(bundle, itemsCount);
        }

        // Success is an empty JSON result; errors go out through ErrorJson above.
        return new NullJsonResult();
    }

    /// <summary>
    /// Posobně jako RelatedProductDelete() pro Related produkty.
    /// </summary>
    [HttpPost]
    [CheckPermission("Catalog.ProductsCreateEditDelete")]
    public async Task<IActionResult> ComponentDelete(int id)
    {
        if (await IsVendorAsync())
            return await AccessDeniedJsonAsync();

        var item = await _bundleService.GetItemByIdAsync(id)
            ?? throw new ArgumentException("No item found with the specified id", nameof(id));

        // Counted before the delete so UpdateNumberOfItemsAsync can see a change to or from one
        // component: 2 to 1 makes the remaining item's quantity the multipack count.
        var countBefore = (await _bundleService.GetItemsAsync(item.ProductBundleId)).Count;

        await _bundleService.DeleteItemAsync(item);

        // The bundle id comes from the in-memory item object, which can still be read after its
        // row is deleted.
        var bundle = await _bundleService.GetBundleByIdAsync(item.ProductBundleId);
        if (bundle != null)
        {
            await _bundleService.UpdateBundleAsync(bundle);
            await _bundleService.RecalculateAsync(bundle);

            await UpdateNumberOfItemsAsync(bundle, countBefore);
        }

        return new NullJsonResult();
    }

    /// <summary>
    /// Opens the add-component popup with the platform's related-product search model. An invalid
    /// license only sets the banner text and still shows the search; the save handler is what
    /// blocks the add.
    /// </summary>
    [CheckPermission("Catalog.ProductsCreateEditDelete")]
    public async Task<IActionResult> ComponentAddPopup(int productId)
    {
        if (await IsVendorAsync())
            return AccessDeniedView();

        if (!await _modelFactory.IsLicenseValidAsync())
            ViewBag.LicenceError = await L("License.Error.DemoPeriod");

        var model = await _productModelFactory.PrepareAddRelatedProductSearchModelAsync(new AddRelatedProductSearchModel());
        await ShowPluginErrorNotificationAsync();

        return View(Page("AddComponentProduct"), model);
    }

    /// <summary>
    /// Search results for the add-component popup, built by the platform's related-product list
    /// builder.
    /// </summary>
    [HttpPost]
    [CheckPermission("Catalog.ProductsView")]
    public async Task<IActionResult> ComponentAddPopupList(AddRelatedProductSearchModel searchModel)
    {
        if (await IsVendorAsync())
            return await AccessDeniedJsonAsync();

        var model = await _productModelFactory.PrepareAddRelatedProductListModelAsync(searchModel);

        return Json(model);
    }

    /// <summary>
    /// Adds the products ticked in the popup to the bundle of model.ProductId.
    /// FormValueRequired("save") selects this overload only for posts that carry the save value.
    /// Each candidate is checked by the bundle service; rejected ones are collected with their
    /// reason in ViewBag.Skipped, and accepted ones get quantity 1 and the next display orders.
    /// </summary>
    [HttpPost]
    [FormValueRequired("save")]
    [CheckPermission("Catalog.ProductsCreateEditDelete")]
    public async Task<IActionResult> ComponentAddPopup(AddRelatedProductModel model)
    {
        if (await IsVendorAsync())
            return AccessDeniedView();

        // With an invalid license nothing is added, and the popup is shown again with the
        // demo-period message and a fresh search model.
        if (!await _modelFactory.IsLicenseValidAsync())
        {
            ViewBag.LicenceError = await L("License.Error.DemoPeriod");
            return View(Page("AddComponentProduct"), await _productModelFactory.PrepareAddRelatedProductSearchModelAsync(new AddRelatedProductSearchModel()));
        }

        var skipped = new List<string>();

        var bundle = await _bundleService.GetBundleByProductIdAsync(model.ProductId);
        // A product that is not a bundle gives one skipped message and no inserts, but the grid
        // refresh below is still requested.
        if (bundle == null)
        {
            skipped.Add(await L("Admin.Error.ProductIsNotBundle"));
        }
        else
        {
            var selectedProducts = await _productService.GetProductsByIdsAsync(model.SelectedProductIds.ToArray());

            // Stávající maximum DisplayOrder v bundlu jako startovací bod — nové
            // komponenty se přidají na konec existujícího seznamu.
            var itemsBefore = await _bundleService.GetItemsAsync(bundle.Id);
            // With existing orders 0 and 3 this gives 3, so new items get 4, 5 and so on; an empty
            // bundle yields -1, so new items start at 0.
            var displayOrder = itemsBefore.Select(item => item.DisplayOrder).DefaultIfEmpty(-1).Max();

            int added = 0;
            foreach (var product in selectedProducts)
            {
                // Doménová pravidla řeší ProductBundleService.
                var error = await _bundleService.ValidateComponentAsync(bundle, product);
                // A non-empty error skips this product, and its name and reason fill the two
                // placeholders of ComponentSkipped.
                if (!string.IsNullOrEmpty(error))
                {
                    skipped.Add(string.Format(await L("Admin.Error.ComponentSkipped"), product.Name, error));
                    continue;
                }

                await _bundleService.InsertItemAsync(new ProductBundleItem
                {
                    ProductBundleId = bundle.Id,
                    ComponentProductId = product.Id,
                    Quantity = 1,
                    DisplayOrder = ++displayOrder
                });
                added++;
            }

            // Bundle save, recalculation and multipack sync run only when at least one item was
            // inserted; itemsBefore.Count is the count taken before the loop.
            if (added > 0)
            {
                await _bundleService.UpdateBundleAsync(bundle);
                await _bundleService.RecalculateAsync(bundle);

                await UpdateNumberOfItemsAsync(bundle, itemsBefore.Count);

                await LogMessageAsync($"ComponentAdd OK: bundle {bundle.Id}, added {added}");
            }
        }

        // RefreshGrid is set even when every product was skipped, so the page reloads the
        // component grid after any save.
        ViewBag.RefreshGrid = true;
        ViewBag.Skipped = skipped;

        return View(Page("AddComponentProduct"), new AddRelatedProductSearchModel());
    }

    /// <summary>
    /// Turns a product into a bundle. An existing bundle is reported as success with the same
    /// message a new one gets, and nothing is inserted. Otherwise the service's rejection reason
    /// fills the CannotMakeBundle message. A valid product gets a new bundle with default settings,
    /// which is then recalculated. Exceptions are logged and their message is returned with success
    /// false.
    /// </summary>
    [HttpPost]
    [CheckPermission("Catalog.ProductsCreateEditDelete")]
    public async Task<IActionResult> MakeBundle(int productId)
    {
        if (await IsVendorAsync())
            return await AccessDeniedJsonAsync();

        if (!await _modelFactory.IsLicenseValidAsync())
            return await ResultLicenceErrorJsonAsync();

        try
        {
            var product = await _productService.GetProductByIdAsync(productId);

            var existing = await _bundleService.GetBundleByProductIdAsync(productId);
            if (existing != null)
            {
                var msg = await L("Admin.Info.MadeBundle");
                return ResultJson(true, msg);
            }

            var reason = await _bundleService.ValidateBundleProductAsync(product);
            if (!string.IsNullOrEmpty(reason))
            {
                var msg = await L("Admin.Error.CannotMakeBundle");
                return ResultJson(false, string.Format(msg, reason));
            }

            // Any default other than Fixed becomes Automatic; the default discount applies only to
            // Automatic, and Fixed bundles store zero.
            var priceModeId = _settings.DefaultPriceModeId != (int)ProductBundlePriceMode.Fixed ?
                (int)ProductBundlePriceMode.Automatic : (int)ProductBundlePriceMode.Fixed;
            var bundle = new ProductBundle
            {
                ProductId = product.Id,
                PriceModeId = priceModeId,
                DiscountPercent = priceModeId == (int)ProductBundlePriceMode.Automatic ? _settings.DefaultDiscountPercent : decimal.Zero,
                SetOldPriceToSum = _settings.DefaultSetOldPriceToSum,
            };

            await _bundleService.InsertBundleAsync(bundle);

            await _bundleService.RecalculateAsync(bundle, null, true);

            // Traced only when debug logging is enabled.
            await LogMessageAsync($"MakeBundle OK: product {product.Id} '{product.Sku}' -> bundle {bundle.Id}");

            var okMsg = await L("Admin.Info.MadeBundle");

            return ResultJson(true, okMsg);
        }
        catch (Exception exception)
        {
            await _logger.ErrorAsync(exception.Message, exception);
            return ResultJson(false, exception.Message);
        }
    }

    /// <summary>
    /// Dissolves the product's bundle. When there is none, it still returns the dissolved message
    /// as success, so repeating the call gives the same reply.
    /// </summary>
    [HttpPost]
    [CheckPermission("Catalog.ProductsCreateEditDelete")]
    public async Task<IActionResult> RemoveBundle(int productId)
    {
        if (await IsVendorAsync())
            return await AccessDeniedJsonAsync();

        try
        {
            var bundle = await _bundleService.GetBundleByProductIdAsync(productId);
            if (bundle != null)
            {
                await _bundleService.DeleteBundleAsync(bundle);
                await LogMessageAsync($"RemoveBundle OK: product {productId}, bundle {bundle.Id}");
            }

            var msg = await L("Admin.Info.DissolvedBundle");

            return ResultJson(true, msg);
        }
        catch (Exception exception)
        {
            await _logger.ErrorAsync(exception.Message, exception);
            return ResultJson(false, exception.Message);
        }
    }

    /// <summary>
    /// Saves a bundle's price mode, discount and old-price flag from the panel, then recalculates
    /// and returns fresh figures so the page can update its values in place.
    /// </summary>
    [HttpPost]
    [CheckPermission("Catalog.ProductsCreateEditDelete")]
    public async Task<IActionResult> SaveBundle(int productId, int priceModeId, string discountPercent, bool setOldPriceToSum)
    {
        if (await IsVendorAsync())
            return await AccessDeniedJsonAsync();

        if (!await _modelFactory.IsLicenseValidAsync())
            return await ResultLicenceErrorJsonAsync();

        try
        {
            var bundle = await _bundleService.GetBundleByProductIdAsync(productId);
            if (bundle == null)
            {
                var msg = await L("Admin.Error.ProductIsNotBundle");
                return ResultJson(false, msg);
            }

            // Any mode id other than Fixed is stored as Automatic, so an unknown value such as 7
            // becomes Automatic.
            priceModeId = priceModeId == (int)ProductBundlePriceMode.Fixed ?
                (int)ProductBundlePriceMode.Fixed : (int)ProductBundlePriceMode.Automatic;

            // The discount must parse and lie between 0 and MaxDiscountPercent inclusive. It is
            // checked even in Fixed mode, where zero is stored instead.
            if (!TryParseDiscountPercent(discountPercent, out var percent) ||
                (percent < 0) || (percent > ProductBundlesDefaults.MaxDiscountPercent))
            {
                var msg = await L("Admin.Error.DiscountPercentInvalid");

                return ResultJson(false, msg);
            }

            // Captured before the bundle is changed, so the code below can see Automatic mode with
            // old-price management being switched off.
            var wasManagingOldPrice = (bundle.PriceModeId == (int)ProductBundlePriceMode.Automatic) && bundle.SetOldPriceToSum;

            bundle.PriceModeId = priceModeId;
            bundle.DiscountPercent = priceModeId == (int)ProductBundlePriceMode.Automatic ? percent : decimal.Zero;
            bundle.SetOldPriceToSum = setOldPriceToSum;

            await _bundleService.UpdateBundleAsync(bundle);

            // Turning the old-price management off must release a price this plugin
            // wrote earlier: an edit cycle that only releases is otherwise a no-op.
            var managesOldPrice = (bundle.PriceModeId == (int)ProductBundlePriceMode.Automatic) && bundle.SetOldPriceToSum;
            // Only the change from managing to not managing clears OldPrice, for example a switch
            // to Fixed while the flag is on. An old price that is already zero is not written
            // again.
            if (wasManagingOldPrice && !managesOldPrice)
            {
                var released = await _productService.GetProductByIdAsync(productId);
                if ((released != null) && !released.Deleted && (released.OldPrice != decimal.Zero))
                {
                    released.OldPrice = decimal.Zero;
                    released.UpdatedOnUtc = DateTime.UtcNow;
                    await _productService.UpdateProductAsync(released);
                }
            }

            // Recalculation runs after the release, and the product is reloaded afterwards so the
            // figures show what the recalculation wrote.
            await _bundleService.RecalculateAsync(bundle);
            var freshProduct = await _productService.GetProductByIdAsync(productId);
            var figures = await _modelFactory.PrepareFiguresAsync(bundle, freshProduct);

            var okMsg = await L("Admin.Info.SavedSettings");

            return ResultJson(true, okMsg, figures);
        }
        catch (Exception exception)
        {
            await _logger.ErrorAsync(exception.Message, exception);
            return ResultJson(false, exception.Message);
        }
    }

    /// <summary>
    /// Recalculates the bundle values for the given product.
    /// </summary>
    [HttpPost]
    [CheckPermission("Catalog.ProductsCreateEditDelete")]
    public async Task<IActionResult> Recalculate(int productId)
    {
        // Returns figures from the product reloaded after recalculation, or success false when the
        // product has no bundle; this action makes no license check.
        if (await IsVendorAsync())
            return await AccessDeniedJsonAsync();

        try
        {
            var bundle = await _bundleService.GetBundleByProductIdAsync(productId);
            if (bundle == null)
            {
                var msg = await L("Admin.Error.ProductIsNotBundle");
                return ResultJson(false, msg);
            }

            await _bundleService.RecalculateAsync(bundle);
            var product = await _productService.GetProductByIdAsync(productId);
            var figures = await _modelFactory.PrepareFiguresAsync(bundle, product);
            var okMsg = await L("Admin.Info.Recalculated");

            return ResultJson(true, okMsg, figures);
        }
        catch (Exception exception)
        {
            await _logger.ErrorAsync(exception.Message, exception);
            return ResultJson(false, exception.Message);
        }
    }

    #endregion

    #region Multipack creation

    /// <summary>
    /// Opens the multipack popup for a source product. A missing or deleted product shows a
    /// not-found error with a bare model. An invalid license only sets the error text, and the form
    /// is still prepared from the source, with true passed here and false on the postback paths.
    /// </summary>
    [CheckPermission("Catalog.ProductsCreateEditDelete")]
    public async Task<IActionResult> CreateMultipackPopup(int productId)
    {
        if (await IsVendorAsync())
            return AccessDeniedView();

        var source = await _productService.GetProductByIdAsync(productId);

        if ((source == null) || source.Deleted)
        {
            ViewBag.PopupError = await L("Admin.Error.ProductNotFound");
            return View(Page("CreateMultipack"), new CreateMultipackModel { ProductId = productId });
        }
        if (!await _modelFactory.IsLicenseValidAsync())
            ViewBag.PopupError = await L("License.Error.General");

        var model = await _modelFactory.PrepareCreateMultipackModelAsync(new CreateMultipackModel(), source, true);
        await ShowPluginErrorNotificationAsync();

        return View(Page("CreateMultipack"), model);
    }

    /// <summary>
    /// Creates the multipack after checking the source and the license again. With a valid model,
    /// the multipack service builds the product from the form values plus the default old-price
    /// setting. On success, the popup is re-rendered with RefreshPage and NewProductId set.
    /// </summary>
    [HttpPost]
    [CheckPermission("Catalog.ProductsCreateEditDelete")]
    public async Task<IActionResult> CreateMultipackPopup(CreateMultipackModel model)
    {
        if (await IsVendorAsync())
            return AccessDeniedView();

        var source = await _productService.GetProductByIdAsync(model.ProductId);

        if ((source == null) || source.Deleted)
        {
            ViewBag.PopupError = await L("Admin.Error.ProductNotFound");
            return View(Page("CreateMultipack"), model);
        }

        if (!await _modelFactory.IsLicenseValidAsync())
        {
            ViewBag.PopupError = await L("License.Error.DemoPeriod");
            model = await _modelFactory.PrepareCreateMultipackModelAsync(model, source, false);
            return View(Page("CreateMultipack"), model);
        }

        if (ModelState.IsValid)
        {
            try
            {
                var multipack = await _multipackService.CreateMultipackAsync(source, model.Quantity, model.Name, model.Sku, model.PriceModeId, model.DiscountPercent,
                    _settings.DefaultSetOldPriceToSum);

                _notificationService.SuccessNotification(string.Format(await L("Admin.Info.CreatedMultipack"), multipack.Name), true);
                ViewBag.RefreshPage = true;
                ViewBag.NewProductId = multipack.Id;

                return View(Page("CreateMultipack"), model);
            }
            catch (NopException exception)
            {
                // A NopException is shown on the form without being logged; other exceptions are
                // logged as well. Both cases, like an invalid model, fall through to preparing the
                // model again and redisplaying the form.
                ModelState.AddModelError(string.Empty, exception.Message);
            }
            catch (Exception exception)
            {
                await _logger.ErrorAsync(exception.Message, exception);
                ModelState.AddModelError(string.Empty, exception.Message);
            }
        }

        model = await _modelFactory.PrepareCreateMultipackModelAsync(model, source, false);
        return View(Page("CreateMultipack"), model);
    }

    #endregion
}
