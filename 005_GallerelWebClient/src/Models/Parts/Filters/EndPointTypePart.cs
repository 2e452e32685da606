/*
 * Filter part holding only the select-director name for endpoint types.
 */
using System.Web;
using DotLiquid;

namespace Gallerel.WebClient.Models.Parts.Filters
{
    public class EndPointTypePart : Base.BaseFilterPart
    {
        public string SelectDirectorEndPointTypes { get; set; }
    }
}
