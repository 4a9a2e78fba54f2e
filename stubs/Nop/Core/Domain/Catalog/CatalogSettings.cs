// Stand-in of the host's catalog settings (the members the plug-in reads).
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Catalog;

public partial class CatalogSettings : ISettings
{
    public bool ShowSkuOnProductDetailsPage { get; set; }

    public bool PublishBackProductWhenCancellingOrders { get; set; }
}
