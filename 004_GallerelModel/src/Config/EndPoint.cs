using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Model.Config
{
    /// <summary>
    /// Endpoint in the repository. It is active on construction and carries optional event
    /// statistics filled in by whoever loads it.
    /// </summary>
    [Serializable]
    public class EndPoint : RepositoryItem
    {
        public EndPoint()
        {
            this.IsActive = true;
        }

        /// <summary>
        /// Overrides Name only to add the validation attributes. Storage stays in the base class.
        /// </summary>
        [Required]
        [StringLength(1024)]
        public override string Name { get => base.Name; set => base.Name = value; }

        public int? EndPointId { get; set; }

        [StringLength(4000)]
        public string URI { get; set; }

        [StringLength(4000)]
        public string DynamicURI { get; set; }

        /// <summary>
        /// Gets or sets the Log Text.
        /// </summary>
        /// <value>The Log Text.</value>
        public string LogText { get; set; }

        /// <summary>
        /// Gets or sets the direction id.
        /// </summary>
        /// <value>The direction id.</value>
        public Direction DirectionId { get; set; }

        /// <summary>
        /// Gets or sets the type of the end point.
        /// </summary>
        /// <value>The type of the end point.</value>
        public EndPointType EndPointType { get; set; }

        /// <summary>
        /// Gets or sets the log agent.
        /// </summary>
        /// <value>The log agent.</value>
        public LogAgent LogAgent { get; set; }


        /// <summary>
        /// Gets or sets the services.
        /// </summary>
        /// <value>
        /// The services.
        /// </value>
        public IList<Service> Services { get; set; }

        /// <summary>
        /// Gets or sets the default message type.
        /// Used for Resources to indicate default message_type for event_resource. 
        /// </summary>
        /// <value>
        /// The default message type.
        /// </value>
        public MessageType DefaultMessageType { get; set; }

        /// <summary>
        /// Gets a value indicating whether [property is a system property.].
        /// </summary>
        /// <value>
        /// <c>true</c> if [property is a system property]; otherwise, <c>false</c>.
        /// </value>
        public bool IsSystemProperty
        {
            get
            {
                // An id of exactly 0 marks a built-in item. A null id (unsaved) gives false,
                // because null == 0 is false for int?.
                return (this.EndPointId == 0);
            }
        }

        /// <summary>
        /// Gets or sets the Direction value.
        /// </summary>
        /// <value>The Direction value.</value>
        public int DirectionValue
        {
            // Write-only, so it can be set from a raw integer, e.g. when binding.
            set
            {
                // Enum.Parse on the number's text accepts any integer, even one with no named
                // Direction member. For example, 1 becomes (Direction)1.
                this.DirectionId = (Direction)Enum.Parse(typeof(Direction), value.ToString());
            }
        }

        /// <summary>
        /// Gets the direction name.
        /// </summary>
        /// <value>The name of the direction.</value>
        public virtual string DirectionName
        {
            get
            {
                // Returns null when DirectionId holds a value with no name in Direction.
                return Enum.GetName(typeof(Direction), this.DirectionId);
            }
        }

        /// <summary>
        /// Gets the Endpoint Type name.
        /// </summary>
        /// <value>The name of the Endpoint Type.</value>
        public virtual string EndPointTypeName
        {
            get
            {
                if (this.EndPointType != null)
                    return this.EndPointType.Name;

                // An empty string instead of null, so display code can use the result without a
                // check.
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets or sets the events count.
        /// </summary>
        /// <value>The events count.</value>
        public long? EventCount { get; set; }

        /// <summary>
        /// Gets or sets the timestamp of first event.
        /// </summary>
        /// <value>The timestamp of first event.</value>
        public DateTime? EventFirstSeen { get; set; }

        /// <summary>
        /// Gets or sets the timestamp of last event.
        /// </summary>
        /// <value>The timestamp of last event.</value>
        public DateTime? EventLastSeen { get; set; }

        /// <summary>
        /// Gets or sets the log points.
        /// </summary>
        /// <value>
        /// The log points.
        /// </value>
        public List<LogPoint> LogPoints { get; set; }

        /// <summary>
        /// Gets the type of the configuration item.
        /// </summary>
        /// <returns></returns>
        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.EndPoint;
        }
    }

    /// <summary>
    /// Equality and hashing by EndPointId only. Unsaved endpoints with null ids all compare equal.
    /// </summary>
    public class EndPointComparer : IEqualityComparer<EndPoint>
    {
        //
        // Summary:
        //     Determines whether the specified objects are equal.
        //
        // Parameters:
        //   x:
        //     The first object of type T to compare.
        //
        //   y:
        //     The second object of type T to compare.
        //
        // Returns:
        //     true if the specified objects are equal; otherwise, false.
        public bool Equals(EndPoint x, EndPoint y)
        {
            if (ReferenceEquals(x, y))
                return true;

            if (x is null || y is null)
                return false;

            return x.EndPointId == y.EndPointId;
        }

        //
        // Summary:
        //     Returns a hash code for this instance.
        //
        // Returns:
        //     A hash code for this instance, suitable for use in hashing algorithms and data
        //     structures like a hash table.
        public int GetHashCode(EndPoint obj)
        {
            // A null EndPointId hashes to 0. The obj argument must not be null.
            return obj.EndPointId.GetHashCode();
        }
    }
}
