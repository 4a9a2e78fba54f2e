// Stand-in of the host's widget settings: the system names of the active widget plug-ins.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Cms;

public partial class WidgetSettings : ISettings
{
    public List<string> ActiveWidgetSystemNames { get; set; } = new();
}
