/*
 * Select-director filter part named direction, or directions when multiple, with an icon helper
 * string.
 */
using Gallerel.Model.Api.v4.FlowSearch;
using System.Web;
using DotLiquid;
using Gallerel.WebClient.Models.Parts.Filters.Base;

namespace Gallerel.WebClient.Models.Parts.Filters
{
    public class DirectionPart : SelectDirectorPart
    {
        public DirectionPart() : base("direction")
        {

        }

        public string IconHelper { get; set; }
    }
}
