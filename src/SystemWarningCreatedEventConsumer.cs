/*
 * Adds this plugin's entries to the admin system warning list when a SystemWarningCreatedEvent is
 * handled. HandleEventAsync first confirms that the plugin named by PluginLog.SystemName is
 * installed. It then asks TestDataPlugin for a licence message. Last, it checks
 * ProductServiceDecoration.IsInChain against the service collection resolved from the engine.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.ProductBundles.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Web.Areas.Admin.Models.Common;


namespace MelveVo.Plugin.Misc.ProductBundles;

/// <summary>
/// Represents the system warning created event consumer
/// </summary>
public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
{
    private readonly ILocalizationService _localizationService;
    private readonly IPluginService _pluginService;
    private readonly TestDataPlugin _testDataPlugin;

    public SystemWarningCreatedEventConsumer(ILocalizationService localizationService,
        IPluginService pluginService,
        TestDataPlugin vsn)
    {
        _localizationService = localizationService;
        _pluginService = pluginService;

        _testDataPlugin = vsn;
    }

    /// <summary>
    /// Handle system warning created event
    /// </summary>
    /// <param name="eventMessage">Event</param>
    public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
    {
        // Only installed plugins pass this lookup; a null descriptor ends handling before any
        // warning is added.
        var pluginDescriptor = await _pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>(PluginLog.SystemName, LoadPluginsMode.InstalledOnly);
        if (pluginDescriptor is null)
            return;

        var messageAboutLicense = await _testDataPlugin.GetMessageAboutLicenceAsync();
        // A null or empty message adds no entry; DontEncode leaves the message text unencoded when
        // shown.
        if (!string.IsNullOrEmpty(messageAboutLicense))
        {
            eventMessage.SystemWarnings.Add(new()
            {
                Level = SystemWarningLevel.CopyrightRemovalKey,
                Text = $"{PluginLog.SystemName}: {messageAboutLicense}",
                DontEncode = true
            });
        }

        // Runs whether or not a licence entry was added, and adds a localized warning when
        // IsInChain reports false.
        if (!ProductServiceDecoration.IsInChain(EngineContext.Current.Resolve<IServiceCollection>()))
            eventMessage.SystemWarnings.Add(new()
            {
                Level = SystemWarningLevel.Warning,
                Text = $"{PluginLog.SystemName}: {await _localizationService.GetResourceAsync("ZENDATRA.ProductBundles.Warning.NotDecorateError")}",
            });
    }
}
