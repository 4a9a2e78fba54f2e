// Stand-in of the host's locale resource: the text of one resource name in one language.
namespace Nop.Core.Domain.Localization;

public partial class LocaleStringResource : BaseEntity
{
    public int LanguageId { get; set; }

    public string ResourceName { get; set; }

    public string ResourceValue { get; set; }
}
