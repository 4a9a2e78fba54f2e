// Stand-in of the host's record of installed plug-ins: one row a plug-in installed, with its version.
using Nop.Core;

namespace Nop.Services.Plugins;

public partial class InstalledPlugin : BaseEntity
{
    public string SystemName { get; set; }

    public string Version { get; set; }
}
