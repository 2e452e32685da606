using System.ComponentModel.DataAnnotations;

namespace Gallerel.Model.Config
{
    /// <summary>
    /// Plain model, not a config item. It carries its own created and changed audit fields.
    /// </summary>
    [Serializable]
    public class ExternalInstance
    {
        #region Constructors

        public ExternalInstance()
        {
        }

        #endregion


        public int? ExternalInstanceId { get; set; }

        [Required]
        public string Name { get; set; }
        public string Description { get; set; }
        public string URI { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsAlive { get; set; }
        public string CreatedBy { get; set; }
        public DateTime Created { get; set; }
        public string ChangedBy { get; set; }
        public DateTime Changed { get; set; }

        public bool IsSystemProperty
        {
            get
            {
                // Only an id of exactly 0 counts as a system item. A null id (unsaved) does not.
                return (this.ExternalInstanceId == 0);
            }
        }        
    }

    /// <summary>
    /// Identity by ExternalInstanceId only. All instances with a null id are equal to each other.
    /// </summary>
    public class ExternalInstanceComparer : IEqualityComparer<ExternalInstance>
    {
        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object of type <paramref name="T" /> to compare.</param>
        /// <param name="y">The second object of type <paramref name="T" /> to compare.</param>
        /// <returns>
        /// true if the specified objects are equal; otherwise, false.
        /// </returns>
        public bool Equals(ExternalInstance x, ExternalInstance y)
        {
            if (ReferenceEquals(x, y))
                return true;

            if (x is null || y is null)
                return false;

            return x.ExternalInstanceId == y.ExternalInstanceId;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public int GetHashCode(ExternalInstance obj)
        {
            // Null ids hash to 0. A null obj argument is not handled.
            return obj.ExternalInstanceId.GetHashCode();
        }
    }
}
