/*
 * Runs on the host scheduler and delegates the work to the bundle service's full recalculation.
 * Execution has two guarded phases: a gate that looks up the plugin descriptor and loads the
 * settings, then the recalculation itself. Any exception in either phase is logged and swallowed,
 * so the scheduler never sees a failed run. A gate failure skips the recalculation for that run.
 * The task is created and deleted by the plugin's install and uninstall.
 */
using MelveVo.Plugin.Misc.ProductBundles.Services;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.ProductBundles;

/// <summary>
/// Watchdog schedule task. Recalculates aggregates for every bundled product.
/// Skips work entirely while the plugin is not installed or disabled.
/// </summary>
public class ProductBundlesTask : IScheduleTask
{
    private readonly ILogger _logger;
    private readonly IPluginService _pluginService;
    private readonly IProductBundleService _bundleService;
    private readonly ISettingService _settingService;

    public ProductBundlesTask(
        ILogger logger,
        IPluginService pluginService,
        IProductBundleService bundleService,
        ISettingService settingService)
    {
        _logger = logger;
        _pluginService = pluginService;
        _bundleService = bundleService;
        _settingService = settingService;
    }

    public async Task ExecuteAsync()
    {
        try
        {
            // Looks the plugin up by its system name; a missing descriptor is treated the same as
            // an uninstalled one.
            var descriptor = await _pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>(PluginLog.SystemName);
            if (descriptor is null || !descriptor.Installed)
            {
                return;
            }

            var settings = await _settingService.LoadSettingAsync<ProductBundlesSettings>();
            if (!settings.Enabled)
            {
                return;
            }
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync("Product Bundles: recalculation task failed", ex);
            return;
        }

        // Both catch blocks log the same message, so the log text alone does not show which phase
        // failed; the attached exception does.
        try
        {
            await _bundleService.RecalculateAllAsync();
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync("Product Bundles: recalculation task failed", ex);
        }
    }
}
