// Stand-in of the host's event publisher: every IConsumer<T> of the publisher's own scope (the current
// request's or the one the host opened) handles the event in turn; a consumer that fails is logged and
// the others still run.
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Events;
using Nop.Services.Logging;

namespace Nop.Services.Events;

public class EventPublisher : IEventPublisher
{
    private readonly IServiceProvider _serviceProvider;

    public EventPublisher(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public async Task PublishAsync<TEvent>(TEvent @event)
    {
        foreach (var consumer in _serviceProvider.GetServices<IConsumer<TEvent>>().ToList())
        {
            try
            {
                await consumer.HandleEventAsync(@event);
            }
            catch (Exception exception)
            {
                try
                {
                    await _serviceProvider.GetRequiredService<ILogger>().ErrorAsync(exception.Message, exception);
                }
                catch
                {
                    // the log itself failed: nothing more to do for this consumer
                }
            }
        }
    }
}

public static class EventPublisherExtensions
{
    public static Task EntityInsertedAsync<T>(this IEventPublisher eventPublisher, T entity) where T : BaseEntity
    {
        return eventPublisher.PublishAsync(new EntityInsertedEvent<T>(entity));
    }

    public static Task EntityUpdatedAsync<T>(this IEventPublisher eventPublisher, T entity) where T : BaseEntity
    {
        return eventPublisher.PublishAsync(new EntityUpdatedEvent<T>(entity));
    }

    public static Task EntityDeletedAsync<T>(this IEventPublisher eventPublisher, T entity) where T : BaseEntity
    {
        return eventPublisher.PublishAsync(new EntityDeletedEvent<T>(entity));
    }
}
