// Stand-in of the host's MIME type names.
namespace Nop.Core;

public static class MimeTypes
{
    public const string TextPlain = "text/plain";
}
