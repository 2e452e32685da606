using System.Web.Mvc;
using Gallerel.WebClient.Models.Modals.Contracts;

namespace Gallerel.WebClient.Models.Modals
{
    /// <summary>
    /// Confirmation modal for removing one event, identified by GallerelId.
    /// </summary>
    public class RemoveEventModal : BaseModal
    {
        public string RemoveModalId { get; set; }
        public long GallerelId { get; set; }

        public string YesClick { get; set; }

        public string NoClick { get; set; }
    }
}
