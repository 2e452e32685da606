/*
 * Contract for repository item view models: a settable custom metadata list and a create-or-modify
 * permission.
 */
using System.Collections.Generic;
using System.Web;
using Gallerel.Model.Config;

namespace Gallerel.WebClient.Models
{
    public interface IRepositoryItmeViewModel
    {
        List<CustomMetaData> CustomMetaDatas { get; set; }

        PermittedCreateOrModify PermittedCreateOrModify { get; set; }

    }
}
