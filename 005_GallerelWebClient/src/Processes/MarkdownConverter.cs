/*
 * Turns Markdown text into HTML. Convert normalizes line endings, runs Markdig with the advanced,
 * Bootstrap and emoji extensions, expands Font Awesome shortcodes into icon tags, stripes tables
 * and passes the result through the article HTML neutraliser. AddLinksOnHeadings is a separate
 * pass over finished HTML. ExtractHeaders maps each h2 to h5 heading's markup to a copy that ends
 * with a link icon pointing at the heading's own id, and ReplaceHeaders writes those copies back
 * into the text.
 */
using Markdig;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Gallerel.WebClient.Processes
{
    public class MarkdownConverter
    {
        /// <summary>
        /// Matches only h2 to h5 tags that carry an id attribute. Without the Singleline option,
        /// '.' stops at line breaks, so a heading whose markup spans lines is not matched. The
        /// unnamed-free pattern numbers the named groups left to right, so HeaderEnd is group 4.
        /// </summary>
        private const string RegExpHeaders = @"(?<HeaderStart><h[2345].*?id=""(?<HeaderId>.*?)"".*?>)(?<HeaderInner>.*?)(?<HeaderEnd><\/h[2345]>)";

        public static string Convert(string markdownContent, bool compile)
        {
            // "\r\n" is listed first, so a CRLF pair ends one line instead of being split into two
            // lines with an empty line between them.
            string[] lines = markdownContent.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
            StringBuilder appendedLines = new StringBuilder();

            // Normalize the line endings in the markdown.
            foreach (string line in lines)
            {
                appendedLines.AppendLine(line);
            }

            return MarkdownToHtml(appendedLines);
        }

        private static string MarkdownToHtml(StringBuilder markdown)
        {
			var pipelineBuilder = new MarkdownPipelineBuilder();
            pipelineBuilder.UseAdvancedExtensions();
            pipelineBuilder.UseBootstrap();
            pipelineBuilder.UseEmojiAndSmiley();
			

            string html;
            var pipeline = pipelineBuilder.Build();

            html = Markdown.ToHtml(markdown.ToString(), pipeline);

            // Default light style, for example ":fa-home:" becomes <i class="fal fa-home"></i>.
            Regex regEx = new Regex(@":(fa-[a-z0-9-]+?):", RegexOptions.IgnoreCase);
            html = regEx.Replace(html, @"<i class=""fal $1""></i>");
            // An explicit style prefix is kept, for example ":fas fa-home:" becomes <i class="fas
            // fa-home"></i>; the earlier pattern cannot consume this form, because its "fa-" is
            // preceded by a space, not a colon.
            Regex regExTypeOfFa = new Regex(@":(fa[srlb]) (fa-[a-z0-9-]+?):", RegexOptions.IgnoreCase);
            html = regExTypeOfFa.Replace(html, @"<i class=""$1 $2""></i>");

            // Only an exact class="table" attribute is rewritten; tables carrying any other class
            // string stay unchanged.
            html = html.Replace("<table class=\"table\">", "<table class=\"table table-striped\">");

            // For few safety add entities, as for HTML articles.
            html = Extensions.HtmlExtensions.NeutraliseArticleHtml(html);

            return html;
        }

        public static string AddLinksOnHeadings(string html)
        {
            return ReplaceHeaders(ExtractHeaders(html), html);
        }

        public static Dictionary<string, string> ExtractHeaders(string html)
        {
            MatchCollection headers = Regex.Matches(html, RegExpHeaders);
            Dictionary<string, string> ret = new Dictionary<string, string>();

            foreach (Match header in headers)
            {
                string id = header.Groups["HeaderId"].Value;
                string link = " <a title=\"Go to headline\" class=\"x-hidden-focus\" href=\"#" + id + "\" target='_self'><i class=\"fal fa-link\"></i></a>";

                // Groups[4] is HeaderEnd, so the link is placed inside the heading, just before
                // its closing tag.
                string newHeader = header.Groups["HeaderStart"].Value + header.Groups["HeaderInner"].Value + link + header.Groups[4].Value;

                try
                {
                    // Add throws on a duplicate key, so identical heading markup is stored only
                    // once; the later Replace still updates every occurrence.
                    ret.Add(header.Value, newHeader);
                }
                catch (Exception)
                {
                    ; // Should not happen, just in case...
                }
            }

            return ret;
        }

        private static string ReplaceHeaders(Dictionary<string, string> headers, string html)
        {
            StringBuilder newHtml = new StringBuilder(html);

            foreach (KeyValuePair<string, string> kvp in headers)
            {
                // StringBuilder.Replace substitutes every occurrence of the original heading
                // markup, not just the first.
                newHtml = newHtml.Replace(kvp.Key, kvp.Value);
            }

            return newHtml.ToString();
        }
    }
}
