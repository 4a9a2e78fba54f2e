// Stand-in of the host's engine: resolves services from the current request's scope, else from an
// ambient scope the host opened for the current async flow, else from the root provider.
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Core.Infrastructure;

public interface IEngine
{
    T Resolve<T>() where T : class;

    object Resolve(Type type);
}

public class NopEngine : IEngine
{
    private readonly AsyncLocal<IServiceScope> _ambientScope = new();
    private IServiceProvider _rootProvider;

    /// <summary>Sets the application's root service provider.</summary>
    public void ConfigureServiceProvider(IServiceProvider serviceProvider)
    {
        _rootProvider = serviceProvider;
    }

    /// <summary>
    /// Opens a service scope that Resolve uses for the current async flow (when no request is running)
    /// until it is disposed. Call it from the method whose flow should see the scope, not from a helper
    /// that is awaited.
    /// </summary>
    public IServiceScope BeginScope()
    {
        if (_rootProvider is null)
            throw new InvalidOperationException("The root service provider is not set: call ConfigureServiceProvider first.");

        var scope = new AmbientScope(this, _rootProvider.CreateScope(), _ambientScope.Value);
        _ambientScope.Value = scope;

        return scope;
    }

    /// <summary>The provider Resolve uses now.</summary>
    public IServiceProvider ServiceProvider
    {
        get
        {
            if (_rootProvider is null)
                throw new InvalidOperationException("The root service provider is not set: call ConfigureServiceProvider first.");

            var httpContext = _rootProvider.GetService<IHttpContextAccessor>()?.HttpContext;
            if (httpContext?.RequestServices is not null)
                return httpContext.RequestServices;

            return _ambientScope.Value?.ServiceProvider ?? _rootProvider;
        }
    }

    public T Resolve<T>() where T : class
    {
        return (T)Resolve(typeof(T));
    }

    public object Resolve(Type type)
    {
        return ServiceProvider.GetRequiredService(type);
    }

    private sealed class AmbientScope : IServiceScope
    {
        private readonly NopEngine _engine;
        private readonly IServiceScope _scope;
        private readonly IServiceScope _previous;

        public AmbientScope(NopEngine engine, IServiceScope scope, IServiceScope previous)
        {
            _engine = engine;
            _scope = scope;
            _previous = previous;
        }

        public IServiceProvider ServiceProvider => _scope.ServiceProvider;

        public void Dispose()
        {
            if (_engine._ambientScope.Value == this)
                _engine._ambientScope.Value = _previous;
            _scope.Dispose();
        }
    }
}

public static class EngineContext
{
    public static NopEngine Current { get; } = new();
}
