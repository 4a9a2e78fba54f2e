// Stand-in of the host's cache event consumer base: the stand-in's repositories cache nothing, so there
// is nothing to clear when an entity changes and the class stays empty.
using Nop.Core;

namespace Nop.Services.Caching;

public abstract class CacheEventConsumer<TEntity> where TEntity : BaseEntity
{
}
