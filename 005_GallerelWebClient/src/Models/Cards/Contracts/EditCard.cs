/*
 * Gives edit cards a manager function that is exposed only when permissions allow editing.
 * Read-only state is derived from that gated value, so a card with editing denied looks the same
 * as a card with no manager.
 */
namespace Gallerel.WebClient.Models.Cards.Contracts
{
    /// <summary>
    /// Base class for all edit-cards.
    /// </summary>
    public abstract class EditCard : BaseCard
    {
        /// <summary>
        /// Gets or sets the root ViewModel or Model for the Angular Manager.
        /// </summary>
        public string NgModel { get; set; }

        private string jsManager;

        /// <summary>
        /// Gets or sets the function used to update/edit the entity.
        /// </summary>
        public string JSManager
        {
            get
            {
                // A null PermittedCreateOrModify counts as permitted. Only an explicit
                // NotPermitted hides the stored name, and the field itself is not cleared.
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

        /// <summary>
        /// Is read-only
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                // Reads the gated getter rather than the field, so a card is read-only when no
                // manager was set, when it is blank, or when editing is denied.
                return string.IsNullOrWhiteSpace(this.JSManager);
            }
        }

        /// <summary>
        /// Configured permissions
        /// </summary>
        public PermittedCreateOrModify PermittedCreateOrModify { get; set; }
    }
}
