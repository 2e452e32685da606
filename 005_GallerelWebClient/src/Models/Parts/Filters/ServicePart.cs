/*
 * Select-director filter part named service, or services when multiple, with an icon helper
 * string.
 */
using Gallerel.Model.Api.v4.FlowSearch;
using System.Web;
using Gallerel.WebClient.Models.Parts.Filters.Base;

namespace Gallerel.WebClient.Models.Parts.Filters
{
    public class ServicePart : SelectDirectorPart
    {
        public ServicePart() : base("service")
        {

        }

        public string IconHelper { get; set; }
    }
}
