// Stand-in of the host's workflow message service: no mail is queued; each notification is written to the log.
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Vendors;
using Nop.Services.Logging;

namespace Nop.Services.Messages;

public partial interface IWorkflowMessageService
{
    Task<IList<int>> SendQuantityBelowStoreOwnerNotificationAsync(Product product, int languageId);

    Task<IList<int>> SendQuantityBelowVendorNotificationAsync(Product product, Vendor vendor, int languageId);
}

public partial class WorkflowMessageService : IWorkflowMessageService
{
    private readonly ILogger _logger;

    public WorkflowMessageService(ILogger logger)
    {
        _logger = logger;
    }

    /// <returns>The identifiers of the queued e-mails: none.</returns>
    public virtual async Task<IList<int>> SendQuantityBelowStoreOwnerNotificationAsync(Product product, int languageId)
    {
        ArgumentNullException.ThrowIfNull(product);

        await _logger.InformationAsync($"Quantity below notification to the store owner: product '{product.Name}' (ID {product.Id}) has less than {product.NotifyAdminForQuantityBelow} in stock.");

        return new List<int>();
    }

    /// <returns>The identifiers of the queued e-mails: none.</returns>
    public virtual async Task<IList<int>> SendQuantityBelowVendorNotificationAsync(Product product, Vendor vendor, int languageId)
    {
        ArgumentNullException.ThrowIfNull(product);
        ArgumentNullException.ThrowIfNull(vendor);

        await _logger.InformationAsync($"Quantity below notification to vendor '{vendor.Name}' (ID {vendor.Id}): product '{product.Name}' (ID {product.Id}) has less than {product.NotifyAdminForQuantityBelow} in stock.");

        return new List<int>();
    }
}
