/*
 * Filter part for a toggle that shows old notifications. It has a display name and an id generated
 * lazily from the shared SingletonId counter when unset.
 */
using System.Web;
using DotLiquid;
using Gallerel.WebClient.Models.Parts.Filters.Base;

namespace Gallerel.WebClient.Models.Parts.Filters
{
    public class ShowOldUserNotifications : BaseFilterPart
    {
        private string InternalId;

        public string Id
        {
            get
            {
                // Generate Id if not given!
                if (string.IsNullOrWhiteSpace(this.InternalId))
                {
                    // Cached after the first read, giving ids such as IncludeInactive3 from the
                    // shared counter.
                    this.InternalId = $"IncludeInactive{SingletonId.Instance.GetNext()}";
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
