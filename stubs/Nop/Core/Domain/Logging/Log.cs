// Stand-in of the host's log record.
namespace Nop.Core.Domain.Logging;

public partial class Log : BaseEntity
{
    public int LogLevelId { get; set; }

    public string ShortMessage { get; set; }

    public string FullMessage { get; set; }

    public int? CustomerId { get; set; }

    public DateTime CreatedOnUtc { get; set; }

    public LogLevel LogLevel
    {
        get => (LogLevel)LogLevelId;
        set => LogLevelId = (int)value;
    }
}

/// <summary>
/// Unlike nopCommerce (Warning 30, Error 40), Warning is 40 and Error 60 here.
/// </summary>
public enum LogLevel
{
    Information = 20,
    Warning = 40,
    Error = 60
}
