/*
 * Holds string settings and a placeholder flag for a filter-groups table, with no behaviour beyond
 * setting NameIdPrefix to an empty string on construction.
 */
using Gallerel.WebClient.Models;

namespace Gallerel.WebClient.Models.Parts
{
    public class FilteGroupsTablePart
    {
        public FilteGroupsTablePart()
        {
            // Only this string gets a default, so the other string properties stay null until set.
            this.NameIdPrefix = string.Empty;
        }


        public string JSManager { get; set; }
        public string OnKeyDown { get; set; }
        public bool EditPlaceholder { get; set; }
        public string FilterGroupHelper { get; set; }
        public string AppendTo { get; set; }
        public string NameIdPrefix { get; set; }
    }
}
