// Stand-in for the LazyCache 0.7 API that the project calls (CachingService over an ObjectCache);
// that version is not served, and 2.x has another API. Backed by System.Runtime.Caching.
using System;
using System.Runtime.Caching;
using System.Threading.Tasks;

namespace LazyCache
{
    /// <summary>
    /// Caches over a System.Runtime.Caching ObjectCache, MemoryCache.Default by default. GetOrAdd
    /// stores a Lazy of the factory through AddOrGetExisting, so concurrent callers of one key
    /// share the Lazy stored first; if its value throws, the key is removed so a later call runs
    /// the factory again. Calls without an expiry expire after twenty minutes absolute.
    /// </summary>
    public interface IAppCache
    {
        ObjectCache ObjectCache { get; }
        void Add<T>(string key, T item);
        void Add<T>(string key, T item, DateTimeOffset absoluteExpiration);
        void Add<T>(string key, T item, TimeSpan slidingExpiration);
        T Get<T>(string key);
        T GetOrAdd<T>(string key, Func<T> addItemFactory);
        T GetOrAdd<T>(string key, Func<T> addItemFactory, DateTimeOffset absoluteExpiration);
        T GetOrAdd<T>(string key, Func<T> addItemFactory, TimeSpan slidingExpiration);
        Task<T> GetOrAddAsync<T>(string key, Func<Task<T>> addItemFactory, DateTimeOffset absoluteExpiration);
        void Remove(string key);
    }

    /// <summary>
    /// Each factory runs once per key and expiry: concurrent callers share one Lazy result.
    /// </summary>
    public class CachingService : IAppCache
    {
        public CachingService() : this(MemoryCache.Default)
        {
        }

        public CachingService(ObjectCache cache)
        {
            ObjectCache = cache ?? throw new ArgumentNullException(nameof(cache));
        }

        public ObjectCache ObjectCache { get; }

        public void Add<T>(string key, T item) => Add(key, item, DateTimeOffset.Now.AddMinutes(20));

        public void Add<T>(string key, T item, DateTimeOffset absoluteExpiration) =>
            ObjectCache.Set(key, item, new CacheItemPolicy { AbsoluteExpiration = absoluteExpiration });

        public void Add<T>(string key, T item, TimeSpan slidingExpiration) =>
            ObjectCache.Set(key, item, new CacheItemPolicy { SlidingExpiration = slidingExpiration });

        public T Get<T>(string key) => Unwrap<T>(ObjectCache.Get(key));

        public T GetOrAdd<T>(string key, Func<T> addItemFactory) =>
            GetOrAdd(key, addItemFactory, DateTimeOffset.Now.AddMinutes(20));

        public T GetOrAdd<T>(string key, Func<T> addItemFactory, DateTimeOffset absoluteExpiration) =>
            GetOrAdd(key, addItemFactory, new CacheItemPolicy { AbsoluteExpiration = absoluteExpiration });

        public T GetOrAdd<T>(string key, Func<T> addItemFactory, TimeSpan slidingExpiration) =>
            GetOrAdd(key, addItemFactory, new CacheItemPolicy { SlidingExpiration = slidingExpiration });

        public Task<T> GetOrAddAsync<T>(string key, Func<Task<T>> addItemFactory, DateTimeOffset absoluteExpiration) =>
            GetOrAdd(key, addItemFactory, new CacheItemPolicy { AbsoluteExpiration = absoluteExpiration });

        public void Remove(string key) => ObjectCache.Remove(key);

        private T GetOrAdd<T>(string key, Func<T> addItemFactory, CacheItemPolicy policy)
        {
            var lazy = new Lazy<T>(addItemFactory);
            var existing = ObjectCache.AddOrGetExisting(key, lazy, policy);

            try
            {
                return Unwrap<T>(existing ?? lazy);
            }
            catch
            {
                ObjectCache.Remove(key);
                throw;
            }
        }

        private static T Unwrap<T>(object item)
        {
            switch (item)
            {
                case null: return default;
                case Lazy<T> lazy: return lazy.Value;
                default: return (T)item;
            }
        }
    }
}
