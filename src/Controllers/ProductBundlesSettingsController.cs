/*
 * Serves the admin settings page of the product bundles plugin and handles its save and
 * maintenance actions: creating the "Number of items" specification attribute, reinstalling locale
 * resources, clearing or downloading the diagnostic log, and extending the trial. Every action
 * requires the manage-settings permission. Most actions finish by redirecting to the GET Configure
 * action, which rebuilds the page from stored settings. PrepareModelAsync either builds the view
 * model fresh from ProductBundlesSettings or keeps a posted model that failed validation, then
 * fills status fields and dropdown lists. Saving writes the settings and drops the cached settings
 * dictionary before any other step, and it recalculates all bundles only when Enabled changes from
 * false to true.
 */
using MelveVo.Plugin.Misc.ProductBundles.Domain;
using MelveVo.Plugin.Misc.ProductBundles.Factories;
using MelveVo.Plugin.Misc.ProductBundles.Infrastructure;
using MelveVo.Plugin.Misc.ProductBundles.Logger;
using MelveVo.Plugin.Misc.ProductBundles.Models;
using MelveVo.Plugin.Misc.ProductBundles.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.ProductBundles.Controllers
{
    public class ProductBundlesSettingsController : BaseAdminController
    {
        #region Fields

        /// <summary>
        /// Writes, reads and empties the diagnostic log file that GetLogFile and ClearLogFile act
        /// on. LogMessageAboutSettAsync writes to it only when showDebugInfo is set.
        /// </summary>
        private readonly FNSLogger _fnsLogger;
        private readonly ILocalizationService _localizationService;
        private readonly IMultipackService _multipackService;
        private readonly INopFileProvider _fileProvider;
        private readonly INotificationService _notificationService;
        private readonly IProductBundleModelFactory _modelFactory;
        private readonly IProductBundleService _bundleService;
        private readonly ISettingService _settingService;
        private readonly ISpecificationAttributeService _specificationAttributeService;
        private readonly IStaticCacheManager _staticCacheManager;
        /// <summary>
        /// Provides the license status, store URL, trial end and license message shown on the page,
        /// and performs trial renewal. After a failed renewal, its debug text and error list are
        /// read back through GetDebug, HasErrors and GetErrors.
        /// </summary>
        private readonly TestDataPlugin _testDataPlugin;

        #endregion

        #region Ctor

        public ProductBundlesSettingsController(
            FNSLogger fnsLogger,
            ILocalizationService localizationService,
            IMultipackService multipackService,
            INopFileProvider fileProvider,
            INotificationService notificationService,
            IProductBundleModelFactory modelFactory,
            IProductBundleService bundleService,
            ISettingService settingService,
            ISpecificationAttributeService specificationAttributeService,
            IStaticCacheManager staticCacheManager,
            TestDataPlugin vsn)
        {
            _fnsLogger = fnsLogger;
            _localizationService = localizationService;
            _multipackService = multipackService;
            _fileProvider = fileProvider;
            _notificationService = notificationService;
            _modelFactory = modelFactory;
            _bundleService = bundleService;
            _settingService = settingService;
            _specificationAttributeService = specificationAttributeService;
            _staticCacheManager = staticCacheManager;
            // The constructor parameter vsn is kept as _testDataPlugin.
            _testDataPlugin = vsn;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Opens the settings page.
        /// </summary>
        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> Configure()
        {
            // The locale resources are updated before PrepareModelAsync runs, and
            // PrepareModelAsync reads the "NotSelected" resource text.
            await InstallLocaleResources.UpdateAsync(false);
            var model = await PrepareModelAsync();
            // Adds an error notification only when a non-empty message comes back, so a normal
            // license status adds nothing to the page.
            await CheckLicenseStatus();
            return View(PluginView(ProductBundlesDefaults.ViewPaths.Configure), model);
        }

        /// <summary>
        /// Saves settings and re-prices all bundles if the plugin was just switched on.
        /// </summary>
        /// <param name="model">Posted model.</param>
        [HttpPost]
        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> Configure(ConfigurationModel model)
        {            
            // Both bounds are inclusive: 0 and MaxDiscountPercent are accepted and -1 is rejected.
            // The error is attached to the field itself so the view can show it next to the input.
            if (model.DefaultDiscountPercent < 0 || model.DefaultDiscountPercent > ProductBundlesDefaults.MaxDiscountPercent)
                ModelState.AddModelError(nameof(model.DefaultDiscountPercent),
                    await _localizationService.GetResourceAsync("Admin.Plugins.TorlaRio.ProductBundles.Config.DefaultDiscount.Invalid"));

            // Nothing is saved on invalid input. The posted model is passed back in, so the user's
            // entries are kept and only the status fields and lists are refilled.
            if (!ModelState.IsValid)
            {
                model = await PrepareModelAsync(model);
                return View(PluginView(ProductBundlesDefaults.ViewPaths.Configure), model);
            }

            var settings = await _settingService.LoadSettingAsync<ProductBundlesSettings>();
            // The old flag has to be captured before the model overwrites it, because the
            // recalculation below compares the old and new values.
            var wasEnabled = settings.Enabled;

            settings.Enabled = model.Enabled;
            // Any id other than Automatic is stored as Fixed. For example, a posted 7 saves as
            // Fixed, and only the exact Automatic id stays Automatic.
            settings.DefaultPriceModeId = model.DefaultPriceModeId != (int)ProductBundlePriceMode.Automatic
                ? (int)ProductBundlePriceMode.Fixed : (int)ProductBundlePriceMode.Automatic;
            settings.DefaultDiscountPercent = model.DefaultDiscountPercent;
            settings.DefaultSetOldPriceToSum = model.DefaultSetOldPriceToSum;
            // A blank or whitespace-only pattern falls back to the default. Any other pattern is
            // trimmed, so "  X " is saved as "X".
            settings.MultipackNamePattern = string.IsNullOrWhiteSpace(model.MultipackNamePattern)
                ? ProductBundlesDefaults.DefaultMultipackNamePattern : model.MultipackNamePattern.Trim();
            settings.MultipackSkuPattern = string.IsNullOrWhiteSpace(model.MultipackSkuPattern)
                ? ProductBundlesDefaults.DefaultMultipackSkuPattern : model.MultipackSkuPattern.Trim();
            settings.ShowContentsOnProductPage = model.ShowContentsOnProductPage;
            // Only a zone from ProductPageWidgetZones is accepted, and any unlisted value is
            // replaced by the default zone.
            settings.ProductPageWidgetZone = ProductBundlesDefaults.ProductPageWidgetZones.Contains(model.ProductPageWidgetZone)
                ? model.ProductPageWidgetZone : ProductBundlesDefaults.DefaultProductPageWidgetZone;
            // A size of 0 or less is replaced by the default size. A value such as 120 is kept as
            // it is.
            settings.ContentsPictureSize = model.ContentsPictureSize > 0
                ? model.ContentsPictureSize : ProductBundlesDefaults.DefaultContentsPictureSize;
            settings.ShowSavings = model.ShowSavings;
            settings.AddContentsToOrderItems = model.AddContentsToOrderItems;
            // Negative ids are clamped to 0, which is the value of the "not selected" option that
            // PrepareModelAsync puts first in the attribute list.
            settings.NumberOfItemsSpecificationAttributeId = Math.Max(model.NumberOfItemsSpecificationAttributeId, 0);
            settings.showDebugInfo = model.showDebugInfo;
            // A null serial number is stored as an empty string. Any other value is trimmed.
            settings.SerialNumber = model.SerialNumber?.Trim() ?? string.Empty;

            await _settingService.SaveSettingAsync(settings);
            // Removing the cached all-settings dictionary makes later reads see the values just
            // saved.
            await _staticCacheManager.RemoveAsync(NopSettingsDefaults.SettingsAllAsDictionaryCacheKey);

            // This runs only after the new settings are stored and the cache entry is removed.
            await _testDataPlugin.RefreshRegisterAsync();

            _notificationService.SuccessNotification(
                await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

            //recalculate all bundles when the plugin gets switched on
            if (!wasEnabled && settings.Enabled)
            {
                try
                {
                    // Only the false-to-true change of Enabled triggers this, so saving while
                    // already enabled skips it. The two counts fill placeholders {0} and {1} of
                    // the localized note. A failure here shows an error, but the settings stay
                    // saved and the redirect still happens.
                    var (checkedCount, updatedCount) = await _bundleService.RecalculateAllAsync();
                    _notificationService.SuccessNotification(
                        string.Format(
                            await _localizationService.GetResourceAsync("Admin.Plugins.TorlaRio.ProductBundles.Config.RecalculateAll.Note"),
                            checkedCount, updatedCount));
                }
                catch (Exception ex)
                {
                    await _notificationService.ErrorNotificationAsync(ex);
                }
            }

            // Redirecting after the post means a browser refresh reloads the page instead of
            // resubmitting the form.
            return RedirectToSettingsPage();
        }

        /// <summary>
        /// Creates the "Number of items" specification attribute if it does not exist yet.
        /// </summary>
        [HttpPost]
        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> CreateNumberOfItemsAttribute()
        {
            try
            {
                // The returned attribute's Id is stored as the selected number-of-items attribute.
                var specificationAttribute = await _multipackService.EnsureNumberOfItemsAttributeAsync();

                var settings = await _settingService.LoadSettingAsync<ProductBundlesSettings>();
                settings.NumberOfItemsSpecificationAttributeId = specificationAttribute.Id;
                // Only this one property is saved, through the selector overload, so other
                // settings are not rewritten.
                await _settingService.SaveSettingAsync(settings, settings2 => settings2.NumberOfItemsSpecificationAttributeId);
                // The setting service cache and the static all-settings dictionary are both
                // cleared, so the next page load shows the new selection.
                await _settingService.ClearCacheAsync();
                await _staticCacheManager.RemoveAsync(NopSettingsDefaults.SettingsAllAsDictionaryCacheKey);

                _notificationService.SuccessNotification(
                    await _localizationService.GetResourceAsync("Admin.Plugins.TorlaRio.ProductBundles.Multipack.NumberOfItems.Created"));
                // The log line has the form "id:name" and is written only when showDebugInfo is
                // on.
                await LogMessageAboutSettAsync($"Number of items attribute was created as {specificationAttribute.Id}:{specificationAttribute.Name}");

            }
            catch (Exception ex)
            {
                // A failure at any step is reported the same way. Steps that completed before the
                // exception are not undone.
                await _notificationService.ErrorNotificationAsync(ex);
            }

            return RedirectToSettingsPage();
        }

        /// <summary>
        /// Inserts/updates the plugin locale resources.
        /// </summary>
        [HttpPost]
        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> RestoreDefaultResources()
        {
            try
            {
                // Reinstalls the plugin's locale resources. Any exception becomes an error
                // notification instead of an error page.
                await InstallLocaleResources.InstallAsync();
                _notificationService.SuccessNotification(
                    await _localizationService.GetResourceAsync("Admin.Plugins.TorlaRio.ProductBundles.Config.LogFile.RestoreResources.Success"));
            }
            catch (Exception ex)
            {
                await _notificationService.ErrorNotificationAsync(ex);
            }

            return RedirectToSettingsPage();
        }

        /// <summary>
        /// Empties the diagnostic log file.
        /// </summary>
        [HttpPost]
        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public IActionResult ClearLogFile()
        {
            // The log is emptied without any notification, and the redirect just reloads the page.
            _fnsLogger.ClearLogFile();
            return RedirectToSettingsPage();
        }

        /// <summary>
        /// Downloads the diagnostic log file.
        /// </summary>
        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> GetLogFile()
        {
            // When the content is null, the action redirects with no message. Otherwise the file
            // is sent as text/plain, named after the file name part of the logger's path.
            var content = await _fnsLogger.ReadAllBytesAsync();
            if (content != null)
                return File(content, MimeTypes.TextPlain, _fileProvider.GetFileName(_fnsLogger.GetLogFilePath()));

            return RedirectToSettingsPage();
        }

        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> ExtendTrial()
        {
            // A failed renewal writes the debug text (only when showDebugInfo is set) and shows
            // each error as its own notification. A success shows a fixed message.
            var res = await _testDataPlugin.RenewTrialPeriodAsync();
            if (!res)
            {                
                await LogMessageAboutSettAsync(_testDataPlugin.GetDebug());
                if (_testDataPlugin.HasErrors())
                {
                    foreach (var error in _testDataPlugin.GetErrors())
                    {
                        _notificationService.ErrorNotification(error);
                    }
                }
            }
            else
            {
                _notificationService.SuccessNotification("Trial period and catalog were extended successfully!");
            }

            return RedirectToSettingsPage();
        }

        private static string PluginView(string view)
        {
            // For a view named "Configure", this returns ControllerPath + "/Configure.cshtml".
            return $"{ProductBundlesDefaults.ViewPaths.ControllerPath}/{view}.cshtml";
        }

        private IActionResult RedirectToSettingsPage()
        {
            // Always targets the GET Configure action of this controller in the admin area.
            return RedirectToAction("Configure", "ProductBundlesSettings",
                new { area = AreaNames.ADMIN });
        }

        private async Task LogMessageAboutSettAsync(string message)
        {
            // The settings are reloaded on each call, so the flag reflects the latest save,
            // including one made earlier in the same request.
            var settings = await _settingService.LoadSettingAsync<ProductBundlesSettings>();
            if (settings.showDebugInfo)
                await _fnsLogger.LogMessageAsync(message);
        }

        private async Task CheckLicenseStatus()
        {
            var licenseMessage = await _testDataPlugin.GetMessageAboutLicenceAsync();

            if (!string.IsNullOrEmpty(licenseMessage))
                _notificationService.ErrorNotification(licenseMessage);
        }

        /// <summary>
        /// Prepares the configuration model.
        /// </summary>
        /// <param name="model">Existing model (e.g. with posted input) or null to build a fresh one from settings.</param>
        private async Task<ConfigurationModel> PrepareModelAsync(ConfigurationModel model = null)
        {
            // The settings are loaded even when a model is passed in, but they are used only to
            // build a fresh model.
            var settings = await _settingService.LoadSettingAsync<ProductBundlesSettings>();
            if (model == null)
            {
                model = new ConfigurationModel
                {
                    Enabled = settings.Enabled,
                    DefaultPriceModeId = settings.DefaultPriceModeId,
                    DefaultDiscountPercent = settings.DefaultDiscountPercent,
                    DefaultSetOldPriceToSum = settings.DefaultSetOldPriceToSum,
                    MultipackNamePattern = settings.MultipackNamePattern,
                    MultipackSkuPattern = settings.MultipackSkuPattern,
                    ShowContentsOnProductPage = settings.ShowContentsOnProductPage,
                    ProductPageWidgetZone = settings.ProductPageWidgetZone,
                    ContentsPictureSize = settings.ContentsPictureSize,
                    ShowSavings = settings.ShowSavings,
                    AddContentsToOrderItems = settings.AddContentsToOrderItems,
                    NumberOfItemsSpecificationAttributeId = settings.NumberOfItemsSpecificationAttributeId,
                    showDebugInfo = settings.showDebugInfo,
                    SerialNumber = settings.SerialNumber
                };
            }

            model.LicenseStatus = await _testDataPlugin.GetLicenseStatusAsync();
            model.StoreUrl = await _testDataPlugin.GetStoreUrlAsync();
            model.TrialPeriodEnd = _testDataPlugin.GetTrialPeriodEnd();
            // Checks whether ProductServiceDecoration is in the service collection resolved from
            // the engine context, and reports the result on the page.
            model.IsDecoratorActive = ProductServiceDecoration
                .IsInChain(EngineContext.Current.Resolve<IServiceCollection>());
            
            try
            {
                // If loading bundles fails, BundlesCount keeps its default value and an error is
                // shown, but the page still renders.
                model.BundlesCount = (await _bundleService.GetAllBundlesAsync()).Count;
            }
            catch (Exception ex)
            {
                await _notificationService.ErrorNotificationAsync(ex);
            }

            // The lists are cleared before filling, so preparing an existing model again never
            // duplicates entries.
            model.AvailablePriceModes.Clear();
            await _modelFactory.PreparePriceModesAsync(model.AvailablePriceModes, model.DefaultPriceModeId);

            model.AvailableWidgetZones.Clear();
            foreach (var zone in ProductBundlesDefaults.ProductPageWidgetZones)
            {
                model.AvailableWidgetZones.Add(new SelectListItem
                {
                    Value = zone,
                    Text = zone,
                    Selected = zone == model.ProductPageWidgetZone
                });
            }

            model.AvailableSpecificationAttributes.Clear();
            // The "0" option lines up with the 0 that Configure stores for a missing or negative
            // attribute id.
            model.AvailableSpecificationAttributes.Add(new SelectListItem
            {
                Value = "0",
                Text = await _localizationService.GetResourceAsync("Admin.Plugins.TorlaRio.ProductBundles.Config.NumberOfItems.NotSelected")
            });

            var specificationAttributes = await _specificationAttributeService.GetAllSpecificationAttributesAsync();
            foreach (var specificationAttribute in specificationAttributes)
            {
                model.AvailableSpecificationAttributes.Add(new SelectListItem
                {
                    Value = specificationAttribute.Id.ToString(),
                    Text = specificationAttribute.Name,
                    Selected = specificationAttribute.Id == model.NumberOfItemsSpecificationAttributeId
                });

                // The name of the matching attribute is copied. With id 0, or an id that no longer
                // exists, nothing matches.
                if (specificationAttribute.Id == model.NumberOfItemsSpecificationAttributeId)
                    model.NumberOfItemsAttributeName = specificationAttribute.Name;
            }

            // When no attribute matched, the default attribute name is shown instead.
            if (string.IsNullOrEmpty(model.NumberOfItemsAttributeName))
                model.NumberOfItemsAttributeName = ProductBundlesDefaults.NumberOfItemsAttributeName;

            return model;
        }

        #endregion
    }
}
