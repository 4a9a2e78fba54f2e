// Stand-in of the host's language.
namespace Nop.Core.Domain.Localization;

public partial class Language : BaseEntity
{
    /// <summary>
    /// Lacks the host's Rtl flag.
    /// </summary>
    public string Name { get; set; }

    public string LanguageCulture { get; set; }

    public string UniqueSeoCode { get; set; }

    public bool Published { get; set; }

    public int DisplayOrder { get; set; }
}
