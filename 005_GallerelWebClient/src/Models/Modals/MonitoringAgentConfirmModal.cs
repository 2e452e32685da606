/*
 * Confirmation modal carrying the Angular model name and the yes and no click expressions.
 */
using Gallerel.WebClient.Models.Modals.Contracts;

namespace Gallerel.WebClient.Models.Modals
{
    public class MonitoringAgentConfirmModal : BaseModal
    {
        public string NgModel { get; set; }
        public string YesClick { get; set; }

        public string NoClick { get; set; }

    }
}
