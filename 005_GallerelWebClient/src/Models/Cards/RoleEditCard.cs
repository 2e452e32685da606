/*
 * Standard edit card for roles, adding a flag for showing permissions and the MessageViewType to
 * render with.
 */
using Gallerel.Model.Config;
using Gallerel.WebClient.Models.Cards.Contracts;
using System.Web;

namespace Gallerel.WebClient.Models.Cards
{
    public class RoleEditCard : StandardEditCard
    {
        public bool ShowPermissions { get; set; }

        public MessageViewType ViewType { get; set; }
    }
}
