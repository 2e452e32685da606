using System;
using System.Runtime.Caching;

namespace IBSS.Libraries.Api.Extensions
{
    /// <summary>
    /// The process-wide cache: every instance reads and writes the same entries.
    /// </summary>
    public class Cache
    {
        /// <summary>
        /// The value of the key; null when there is none or its time is up (Mono's MemoryCache lets an
        /// expired entry be read until its timer removes it).
        /// </summary>
        public object Get(string key) => MemoryCache.Default.Get(key) is Entry entry && entry.Expires > DateTimeOffset.Now ? entry.Value : null;

        /// <summary>
        /// Keeps the value for the seconds given (replacing an entry of the key).
        /// </summary>
        public void Add(string key, object value, CachePriority priority, double seconds)
        {
            var expires = DateTimeOffset.Now.AddSeconds(seconds);
            MemoryCache.Default.Set(key, new Entry { Value = value, Expires = expires }, new CacheItemPolicy
            {
                AbsoluteExpiration = expires,
                Priority = CacheItemPriority.Default
            });
        }

        private sealed class Entry
        {
            public object Value;
            public DateTimeOffset Expires;
        }
    }
}
