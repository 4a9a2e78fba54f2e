// Stand-in of the host's entity repository: linq2db over the scope's SQLite connection; inserts,
// updates and deletes publish the entity events.
using System.Linq.Expressions;
using LinqToDB;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Services.Events;

namespace Nop.Data;

public class EntityRepository<TEntity> : IRepository<TEntity> where TEntity : BaseEntity
{
    /// <summary>entity => !entity.Deleted for an entity with a bool Deleted property, else null.</summary>
    private static readonly Expression<Func<TEntity, bool>> _notDeleted = CreateNotDeletedPredicate();

    private readonly NopDataConnection _dataConnection;
    private readonly IEventPublisher _eventPublisher;

    public EntityRepository(NopDataConnection dataConnection, IEventPublisher eventPublisher)
    {
        _dataConnection = dataConnection;
        _eventPublisher = eventPublisher;
    }

    public IQueryable<TEntity> Table => _dataConnection.GetTable<TEntity>();

    /// <summary>
    /// getCacheKey is ignored here and in GetByIdsAsync and GetAllAsync, so every call queries the
    /// database, whereas nopCommerce caches results under that key.
    /// </summary>
    public async Task<TEntity> GetByIdAsync(int? id, Func<ICacheKeyService, CacheKey> getCacheKey = null, bool includeDeleted = true)
    {
        if (id is null or 0)
            return null;

        return await FilterDeleted(Table, includeDeleted).Where(entity => entity.Id == id.Value).FirstOrDefaultAsync();
    }

    public async Task<IList<TEntity>> GetByIdsAsync(IList<int> ids, Func<ICacheKeyService, CacheKey> getCacheKey = null, bool includeDeleted = true)
    {
        if (ids is null || ids.Count == 0)
            return new List<TEntity>();

        var idList = ids.Distinct().ToList();
        var entities = (await FilterDeleted(Table, includeDeleted).Where(entity => idList.Contains(entity.Id)).ToListAsync())
            .ToDictionary(entity => entity.Id);

        return ids.Where(entities.ContainsKey).Select(id => entities[id]).ToList();
    }

    public async Task<IList<TEntity>> GetAllAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null,
        Func<ICacheKeyService, CacheKey> getCacheKey = null, bool includeDeleted = true)
    {
        var query = FilterDeleted(Table, includeDeleted);
        if (func is not null)
            query = func(query);

        return await query.ToListAsync();
    }

    public async Task InsertAsync(TEntity entity, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entity);

        entity.Id = await _dataConnection.InsertWithInt32IdentityAsync(entity);

        if (publishEvent)
            await _eventPublisher.EntityInsertedAsync(entity);
    }

    public async Task InsertAsync(IList<TEntity> entities, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entities);

        // Rows go in one insert at a time with no transaction, where nopCommerce bulk-inserts
        // inside a TransactionScope; a failing insert leaves earlier rows stored.
        foreach (var entity in entities)
            entity.Id = await _dataConnection.InsertWithInt32IdentityAsync(entity);

        if (publishEvent)
            foreach (var entity in entities)
                await _eventPublisher.EntityInsertedAsync(entity);
    }

    public async Task UpdateAsync(TEntity entity, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entity);

        await _dataConnection.UpdateAsync(entity);

        if (publishEvent)
            await _eventPublisher.EntityUpdatedAsync(entity);
    }

    public async Task DeleteAsync(TEntity entity, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entity);

        // Always a hard delete, here and for lists, even for an entity with Deleted; nopCommerce
        // instead sets Deleted to true and updates such rows.
        await _dataConnection.DeleteAsync(entity);

        if (publishEvent)
            await _eventPublisher.EntityDeletedAsync(entity);
    }

    public async Task DeleteAsync(IList<TEntity> entities, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entities);

        foreach (var entity in entities)
            await _dataConnection.DeleteAsync(entity);

        if (publishEvent)
            foreach (var entity in entities)
                await _eventPublisher.EntityDeletedAsync(entity);
    }

    private static IQueryable<TEntity> FilterDeleted(IQueryable<TEntity> query, bool includeDeleted)
    {
        return includeDeleted || _notDeleted is null ? query : query.Where(_notDeleted);
    }

    private static Expression<Func<TEntity, bool>> CreateNotDeletedPredicate()
    {
        var property = typeof(TEntity).GetProperty("Deleted");
        if (property is null || property.PropertyType != typeof(bool))
            return null;

        var entity = Expression.Parameter(typeof(TEntity), "entity");

        return Expression.Lambda<Func<TEntity, bool>>(Expression.Not(Expression.Property(entity, property)), entity);
    }
}
