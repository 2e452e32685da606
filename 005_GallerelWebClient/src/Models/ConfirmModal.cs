/*
 * Holds a confirmation modal's id and its Yes and No click strings, on top of whatever BaseModal
 * carries.
 */
using Gallerel.WebClient.Models.Modals.Contracts;

namespace Gallerel.WebClient.Models
{
    public class ConfirmModal : BaseModal
    {
        public string ConfirmModalId { get; set; }
        public string YesClick { get; set; }
        public string NoClick { get; set; }
    }
}
