/*
 * Editor settings on top of BasePart, with defaults EditorType "html", EditorSize "medium",
 * CustomMetaDataId -1 and ReadOnly false; the attribute strings start as null.
 */
using Gallerel.WebClient.Models.Parts.Base;

namespace Gallerel.WebClient.Models.Parts
{
    public class SplitEditorPart : BasePart
    {
        public string EditorType { get; set; } = "html";
        public string JSManager { get; set; }
        public string TextareaAttributes { get; set; }
        public string OpenEditorAttributes { get; set; }
        public int CustomMetaDataId { get; set; } = -1;
        public bool ReadOnly { get; set; }
        public string EditorSize { get; set; } = "medium";
    }
}
