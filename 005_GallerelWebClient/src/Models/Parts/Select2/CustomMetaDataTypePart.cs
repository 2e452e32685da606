/*
 * Extends DefaultPart with Filter and IconHelper strings; it has no logic.
 */
namespace Gallerel.WebClient.Models.Parts.Select2
{
    public class CustomMetaDataTypePart : DefaultPart
    {
        public string Filter { get; set; }
        public string IconHelper { get; set; }
    }
}
