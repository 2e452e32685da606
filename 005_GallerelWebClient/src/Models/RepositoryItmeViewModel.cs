/*
 * Implements the repository item view model, taking the metadata list through the constructor and
 * leaving the permission to be set afterwards.
 */
using Gallerel.Model.Config;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Web;

namespace Gallerel.WebClient.Models
{
    public class RepositoryItmeViewModel: IRepositoryItmeViewModel
    {
        public RepositoryItmeViewModel(List<CustomMetaData> customMetaDatas)
        {
            // Keeps the caller's list reference, so later changes to that list show here.
            this.CustomMetaDatas = customMetaDatas;
        }

        public List<CustomMetaData> CustomMetaDatas { get; set; }

        public PermittedCreateOrModify PermittedCreateOrModify { get; set; }
    }
}
