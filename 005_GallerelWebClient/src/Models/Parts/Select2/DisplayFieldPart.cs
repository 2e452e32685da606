/*
 * Extends DefaultPart with OnOpenClose, AppendTo and OnChange strings, each empty by default.
 */
namespace Gallerel.WebClient.Models.Parts.Select2
{
    public class DisplayFieldPart : DefaultPart
    {
        public string OnOpenClose { get; set; } = "";
        public string AppendTo { get; set; } = "";
        public string OnChange { get; set; } = "";
    }
}
