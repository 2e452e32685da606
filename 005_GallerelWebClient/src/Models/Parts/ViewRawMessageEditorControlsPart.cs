/*
 * Adds three JSManager names and a ModalId to BasePart, each empty by default; it has no logic.
 */
using Gallerel.WebClient.Models.Parts.Base;

namespace Gallerel.WebClient.Models.Parts
{
    public class ViewRawMessageEditorControlsPart : BasePart
    {
        public string EventJSManager { get; set; } = "";
        public string EncodingJSManager { get; set; } = "";
        public string EditorSettingsJSManager { get; set; } = "";
        public string ModalId { get; set; } = "";
    }
}
