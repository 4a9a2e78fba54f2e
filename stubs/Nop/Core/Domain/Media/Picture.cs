// Stand-in of the host's picture entity: the stand-in keeps no picture binaries, only a URL path.
namespace Nop.Core.Domain.Media;

public partial class Picture : BaseEntity
{
    public string MimeType { get; set; }

    public string SeoFilename { get; set; }

    /// <summary>Path of the picture file under the host's web root, e.g. "/images/p1.png".</summary>
    public string VirtualPath { get; set; }
}
