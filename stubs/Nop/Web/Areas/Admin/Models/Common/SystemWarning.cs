// Stand-in of the host's system warnings: the event published when the admin page lists them, a warning and its level.
using Nop.Web.Framework.Models;

namespace Nop.Web.Areas.Admin.Models.Common;

public class SystemWarningCreatedEvent
{
    public IList<SystemWarningModel> SystemWarnings { get; } = new List<SystemWarningModel>();
}

public record SystemWarningModel : BaseNopModel
{
    public SystemWarningLevel Level { get; set; }

    public string Text { get; set; }

    /// <summary>The text is HTML and is shown as it is.</summary>
    public bool DontEncode { get; set; }
}

public enum SystemWarningLevel
{
    Pass,
    Recommendation,
    CopyrightRemovalKey,
    Warning,
    Fail
}
