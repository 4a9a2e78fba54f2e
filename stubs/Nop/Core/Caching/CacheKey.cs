// Stand-in of the host's cache key: a key text (a format string for its parameters) and the prefixes
// by which it can be removed.
namespace Nop.Core.Caching;

public class CacheKey
{
    public CacheKey(string key, params string[] prefixes)
    {
        Key = key;
        Prefixes = prefixes?.Where(prefix => !string.IsNullOrEmpty(prefix)).ToList() ?? new List<string>();
    }

    public string Key { get; protected set; }

    public List<string> Prefixes { get; protected set; }

    /// <summary>A copy whose key and prefixes are formatted with the parameters.</summary>
    public virtual CacheKey Create(Func<object, object> createCacheKeyParameters, params object[] keyObjects)
    {
        var parameters = keyObjects.Select(createCacheKeyParameters).ToArray();

        return new CacheKey(string.Format(Key, parameters), Prefixes.Select(prefix => string.Format(prefix, parameters)).ToArray());
    }
}
