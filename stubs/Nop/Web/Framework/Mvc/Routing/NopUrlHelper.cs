// Stand-in of the host's URL helper: the shop page URL of an entity (the host serves products only).
using Nop.Core;
using Nop.Core.Domain.Catalog;

namespace Nop.Web.Framework.Mvc.Routing;

public interface INopUrlHelper
{
    Task<string> RouteGenericUrlAsync<TEntity>(TEntity entity) where TEntity : BaseEntity;
}

public class NopUrlHelper : INopUrlHelper
{
    /// <summary>"/Product/Details/{id}" for a product, the host's shop product page.</summary>
    public Task<string> RouteGenericUrlAsync<TEntity>(TEntity entity) where TEntity : BaseEntity
    {
        ArgumentNullException.ThrowIfNull(entity);

        if (entity is Product product)
            return Task.FromResult($"/Product/Details/{product.Id}");

        throw new NotSupportedException($"The host has no shop page for {typeof(TEntity).Name}.");
    }
}
