// Stand-in of the host's logger: writes messages to the Log table.
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Logging;
using Nop.Data;

namespace Nop.Services.Logging;

public interface ILogger
{
    Task InformationAsync(string message, Exception exception = null, Customer customer = null);

    Task WarningAsync(string message, Exception exception = null, Customer customer = null);

    Task ErrorAsync(string message, Exception exception = null, Customer customer = null);

    Task<Log> InsertLogAsync(LogLevel logLevel, string shortMessage, string fullMessage = "", Customer customer = null);
}

public class DefaultLogger : ILogger
{
    private readonly IRepository<Log> _logRepository;

    public DefaultLogger(IRepository<Log> logRepository)
    {
        _logRepository = logRepository;
    }

    public Task InformationAsync(string message, Exception exception = null, Customer customer = null)
    {
        return InsertLogAsync(LogLevel.Information, message, exception?.ToString() ?? string.Empty, customer);
    }

    public Task WarningAsync(string message, Exception exception = null, Customer customer = null)
    {
        return InsertLogAsync(LogLevel.Warning, message, exception?.ToString() ?? string.Empty, customer);
    }

    public Task ErrorAsync(string message, Exception exception = null, Customer customer = null)
    {
        return InsertLogAsync(LogLevel.Error, message, exception?.ToString() ?? string.Empty, customer);
    }

    public async Task<Log> InsertLogAsync(LogLevel logLevel, string shortMessage, string fullMessage = "", Customer customer = null)
    {
        // Unlike the host's logger, this stub records no IP address, page URL or referrer on the
        // row, and it drops no message by the host's ignore-word list.
        var log = new Log
        {
            LogLevel = logLevel,
            ShortMessage = shortMessage,
            FullMessage = fullMessage,
            CustomerId = customer?.Id,
            CreatedOnUtc = DateTime.UtcNow
        };

        // no entity events for log rows: a failing consumer is itself logged
        await _logRepository.InsertAsync(log, false);

        return log;
    }
}
