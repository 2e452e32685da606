/*
 * Holds a table header cell that renders optional title, ng-if and class attributes. Each output
 * method returns an empty string when its value is null or empty, and the attribute text
 * otherwise. Sortable, title, text and ng-if default to empty, and the class defaults to
 * "text-left sortable".
 */
using System.Web;

namespace Gallerel.WebClient.Models.Parts.Tables
{
    public class TableThPart
    {
        public string Sortable { get; set; } = string.Empty;

        public string Title { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;
        public string NgIf { get; set; } = string.Empty;
        public string Class { get; set; } = "text-left sortable";
        public string NgTable { get; set; } = "tableParams";

        public bool IsNameWithChangedCreated { get; set; }

        public string TitleOutput()
        {
            if (string.IsNullOrEmpty(this.Title))
            {
                return string.Empty;
            }
            else
            {
                // A Title of "Name" returns title="Name".
                return string.Format("title=\"{0}\"", this.Title);
            }
        }

        public string NgIfOutput()
        {
            if (string.IsNullOrEmpty(this.NgIf))
            {
                return string.Empty;
            }
            else
            {
                return string.Format("ng-if=\"{0}\"", this.NgIf);
            }
        }

        public string ClassOutput()
        {
            // Setting Class to empty drops the attribute entirely, including the default sortable
            // classes.
            if (string.IsNullOrEmpty(this.Class))
            {
                return string.Empty;
            }
            else
            {
                return string.Format("class=\"{0}\"", this.Class);
            }
        }
    }
}
