/*
 * Edit card for repository items. QuickEditManager reads as null whenever PermittedCreateOrModify
 * reports NotPermitted. ShowQickEdit is derived from that gated value, so a denied permission
 * turns quick edit off whatever manager name was assigned.
 */
using Gallerel.Model.Config;
using Gallerel.WebClient.Models.Cards.Contracts;
using System.Web;

namespace Gallerel.WebClient.Models.Cards
{
    public class RepositoryEditCard : Contracts.EditCard
    {
        public string DisabledParameter { get; set; } = "";
        
        public bool ShowIncludeDeletedCheckbox { get; set; } = true;

        private string quickEditManager;
        public string QuickEditManager
        {
            get 
            {
                if (this.PermittedCreateOrModify != null && this.PermittedCreateOrModify.NotPermitted)
                {
                    return null;
                }

                return this.quickEditManager; 
            }
            set 
            {
                this.quickEditManager = value; 
            }
        }

        public bool HasArtifactRenaming { get; set; }

        public bool VisibleInSearch { get; set; }

        /// <summary>
        /// True only when the permission-gated QuickEditManager is non-empty. IsNullOrEmpty is used
        /// here, so a whitespace-only manager name still counts as present.
        /// </summary>
        public bool ShowQickEdit
        {
            get
            {
                return !string.IsNullOrEmpty(this.QuickEditManager);
            }
        }

        public string RightSideButton { get; set; }
        
    }
}
