/*
 * Four repository item view models, one each for integrations, contracts, systems and services,
 * all built on RepositoryItemViewModel. Each constructor only forwards its custom metadata list to
 * the base, which stores it as CustomMetaDatas and provides the checkbox markup builder. The extra
 * lists hold custom metadata for other item types and stay null until a caller assigns them.
 */
using System.Collections.Generic;
using Gallerel.Model.Config;

namespace Gallerel.WebClient.Models
{
    public class RepositoryIntegrationViewModel : RepositoryItemViewModel
    {
        public RepositoryIntegrationViewModel(List<CustomMetaData> customMetaDatas)
            : base(customMetaDatas)
        {
        }

        public List<CustomMetaData> ServiceCustomMetaDatas { get; set; }
        public List<CustomMetaData> SystemCustomMetaDatas { get; set; }
        public List<CustomMetaData> ContractCustomMetaDatas { get; set; }
    }

    public class RepositoryContractViewModel : RepositoryItemViewModel
    {
        public RepositoryContractViewModel(List<CustomMetaData> customMetaDatas)
            : base(customMetaDatas)
        {
        }

        public List<CustomMetaData> IntegrationCustomMetaDatas { get; set; }
        public List<CustomMetaData> SystemCustomMetaDatas { get; set; }
        public List<CustomMetaData> ServiceCustomMetaDatas { get; set; }
    }

    public class RepositorySystemViewModel : RepositoryItemViewModel
    {
        public RepositorySystemViewModel(List<CustomMetaData> customMetaDatas)
            : base(customMetaDatas)
        {
        }

        /// <summary>
        /// Unlike the integration and contract models, the system and service models also carry a
        /// list named for their own type beside CustomMetaDatas.
        /// </summary>
        public List<CustomMetaData> SystemCustomMetaDatas { get; set; }
        public List<CustomMetaData> IntegrationCustomMetaDatas { get; set; }
        public List<CustomMetaData> ContractCustomMetaDatas { get; set; }
        public List<CustomMetaData> ServiceCustomMetaDatas { get; set; }
        /// <summary>
        /// Only the system model carries an id; it stays null until assigned.
        /// </summary>
        public int? Id { get; set; }
    }

    public class RepositoryServiceViewModel : RepositoryItemViewModel
    {
        public RepositoryServiceViewModel(List<CustomMetaData> customMetaDatas)
            : base(customMetaDatas)
        {
        }

        public List<CustomMetaData> SystemCustomMetaDatas { get; set; }
        public List<CustomMetaData> IntegrationCustomMetaDatas { get; set; }
        public List<CustomMetaData> ContractCustomMetaDatas { get; set; }
        public List<CustomMetaData> ServiceCustomMetaDatas { get; set; }
    }
}
