// Stand-in of the host's widget plug-in: names the widget zones it fills and the view component for each.
using Nop.Services.Plugins;

namespace Nop.Services.Cms;

public interface IWidgetPlugin : IPlugin
{
    Task<IList<string>> GetWidgetZonesAsync();

    Type GetWidgetViewComponent(string widgetZone);

    bool HideInWidgetList { get; }
}
