/*
 * Select-director filter part for search field data types, built without singular or plural names.
 */
using System.Web;
using DotLiquid;
using Gallerel.WebClient.Models.Parts.Filters.Base;

namespace Gallerel.WebClient.Models.Parts.Filters
{
    public class SearchFieldDataTypePart : SelectDirectorPart
    {
        public SearchFieldDataTypePart()
        {

        }
    }
}
