/*
 * Contract for view models holding custom metadata entries and a PermittedCreateOrModify value.
 */
using System.Collections.Generic;
using Gallerel.Model.Config;

namespace Gallerel.WebClient.Models
{
    public interface IRepositoryItemViewModel
    {
        List<CustomMetaData> CustomMetaDatas { get; set; }
        PermittedCreateOrModify PermittedCreateOrModify { get; set; }
    }
}
