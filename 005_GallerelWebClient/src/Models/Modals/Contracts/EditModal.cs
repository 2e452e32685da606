/*
 * Abstract modal base adding the JS manager and Angular controller names used by editable modals.
 */
using System.Web;

namespace Gallerel.WebClient.Models.Modals.Contracts
{
    public abstract class EditModal : BaseModal, Contracts.IEditModal, Contracts.IBaseModel
    {
        public string JSManager { get; set; }
        public string NgController { get; set; }
    }
}
