// Stand-in of the host's static cache: an in-memory dictionary for the life of the process.
using System.Collections.Concurrent;
using System.Globalization;

namespace Nop.Core.Caching;

public class MemoryCacheManager : IStaticCacheManager
{
    private readonly ConcurrentDictionary<string, object> _items = new(StringComparer.OrdinalIgnoreCase);

    public CacheKey PrepareKey(CacheKey cacheKey, params object[] cacheKeyParameters)
    {
        return cacheKey.Create(CreateCacheKeyParameter, cacheKeyParameters);
    }

    public CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters)
    {
        // This stub only formats the key, while nopCommerce also gives it the configured default
        // cache time.
        return PrepareKey(cacheKey, cacheKeyParameters);
    }

    public async Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire)
    {
        if (_items.TryGetValue(key.Key, out var value))
            return (T)value;

        // Entries stay until they are removed, since keys carry no cache time here, while
        // nopCommerce expires each entry after its key's cache time.
        var result = await acquire();
        if (result is not null)
            _items[key.Key] = result;

        return result;
    }

    public Task<T> GetAsync<T>(CacheKey key, Func<T> acquire)
    {
        return GetAsync(key, () => Task.FromResult(acquire()));
    }

    public Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters)
    {
        _items.TryRemove(PrepareKey(cacheKey, cacheKeyParameters).Key, out _);

        return Task.CompletedTask;
    }

    public Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters)
    {
        var parameters = prefixParameters.Select(CreateCacheKeyParameter).ToArray();
        var formatted = parameters.Length > 0 ? string.Format(prefix, parameters) : prefix;
        foreach (var key in _items.Keys.Where(key => key.StartsWith(formatted, StringComparison.OrdinalIgnoreCase)))
            _items.TryRemove(key, out _);

        return Task.CompletedTask;
    }

    public Task ClearAsync()
    {
        _items.Clear();

        return Task.CompletedTask;
    }

    /// <summary>Entities stand for their Id, lists for their items; numbers and dates in invariant form.</summary>
    private static object CreateCacheKeyParameter(object parameter)
    {
        return parameter switch
        {
            null => "null",
            BaseEntity entity => entity.Id,
            IEnumerable<int> ids => string.Join(",", ids),
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => parameter
        };
    }
}
