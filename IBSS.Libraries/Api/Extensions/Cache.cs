using System;
using System.Runtime.Caching;

namespace IBSS.Libraries.Api.Extensions
{
    /// <summary>
    /// The process-wide cache: every instance reads and writes the same entries.
    /// </summary>
    public class Cache
    {
        public object Get(string key) => MemoryCache.Default.Get(key);

        /// <summary>
        /// Keeps the value for the seconds given (replacing an entry of the key).
        /// </summary>
        public void Add(string key, object value, CachePriority priority, double seconds)
        {
            MemoryCache.Default.Set(key, value, new CacheItemPolicy
            {
                AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(seconds),
                Priority = CacheItemPriority.Default
            });
        }
    }
}
