using Gallerel.Model.Log;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Model.Config
{
    /// <summary>
    /// Lookup key with its message types and collected values. It is active on construction.
    /// </summary>
    [Serializable]
    public class Key
    {
        public Key()
        {
            IsActive = true;
        }
        #region Properties

        public int? KeyId
        {
            get;
            set;
        }

        /// <summary>
        /// Needs at least one character on each side of a '#'. For example, "ns#node" passes, and
        /// "#node" and "ns#" fail.
        /// </summary>
        [RegularExpression(".+\\#.+", ErrorMessage = "A context value needs be in the format of '<context-namespace>#<node-name>. Example: 'http://acme.com/shoes/shoe#shoeSize''")]
        [Required]
        public string KeyValue { get; set; }

        [Required]
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
        public bool IsDeleted { get; set; }
        /// <summary>
        /// The audit fields can only be set inside this assembly.
        /// </summary>
        public string CreatedBy { get; internal set; }
        public DateTime Created { get; internal set; }
        public string ChangedBy { get; internal set; }
        public DateTime Changed { get; internal set; }
        public IList<MessageType> MessageTypes { get; set; }

        public IList<KeyValue> KeyValues { get; set; }

        #endregion
    }

    /// <summary>
    /// Identity by KeyId only. Unsaved keys with null ids compare equal.
    /// </summary>
    public class KeyComparer : IEqualityComparer<Key>
    {
        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object of type <paramref name="T" /> to compare.</param>
        /// <param name="y">The second object of type <paramref name="T" /> to compare.</param>
        /// <returns>
        /// true if the specified objects are equal; otherwise, false.
        /// </returns>
        public bool Equals(Key x, Key y)
        {
            if (ReferenceEquals(x, y))
                return true;

            if (x is null || y is null)
                return false;

            return x.KeyId == y.KeyId;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public int GetHashCode(Key obj)
        {
            // A null KeyId hashes to 0. The obj argument must not be null.
            return obj.KeyId.GetHashCode();
        }
    }
}
