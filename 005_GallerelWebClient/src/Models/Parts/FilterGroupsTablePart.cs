/*
 * Settings holder for a filter groups table view part; every value is a plain property set by the
 * caller.
 */
#region Imports

using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Web;
using System.Web.Mvc;

#endregion

namespace Gallerel.WebClient.Models.Parts
{
    public class FilterGroupsTablePart
    {
        public FilterGroupsTablePart()
        {
            // Reading NameIdPrefix before any assignment yields an empty string, not null.
            NameIdPrefix = string.Empty;
        }
        public string JSManager { get; set; }
        public string OnKeyDown { get; set; }
        public bool EditPlaceholder { get; set; }
        public string FilterGroupHelper { get; set; }
        public bool IsPostGroup { get; set; }
        public string AppendTo { get; set; }
        public string NameIdPrefix { get; set; }
    }
}
