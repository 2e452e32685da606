/*
 * Select-director filter part named statusCode, or statusCodes when multiple, with an icon helper
 * string.
 */
using Gallerel.Model.Api.v4.FlowSearch;
using System.Web;
using DotLiquid;
using Gallerel.WebClient.Models.Parts.Filters.Base;

namespace Gallerel.WebClient.Models.Parts.Filters
{
    public class StatusCodePart : SelectDirectorPart
    {
        public StatusCodePart() : base("statusCode")
        {

        }

        public string IconHelper { get; set; }
    }
}
