using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config
{
    /// <summary>
    /// Overwrites the value of the Parameter once the Parameter is inherited Resource.
    /// </summary>
    public class RepositoryParameter : Parameter
    {
        /// <summary>
        /// Used as the item id instead of the id of the inherited Parameter.
        /// </summary>
        public int? RepositoryParameterId
        {
            get; set;
        }

        /// <summary>
        /// Null means the override has not been saved yet.
        /// </summary>
        public override int? GetItemId()
        {
            return RepositoryParameterId;
        }

        public override ConfigItemTypes GetConfigItemType() =>
            ConfigItemTypes.RepositoryParameter;
    }
}
