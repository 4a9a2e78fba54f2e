// Stand-in of the host's notification service: messages for the admin are kept in TempData, so they
// survive a redirect, and the host's layout shows them once.
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Nop.Services.Logging;

namespace Nop.Services.Messages;

public interface INotificationService
{
    void SuccessNotification(string message, bool encode = true);

    void WarningNotification(string message, bool encode = true);

    void ErrorNotification(string message, bool encode = true);

    Task ErrorNotificationAsync(Exception exception, bool logException = true);
}

public enum NotifyType
{
    Success,
    Warning,
    Error
}

/// <summary>One message; Message is HTML (encoded already when it was given as text).</summary>
public record NotifyData(NotifyType Type, string Message);

public class NotificationService : INotificationService
{
    public const string TempDataKey = "host.notifications";

    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ILogger _logger;
    private readonly ITempDataDictionaryFactory _tempDataDictionaryFactory;

    public NotificationService(IHttpContextAccessor httpContextAccessor,
        ILogger logger,
        ITempDataDictionaryFactory tempDataDictionaryFactory)
    {
        _httpContextAccessor = httpContextAccessor;
        _logger = logger;
        _tempDataDictionaryFactory = tempDataDictionaryFactory;
    }

    public void SuccessNotification(string message, bool encode = true) => Add(NotifyType.Success, message, encode);

    public void WarningNotification(string message, bool encode = true) => Add(NotifyType.Warning, message, encode);

    public void ErrorNotification(string message, bool encode = true) => Add(NotifyType.Error, message, encode);

    public async Task ErrorNotificationAsync(Exception exception, bool logException = true)
    {
        if (exception == null)
            return;

        if (logException)
            await _logger.ErrorAsync(exception.Message, exception);

        ErrorNotification(exception.Message);
    }

    /// <summary>Takes the messages kept in TempData (they are shown once).</summary>
    public static IList<NotifyData> Read(ITempDataDictionary tempData)
    {
        return tempData[TempDataKey] is string json
            ? JsonSerializer.Deserialize<List<NotifyData>>(json)
            : new List<NotifyData>();
    }

    private void Add(NotifyType type, string message, bool encode)
    {
        var httpContext = _httpContextAccessor.HttpContext;
        if (httpContext == null)
            return;

        var tempData = _tempDataDictionaryFactory.GetTempData(httpContext);
        var messages = tempData.Peek(TempDataKey) is string json
            ? JsonSerializer.Deserialize<List<NotifyData>>(json)
            : new List<NotifyData>();

        // The text is HTML-encoded here, when the message is added, while the host stores an
        // encode flag with each message and applies it when the message is shown.
        messages.Add(new NotifyData(type, encode ? WebUtility.HtmlEncode(message) : message));
        tempData[TempDataKey] = JsonSerializer.Serialize(messages);
    }
}
