/*
 * Defines a message type repository item with optional retention days, linked stylesheets,
 * services, search fields and log points, and event counts with first-seen and last-seen times.
 * Two comparers serve lookups and de-duplication: MessageTypeComparer compares by MessageTypeId,
 * and MessageTypeNameComparer compares by Name, ignoring case in the current culture.
 */
using Gallerel.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config
{
    [global::System.Serializable()]
    public class MessageType : RepositoryItem
    {
        public MessageType()
        {
            this.IsActive = true;
        }

        public int? MessageTypeId { get; set; }

        public int? DaysToKeepEvents { get; set; }
        public int? DaysToKeepBodies { get; set; }
        public int? DaysToKeepContext { get; set; }

        public IList<Stylesheet> Stylesheets { get; set; }
        public IList<Service> Services { get; set; }
        public IList<SearchField> SearchFields { get; set; }

        /// <summary>
        /// True only for an id of exactly 0; a null id gives false. Unlike LogView's version it has
        /// no JsonIgnore, so JSON output includes it.
        /// </summary>
        public bool IsSystemProperty
        {
            get
            {
                return this.MessageTypeId == 0;
            }
        }

        public long? EventCount { get; set; }
        public DateTime? EventFirstSeen { get; set; }
        public DateTime? EventLastSeen { get; set; }

        public List<LogPoint> LogPoints { get; set; }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.MessageType;
        }
    }

    public class MessageTypeComparer : IEqualityComparer<MessageType>
    {
        /// <summary>
        /// After the reference and null checks it matches on MessageTypeId only, so two instances
        /// that both have a null id count as equal.
        /// </summary>
        public bool Equals(MessageType x, MessageType y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if ((x is null) || (y is null))
            {
                return false;
            }

            return (x.MessageTypeId == y.MessageTypeId);
        }

        public int GetHashCode(MessageType obj)
        {
            return obj.MessageTypeId.GetHashCode();
        }
    }

    public class MessageTypeNameComparer : IEqualityComparer<MessageType>
    {
        /// <summary>
        /// string.Compare with ignoreCase set to true uses the current culture, which matches the
        /// CurrentCultureIgnoreCase hash below, so "Order" and "ORDER" compare equal and hash
        /// alike.
        /// </summary>
        public bool Equals(MessageType x, MessageType y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if ((x is null) || (y is null))
            {
                return false;
            }

            return string.Compare(x.Name, y.Name, true) == 0;
        }

        /// <summary>
        /// StringComparer.GetHashCode throws on a null Name, so every message type hashed here
        /// needs a name.
        /// </summary>
        public int GetHashCode(MessageType obj)
        {
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name);
        }
    }
}
