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
            // |DataDirectory| in the connection string names another database when the data directory changes
            string database = (connectionString ?? string.Empty) + "|" + System.AppDomain.CurrentDomain.GetData("DataDirectory");

            return _caches.GetOrAdd(database, key => new MemoryCache("Gallerel_" + _caches.Count));
        }
    }
}
