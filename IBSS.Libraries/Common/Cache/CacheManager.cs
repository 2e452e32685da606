using System.Collections.Concurrent;
using System.Runtime.Caching;

namespace IBSS.Libraries.Common.Cache
{
    /// <summary>
    /// One in-memory cache per configuration database (connection string), shared by the whole process.
    /// </summary>
    public class CacheManager
    {
        private readonly ConcurrentDictionary<string, ObjectCache> _caches = new ConcurrentDictionary<string, ObjectCache>();

        public static CacheManager Instance { get; } = new CacheManager();

        public ObjectCache GetCache(string connectionString)
        {
            return _caches.GetOrAdd(connectionString ?? string.Empty, key => new MemoryCache("Gallerel_" + _caches.Count));
        }
    }
}
