/*
 * Edit card carrying two flags, IsRestriction and IsPostGroup, for rendering filter groups.
 */
using System.Web;

namespace Gallerel.WebClient.Models.Cards
{
    public class FilterGroupsCard : Contracts.EditCard
    {
        public bool IsRestriction { get; set; }
        
        public bool IsPostGroup { get; set; }
        
    }
}
