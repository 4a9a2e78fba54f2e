// Stand-in of the host's localized property: the value of one entity property in one language.
namespace Nop.Core.Domain.Localization;

public partial class LocalizedProperty : BaseEntity
{
    public int EntityId { get; set; }

    public int LanguageId { get; set; }

    /// <summary>The entity's type name</summary>
    public string LocaleKeyGroup { get; set; }

    /// <summary>The property's name</summary>
    public string LocaleKey { get; set; }

    public string LocaleValue { get; set; }
}
