/*
 * Connects the product bundles plugin to the host's plugin, widget, settings and scheduler
 * services. Install writes locale resources and default settings, activates the widget, creates
 * the refresh task if it is missing, then tries a full recalculation. Uninstall undoes the
 * resources, settings, widget activation and task, but leaves bundle data in the database. Update
 * compares the stored settings Version with the release version and refreshes the locale
 * resources. At runtime the widget methods route the admin product block and an optional
 * storefront zone to two view components.
 */
using MelveVo.Plugin.Misc.ProductBundles.Domain;
using MelveVo.Plugin.Misc.ProductBundles.Logger;
using MelveVo.Plugin.Misc.ProductBundles.Services;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Infrastructure;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Helpers;
using Nop.Services.Logging;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Web.Framework.Infrastructure;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.ProductBundles;

/// <summary>
/// Registered as both a misc plugin and a widget plugin, so its widget zones and components are
/// used once it is in the active widget list.
/// </summary>
public class ProductBundlesPlugin : BasePlugin, IMiscPlugin, IWidgetPlugin
{
    #region Fields

    private readonly ILogger _logger;
    private readonly IScheduleTaskService _scheduleTaskService;
    private readonly ISettingService _settingService;
    private readonly IWebHelper _webHelper;
    private readonly ProductBundlesSettings _settings;
    private readonly WidgetSettings _widgetSettings;

    #endregion

    #region Ctor

    public ProductBundlesPlugin(
        ILogger logger,
        IScheduleTaskService scheduleTaskService,
        ISettingService settingService,
        IWebHelper webHelper,
        ProductBundlesSettings settings,
        WidgetSettings widgetSettings)
    {
        _logger = logger;
        _scheduleTaskService = scheduleTaskService;
        _settingService = settingService;
        _webHelper = webHelper;
        _settings = settings;
        _widgetSettings = widgetSettings;
    }

    #endregion

    #region Methods

    public override string GetConfigurationPageUrl()
    {
        return _webHelper.GetStoreLocation() + PluginLog.ConfigurationRoute;
    }

    /// <summary>
    /// The admin block zone is always returned; the storefront zone is added only when the plugin
    /// is enabled, contents display is on and a non-blank zone is set. Example: Enabled true,
    /// ShowContentsOnProductPage false gives only the admin zone.
    /// </summary>
    public Task<IList<string>> GetWidgetZonesAsync()
    {
        IList<string> result = [AdminWidgetZones.ProductDetailsBlock];

        if (_settings.Enabled && _settings.ShowContentsOnProductPage && !string.IsNullOrWhiteSpace(_settings.ProductPageWidgetZone))
        {
            result.Add(_settings.ProductPageWidgetZone);
        }

        return Task.FromResult(result);
    }

    /// <summary>
    /// A null zone throws. The admin zone is matched case-insensitively, and every other zone,
    /// including unexpected ones, gets the storefront component.
    /// </summary>
    public Type GetWidgetViewComponent(string widgetZone)
    {
        ArgumentNullException.ThrowIfNull(widgetZone);

        if (widgetZone.Equals(AdminWidgetZones.ProductDetailsBlock, StringComparison.InvariantCultureIgnoreCase))
        {
            return typeof(Components.ProductBundlesAdminViewComponent);
        }

        return typeof(Components.ProductBundlesViewComponent);
    }

    public bool HideInWidgetList => false;

    /// <summary>
    /// Steps run in order; an exception from any step except the recalculation stops the install
    /// before base.InstallAsync is reached.
    /// </summary>
    public override async Task InstallAsync()
    {
        await InstallLocaleResources.InstallAsync();

        // Version is set to the current release so a later UpdateAsync sees no legacy version for
        // a fresh install.
        await _settingService.SaveSettingAsync(new ProductBundlesSettings
        {
            Enabled = true,
            DefaultPriceModeId = (int)ProductBundlePriceMode.Automatic,
            DefaultDiscountPercent = 0m,
            DefaultSetOldPriceToSum = true,
            MultipackNamePattern = ProductBundlesDefaults.DefaultMultipackNamePattern,
            MultipackSkuPattern = ProductBundlesDefaults.DefaultMultipackSkuPattern,
            ShowContentsOnProductPage = true,
            ProductPageWidgetZone = ProductBundlesDefaults.DefaultProductPageWidgetZone,
            ContentsPictureSize = ProductBundlesDefaults.DefaultContentsPictureSize,
            ShowSavings = true,
            AddContentsToOrderItems = true,
            NumberOfItemsSpecificationAttributeId = 0,
            showDebugInfo = false,
            SerialNumber = string.Empty,
            Version = PluginLog.ReleaseVersion
        });


        // The Contains check keeps the system name from being added twice on a reinstall, and
        // settings are saved only when the list changed.
        if (!_widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
        {
            _widgetSettings.ActiveWidgetSystemNames.Add(PluginDescriptor.SystemName);
            await _settingService.SaveSettingAsync(_widgetSettings);
        }

        // Ensure the watchdog task exists as soon as the plugin is installed.
        if (await _scheduleTaskService.GetTaskByTypeAsync(ProductBundlesDefaults.TaskType) is null)
        {
            // StopOnError false means a failed run does not disable the task, so it keeps retrying
            // every interval.
            await _scheduleTaskService.InsertTaskAsync(new ScheduleTask
            {
                Name = ProductBundlesDefaults.TaskName,
                Seconds = ProductBundlesDefaults.TaskSeconds,
                Type = ProductBundlesDefaults.TaskType,
                Enabled = true,
                StopOnError = false
            });
        }

        // Bring per-product aggregates in sync with whatever bundles already exist.
        // Best effort: don't fail installation.
        try
        {
            // Resolved here inside the try, so a failure to resolve the service is logged along
            // with a failure of the recalculation itself.
            var service = EngineContext.Current.Resolve<IProductBundleService>();
            await service.RecalculateAllAsync();
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync("Product Bundles: initial recalculation failed during install", ex);
        }

        await base.InstallAsync();
    }

    /// <summary>
    /// Only the bundle inspection is guarded; failures in the later cleanup steps propagate and
    /// stop the uninstall before base.UninstallAsync.
    /// </summary>
    public override async Task UninstallAsync()
    {
        // Bundle data is kept in the database; log what is being kept behind.
        try
        {
            var service = EngineContext.Current.Resolve<IProductBundleService>();
            var bundles = await service.GetAllBundlesAsync();
            if (bundles.Any())
            {
                // The message lists the ProductId of every remaining bundle, so its length grows
                // with the bundle count.
                await _logger.InformationAsync(
                    $"Product Bundles: uninstalling plugin; keeping {bundles.Count} bundle(s) in the database " +
                    $"(product IDs: {string.Join(", ", bundles.Select(b => b.ProductId))}). " +
                    "Remove them manually if you want a clean uninstall.");
            }
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync("Product Bundles: error inspecting bundles during uninstall", ex);
        }

        await InstallLocaleResources.UnInstallAsync(ProductBundlesDefaults.ResourceMask);

        await _settingService.DeleteSettingAsync<ProductBundlesSettings>();

        if (_widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
        {
            _widgetSettings.ActiveWidgetSystemNames.Remove(PluginDescriptor.SystemName);
            await _settingService.SaveSettingAsync(_widgetSettings);
        }

        // Deleted only if present, so uninstalling after the task was removed by hand does not
        // fail.
        var task = await _scheduleTaskService.GetTaskByTypeAsync(ProductBundlesDefaults.TaskType);
        if (task is not null)
        {
            await _scheduleTaskService.DeleteTaskAsync(task);
        }

        await base.UninstallAsync();
    }

    /// <summary>
    /// Only when the stored Version is lower than the release is the Version property alone saved
    /// and the settings cache cleared, so later loads see the new value. Example: stored 3, release
    /// 5 gives legacyVersion true; stored 5 saves nothing. The flag is then passed to the resource
    /// update.
    /// </summary>
    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        var settingsService = EngineContext.Current.Resolve<ISettingService>();
        var settings = await settingsService.LoadSettingAsync<ProductBundlesSettings>();
        var legacyVersion = settings.Version < PluginLog.ReleaseVersion;

        if (legacyVersion)
        {
            settings.Version = PluginLog.ReleaseVersion;
            await settingsService.SaveSettingAsync(settings, s => s.Version);
            await settingsService.ClearCacheAsync();
        }

        await InstallLocaleResources.UpdateAsync(legacyResource: legacyVersion);
        await base.UpdateAsync(currentVersion, targetVersion);
    }

    #endregion
}
