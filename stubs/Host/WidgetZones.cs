// The example host standing in for the shop: the widget zones of the installed, active widget plug-ins
// (WidgetSettings.ActiveWidgetSystemNames holds their system names) and the plug-ins that fill a zone.
using Nop.Core.Domain.Cms;
using Nop.Services.Cms;
using Nop.Services.Plugins;

namespace Host;

public class WidgetZones
{
    private readonly IPluginService _pluginService;
    private readonly WidgetSettings _widgetSettings;

    public WidgetZones(IPluginService pluginService, WidgetSettings widgetSettings)
    {
        _pluginService = pluginService;
        _widgetSettings = widgetSettings;
    }

    public async Task<IList<IWidgetPlugin>> GetActiveWidgetPluginsAsync()
    {
        return (await _pluginService.GetPluginDescriptorsAsync<IWidgetPlugin>(LoadPluginsMode.InstalledOnly))
            .Where(descriptor => _widgetSettings.ActiveWidgetSystemNames.Contains(descriptor.SystemName, StringComparer.InvariantCultureIgnoreCase))
            .Select(descriptor => descriptor.Instance<IWidgetPlugin>())
            .ToList();
    }

    /// <summary>Every zone the active widget plug-ins name.</summary>
    public async Task<IList<string>> GetActiveZonesAsync()
    {
        var zones = new List<string>();
        foreach (var plugin in await GetActiveWidgetPluginsAsync())
            zones.AddRange(await plugin.GetWidgetZonesAsync());

        return zones.Distinct(StringComparer.InvariantCultureIgnoreCase).ToList();
    }

    /// <summary>The active widget plug-ins that name the zone.</summary>
    public async Task<IList<IWidgetPlugin>> GetWidgetPluginsAsync(string zone)
    {
        var result = new List<IWidgetPlugin>();
        foreach (var plugin in await GetActiveWidgetPluginsAsync())
        {
            if ((await plugin.GetWidgetZonesAsync()).Contains(zone, StringComparer.InvariantCultureIgnoreCase))
                result.Add(plugin);
        }

        return result;
    }
}
