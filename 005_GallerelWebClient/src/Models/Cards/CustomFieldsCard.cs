/*
 * Holds the settings for a custom-fields card. JSManager is gated on permission: it reads as null
 * whenever PermittedCreateOrModify reports NotPermitted. IsReadOnly is derived from that gated
 * value, so a denied permission makes the card read-only even if a manager name was set.
 */
using System.Web;

namespace Gallerel.WebClient.Models.Cards
{
    public class CustomFieldsCard
    {
        public string PanelNgShow { get; set; }
        public string CustomFields { get; set; }

        private string jsManager;
        public string JSManager
        {
            get
            {
                if (this.PermittedCreateOrModify != null && this.PermittedCreateOrModify.NotPermitted)
                {
                    return null;
                }
                return this.jsManager;
            }
            set
            {
                this.jsManager = value;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return string.IsNullOrWhiteSpace(this.JSManager);
            }
        }
        public PermittedCreateOrModify PermittedCreateOrModify { get; set; }
    }
}
