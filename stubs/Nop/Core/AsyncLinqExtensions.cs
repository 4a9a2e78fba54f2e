// Stand-in of the host's LINQ helpers: async reads of linq2db queries, paging, and an async Select over
// an in-memory list.
using Nop.Core;
using LinqToDbAsync = LinqToDB.Async.AsyncExtensions;

namespace System.Linq
{
    /// <summary>Async reads of a query; linq2db runs them.</summary>
    public static class NopQueryableAsyncExtensions
    {
        public static Task<List<T>> ToListAsync<T>(this IQueryable<T> source)
        {
            return LinqToDbAsync.ToListAsync(source);
        }

        public static Task<T> FirstOrDefaultAsync<T>(this IQueryable<T> source)
        {
            return LinqToDbAsync.FirstOrDefaultAsync(source);
        }

        public static Task<T> FirstOrDefaultAsync<T>(this IQueryable<T> source, Linq.Expressions.Expression<Func<T, bool>> predicate)
        {
            return LinqToDbAsync.FirstOrDefaultAsync(source, predicate);
        }

        /// <summary>One page of the query, with the total count of its rows.</summary>
        public static async Task<IPagedList<T>> ToPagedListAsync<T>(this IQueryable<T> source, int pageIndex, int pageSize)
        {
            pageSize = Math.Max(pageSize, 1);
            var count = await LinqToDbAsync.CountAsync(source);
            var items = count == 0 || (long)pageIndex * pageSize >= count
                ? new List<T>()
                : await LinqToDbAsync.ToListAsync(source.Skip(pageIndex * pageSize).Take(pageSize));

            return new PagedList<T>(items, pageIndex, pageSize, count);
        }
    }
}

namespace Nop.Core
{
    public static class NopEnumerableExtensions
    {
        /// <summary>One page of an in-memory sequence.</summary>
        public static IPagedList<T> ToPagedList<T>(this IEnumerable<T> source, int pageIndex, int pageSize)
        {
            return new PagedList<T>(source as IList<T> ?? source.ToList(), pageIndex, pageSize);
        }

        /// <summary>Awaits the selector for each item in turn.</summary>
        public static async IAsyncEnumerable<TResult> SelectAwait<TSource, TResult>(this IEnumerable<TSource> source,
            Func<TSource, Task<TResult>> selector)
        {
            foreach (var item in source)
                yield return await selector(item);
        }
    }
}
