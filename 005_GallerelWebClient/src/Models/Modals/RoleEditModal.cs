/*
 * Standard edit modal for roles, adding a flag for showing permissions and the MessageViewType.
 */
using System.Web.Mvc;
using Gallerel.Model.Api.v4.FlowSearch;
using Gallerel.Model.Config;

namespace Gallerel.WebClient.Models.Modals
{
    public class RoleEditModal : StandardEditModal
    {
        public bool ShowPermissions { get; set; }

        public MessageViewType ViewType { get; set; }
    }
}
