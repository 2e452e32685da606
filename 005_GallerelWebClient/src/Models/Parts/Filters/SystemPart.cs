/*
 * Select-director filter part named system, or systems when multiple.
 */
using System.Web;
using DotLiquid;
using Gallerel.WebClient.Models.Parts.Filters.Base;

namespace Gallerel.WebClient.Models.Parts.Filters
{
    public class SystemPart : SelectDirectorPart
    {
        public SystemPart() : base("system")
        {

        }
    }
}
