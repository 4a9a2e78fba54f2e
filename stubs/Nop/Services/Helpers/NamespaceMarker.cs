// Stand-in of the host's Nop.Services.Helpers namespace: the plug-in names it in a using directive
// and uses none of its types, so the namespace holds only this marker.
namespace Nop.Services.Helpers;

internal static class NamespaceMarker
{
}
