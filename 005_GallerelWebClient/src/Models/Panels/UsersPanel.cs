/*
 * Edit panel listing users together with the id of the modal that edits them.
 */
using Gallerel.Model.Config;
using Gallerel.WebClient.Models.Panels.Contracts;
using System.Web;

namespace Gallerel.WebClient.Models.Panels
{
    public class UsersPanel : EditPanel
    {
        public string UsersModalId { get; set; }
        public string Users { get; set; }
    }
}
