// Stand-in of the host's store mapping service: the stand-in has one store, so every entity is available in it.
using Nop.Core;

namespace Nop.Services.Stores;

public partial interface IStoreMappingService
{
    Task<bool> AuthorizeAsync<TEntity>(TEntity entity) where TEntity : BaseEntity;
}

public partial class StoreMappingService : IStoreMappingService
{
    public virtual Task<bool> AuthorizeAsync<TEntity>(TEntity entity) where TEntity : BaseEntity
    {
        return Task.FromResult(true);
    }
}
