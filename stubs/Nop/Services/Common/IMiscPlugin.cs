// Stand-in of the host's marker for miscellaneous plug-ins.
using Nop.Services.Plugins;

namespace Nop.Services.Common;

public interface IMiscPlugin : IPlugin
{
}
