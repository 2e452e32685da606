/*
 * Select-director filter part for monitor agents, built without singular or plural names.
 */
using System.Web;
using DotLiquid;
using Gallerel.WebClient.Models.Parts.Filters.Base;

namespace Gallerel.WebClient.Models.Parts.Filters
{
    public class MonitorAgentPart : SelectDirectorPart
    {
        public MonitorAgentPart()
        {

        }
    }
}
