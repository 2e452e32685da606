/*
 * Filter part for an include-deleted toggle. When no id was set, one is generated on first read
 * from a process-wide counter. SingletonId lazily creates one shared instance and hands out
 * numbers under a lock.
 */
using Gallerel.WebClient.Models.Parts.Filters.Base;

namespace Gallerel.WebClient.Models.Parts.Filters
{
    public sealed class SingletonId
    {
        private static readonly System.Lazy<SingletonId> _lazy =   
            new System.Lazy<SingletonId>(() => new SingletonId());  
  
        public static SingletonId Instance { get { return _lazy.Value; } }  
  
        private SingletonId() {}  

        private long Counter = 0;

        private readonly object _counterLock = new object();

        public long GetNext()
        {
            lock (_counterLock)
            {
                // Once the counter passes 10000 it restarts. After 10001 is handed out, the next
                // call returns 1, so ids can repeat.
                if (Counter > 10000)
                {
                    Counter = 0;
                }

                return System.Threading.Interlocked.Increment(ref Counter);
            }
        }
    }


    public class IncludeDeletedPart : BaseFilterPart
    {
        private string InternalId;

        public string Id
        {
            get
            {
                // The id is assigned once and cached, so repeated reads return the same value,
                // such as IncludeDeleted7.
                if (string.IsNullOrWhiteSpace(InternalId))
                {
                    this.InternalId = $"IncludeDeleted{SingletonId.Instance.GetNext()}";
                }

                return this.InternalId;
            }
            set
            {
                this.InternalId = value;
            }
        }


        public string DisplayName { get; set; }
    }

}
