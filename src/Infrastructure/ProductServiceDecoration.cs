/*
 * Wraps the container's IProductService in BundleProductServiceDecorator by replacing the last
 * non-keyed registration with a factory that builds the previous implementation and passes it to
 * the decorator. The static properties record what was wrapped and which descriptor was added, and
 * IsInChain later checks that descriptor against a service collection. Decorate must run after the
 * registration it wraps has been added.
 */
using MelveVo.Plugin.Misc.ProductBundles.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Catalog;
using System.Linq;

namespace MelveVo.Plugin.Misc.ProductBundles.Infrastructure;

public static class ProductServiceDecoration {
    public static Type? InnerImplementationType { get; private set; }
    public static ServiceDescriptor? OwnDescriptor { get; private set; }

    public static void Decorate(IServiceCollection services) {
        // A private marker registration turns repeated calls into no-ops, so the decorator never
        // wraps itself.
        if (services.Any(descriptor => descriptor.ServiceType == typeof(DecorationMarker))) {
            return;
        }

        // The last registration is the one the container resolves, so it is the one replaced.
        ServiceDescriptor? productServiceDescriptor = services.LastOrDefault(
            descriptor => !descriptor.IsKeyedService && descriptor.ServiceType == typeof(IProductService));
        if (productServiceDescriptor is null) {
            return;
        }

        services.AddSingleton<DecorationMarker>();
        object? implementationInstance = productServiceDescriptor.ImplementationInstance;
        
        Func<IServiceProvider, IProductService> innerFactory;
        if (implementationInstance is IProductService instance) {
            innerFactory = _ => instance;
            InnerImplementationType = instance.GetType();
        } else if (productServiceDescriptor.ImplementationFactory is not null) {
            Func<IServiceProvider, object> factory = productServiceDescriptor.ImplementationFactory;
            innerFactory = provider => (IProductService)factory(provider);
            // A factory hides the concrete type, so only the interface is recorded.
            InnerImplementationType = typeof(IProductService);
        } else {
            ObjectFactory implementationFactory = ActivatorUtilities.CreateFactory(
                productServiceDescriptor.ImplementationType!, Type.EmptyTypes);
            innerFactory = provider => (IProductService)implementationFactory(provider, null);
            InnerImplementationType = productServiceDescriptor.ImplementationType;
        }

        ObjectFactory decoratorFactory = ActivatorUtilities.CreateFactory(
            typeof(BundleProductServiceDecorator), new[] { typeof(IProductService) });

        services.Remove(productServiceDescriptor);
        OwnDescriptor = new ServiceDescriptor(
            typeof(IProductService),
            provider => (IProductService)decoratorFactory(provider, [innerFactory(provider)]),
            productServiceDescriptor.Lifetime);
        services.Add(OwnDescriptor);
    }

    public static bool IsInChain(IServiceCollection services) {
        if (OwnDescriptor is null || services is null) {
            return false;
        }

        ServiceDescriptor? last = services.LastOrDefault(
            d => !d.IsKeyedService && d.ServiceType == typeof(IProductService));
        // This is true when the descriptor is still the final IProductService registration, or
        // when it is no longer in the collection.
        return last == OwnDescriptor || !services.Contains(OwnDescriptor);
    }

    private sealed class DecorationMarker {
    }
}
