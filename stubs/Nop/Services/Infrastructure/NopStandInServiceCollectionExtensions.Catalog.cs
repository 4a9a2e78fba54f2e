// Stand-in of the host's service registration, catalog part: the work context and the catalog, order,
// directory, tax, media, security, store, message and vendor services.
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Services.Catalog;
using Nop.Services.Directory;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Services.Tax;
using Nop.Services.Vendors;

namespace Nop.Services.Infrastructure;

public static partial class NopStandInServiceCollectionExtensions
{
    static partial void AddCatalogServices(IServiceCollection services)
    {
        services.AddScoped<IWorkContext, WorkContext>();

        services.AddScoped<IProductService, ProductService>();
        services.AddScoped<IProductAttributeService, ProductAttributeService>();
        services.AddScoped<IProductAttributeParser, ProductAttributeParser>();
        services.AddScoped<ISpecificationAttributeService, SpecificationAttributeService>();
        services.AddScoped<ICopyProductService, CopyProductService>();
        services.AddScoped<IPriceCalculationService, PriceCalculationService>();
        services.AddScoped<IPriceFormatter, PriceFormatter>();
        services.AddScoped<IBackInStockSubscriptionService, BackInStockSubscriptionService>();

        services.AddScoped<IOrderService, OrderService>();
        services.AddScoped<ICurrencyService, CurrencyService>();
        services.AddScoped<ITaxService, TaxService>();
        services.AddScoped<IPictureService, PictureService>();

        services.AddScoped<IPermissionService, PermissionService>();
        services.AddScoped<IAclService, AclService>();
        services.AddScoped<IStoreMappingService, StoreMappingService>();

        services.AddScoped<IWorkflowMessageService, WorkflowMessageService>();
        services.AddScoped<IVendorService, VendorService>();
    }
}
