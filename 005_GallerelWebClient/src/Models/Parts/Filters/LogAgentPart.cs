/*
 * Filter part holding only the select-director name for log agents.
 */
using System.Web;
using DotLiquid;

namespace Gallerel.WebClient.Models.Parts.Filters
{
    public class LogAgentPart : Base.BaseFilterPart
    {
        public string SelectDirectorLogAgents { get; set; }
    }
}
