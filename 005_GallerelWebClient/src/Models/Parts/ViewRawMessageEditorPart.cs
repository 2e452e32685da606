/*
 * Adds a JSManager name and a ModalId, both empty by default, to BasePart.
 */
using Gallerel.WebClient.Models.Parts.Base;

namespace Gallerel.WebClient.Models.Parts
{
    public class ViewRawMessageEditorPart : BasePart
    {
        public string JSManager { get; set; } = "";
        public string ModalId { get; set; } = "";
    }
}
