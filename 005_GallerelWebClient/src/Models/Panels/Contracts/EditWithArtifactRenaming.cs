/*
 * Abstract panel with a JS manager, a remove action and an artifact-renaming flag. It counts as
 * read-only whenever JSManager is null, empty or whitespace.
 */
using System.Web;

namespace Gallerel.WebClient.Models.Panels.Contracts
{
    public abstract class EditWithArtifactRenaming : BasePanel
    {
        public string JSManager { get; set; }
        public string RemoveButtonAction { get; set; }
        public bool ArtifactRenaming { get; set; }
        public bool IsReadOnly
        {
            get
            {
                return string.IsNullOrWhiteSpace(this.JSManager);
            }
        }
    }
}
