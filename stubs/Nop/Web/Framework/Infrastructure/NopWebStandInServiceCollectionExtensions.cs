// Stand-in of the host's web service registration: the web services the plug-in asks for.
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Messages;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Framework.Mvc.Routing;

namespace Nop.Web.Framework.Infrastructure;

public static class NopWebStandInServiceCollectionExtensions
{
    /// <summary>Registers INotificationService, INopUrlHelper and IProductModelFactory (MVC itself is the host program's).</summary>
    public static IServiceCollection AddNopWebStandIn(this IServiceCollection services)
    {
        services.AddHttpContextAccessor();
        services.AddScoped<INotificationService, NotificationService>();
        services.AddScoped<INopUrlHelper, NopUrlHelper>();
        services.AddScoped<IProductModelFactory, ProductModelFactory>();

        return services;
    }
}
