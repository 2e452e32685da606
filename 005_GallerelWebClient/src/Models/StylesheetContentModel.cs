/*
 * Holds stylesheet content with a flag for whether to render it as HTML.
 */
namespace Gallerel.WebClient.Models
{
    public class StylesheetContentModel
    {
        public string Content { get; set; }
        public bool RenderAsHTML { get; set; }

        public StylesheetContentModel(bool renderAsHtml, string content)
        {
            this.RenderAsHTML = renderAsHtml;
            this.Content = content;
        }
    }
}
