// Stand-in of the host's back-in-stock subscriptions: no mail is sent; the notification is written to the
// log and the product's subscriptions are removed as served.
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Services.Logging;

namespace Nop.Services.Catalog;

public partial interface IBackInStockSubscriptionService
{
    Task<int> SendNotificationsToSubscribersAsync(Product product);
}

public partial class BackInStockSubscriptionService : IBackInStockSubscriptionService
{
    private readonly ILogger _logger;
    private readonly IRepository<BackInStockSubscription> _backInStockSubscriptionRepository;

    public BackInStockSubscriptionService(ILogger logger,
        IRepository<BackInStockSubscription> backInStockSubscriptionRepository)
    {
        _logger = logger;
        _backInStockSubscriptionRepository = backInStockSubscriptionRepository;
    }

    /// <returns>The number of subscribers notified.</returns>
    public virtual async Task<int> SendNotificationsToSubscribersAsync(Product product)
    {
        ArgumentNullException.ThrowIfNull(product);

        var subscriptions = await _backInStockSubscriptionRepository.GetAllAsync(query => query
            .Where(subscription => subscription.ProductId == product.Id));
        if (!subscriptions.Any())
            return 0;

        // The service writes one log entry instead of mailing each subscriber as nopCommerce does.
        // It also counts every subscription, where nopCommerce counts only customers with a valid
        // email.
        await _logger.InformationAsync($"Back in stock: product '{product.Name}' (ID {product.Id}) is available again; " +
            $"{subscriptions.Count} subscriber(s) notified (customer IDs: {string.Join(", ", subscriptions.Select(subscription => subscription.CustomerId))}).");
        await _backInStockSubscriptionRepository.DeleteAsync(subscriptions);

        return subscriptions.Count;
    }
}
