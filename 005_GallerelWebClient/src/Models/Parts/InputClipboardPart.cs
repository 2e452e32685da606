/*
 * Plain holder for a label, name and value, with no logic.
 */
namespace Gallerel.WebClient.Models.Parts
{
    public class InputClipboardPart
    {
        public string Label { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
