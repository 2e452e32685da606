/*
 * Edit modal that adds only the name of the Angular model to bind.
 */
using System.Web;
using Gallerel.WebClient.Models.Modals.Contracts;

namespace Gallerel.WebClient.Models.Modals
{
    public class MonitoringAgentModal : EditModal
    {
        public string NgModel { get; set; }
    }
}
