using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config
{
    /// <summary>
    /// Repository item grouping services, contracts and landscape diagrams. It is active on
    /// construction.
    /// </summary>
    [Serializable]
    public class Integration : RepositoryItem
    {
        public Integration()
        {
            this.IsActive = true;
        }

        public int? IntegrationId { get; set; }

        public List<Service> Services { get; set; }
        public List<Contract> Contracts { get; set; }
        public List<IntegrationLandscape> IntegrationLandscapes { get; set; }


        #region Methods

        /// <summary>
        /// Gets the type of the configuration item.
        /// </summary>
        /// <returns></returns>
        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.Integration;
        }
        #endregion
    }

    /// <summary>
    /// Identity by IntegrationId only. Unsaved integrations with null ids compare equal.
    /// </summary>
    public class IntegrationComparer : IEqualityComparer<Integration>
    {
        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object of type <paramref name="T" /> to compare.</param>
        /// <param name="y">The second object of type <paramref name="T" /> to compare.</param>
        /// <returns>
        /// true if the specified objects are equal; otherwise, false.
        /// </returns>
        public bool Equals(Integration x, Integration y)
        {
            if (ReferenceEquals(x, y))
                return true;

            if (x is null || y is null)
                return false;

            return x.IntegrationId == y.IntegrationId;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public int GetHashCode(Integration obj)
        {
            // A null id hashes to 0. The obj argument must not be null.
            return obj.IntegrationId.GetHashCode();
        }
    }
}
