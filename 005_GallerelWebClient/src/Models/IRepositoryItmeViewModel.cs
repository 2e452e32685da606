using System.Collections.Generic;
using System.Web;
using IM.Libraries.Model.Config;

namespace Gallerel.WebClient.Models
{
    public interface IRepositoryItmeViewModel
    {
        List<CustomMetaData> CustomMetaDatas { get; set; }

        PermittedCreateOrModify PermittedCreateOrModify { get; set; }

    }
}
