// Stand-in of the host's localization settings.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Localization;

public partial class LocalizationSettings : ISettings
{
    /// <summary>The language of admin messages; 0 for the working language</summary>
    public int DefaultAdminLanguageId { get; set; }
}
