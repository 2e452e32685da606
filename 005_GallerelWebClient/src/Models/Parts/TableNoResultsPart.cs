/*
 * Settings for a table's no-results row; NumberOfItems defaults to "numberOfItems" and Id to
 * empty.
 */
#region Imports

using System.Web.Mvc;
using Gallerel.WebClient.Models.Parts.Base;

#endregion

namespace Gallerel.WebClient.Models.Parts
{
    public class TableNoResultsPart : BasePart
    {
        public string NumberOfItems { get; set; } = "numberOfItems";
        public string Id { get; set; } = string.Empty;
        public MvcHtmlString GetId
        {
            get
            {
                // A blank Id yields an empty string, so no attribute is written; Id "x" yields
                // id="filter_noresult_x".
                if (string.IsNullOrWhiteSpace(Id))
                {
                    return new MvcHtmlString(string.Empty);
                }

                return new MvcHtmlString("id=\"filter_noresult_" + Id + "\"");
            }
        }
    }
}
