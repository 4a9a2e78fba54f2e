// Stand-in of the host's Nop.Core.Domain.Common namespace: the plug-in names it in a using directive
// and uses none of its types, so the namespace holds only this marker.
namespace Nop.Core.Domain.Common;

internal static class NamespaceMarker
{
}
