/*
 * Extends the API FlowSearchGroupBy with a Value string for the web client.
 */
using System.Web;
using DotLiquid;

namespace Gallerel.WebClient.Models.FlowSearch
{
    public class FlowSearchGroupByWithValue : Gallerel.Model.Api.v4.FlowSearch.FlowSearchGroupBy
    {
        public string Value { get; set; }
    }
}
