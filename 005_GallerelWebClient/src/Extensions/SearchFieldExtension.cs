/*
 * Serialises search fields into an array of {id, data:{Name, Description}} literals for Select2.
 * Each field needs an id, because .Value on a null SearchFieldId throws. The count guard keeps
 * Aggregate from throwing on an empty list, which yields "[]".
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

using Gallerel.Model.Config;

namespace Gallerel.WebClient.Extensions
{
    public static class SearchFieldExtension
    {
        public static MvcHtmlString SearchFieldsToJsonFriendlySelect2Array(this List<SearchField> searchFields)
        {
            var relations = string.Empty;
            if (searchFields.Count > 0)
                relations = searchFields.Select(sf => $"{{id:{sf.SearchFieldId.Value},data:{{Name:'{HttpUtility.JavaScriptStringEncode(sf.Name)}',Description:'{HttpUtility.JavaScriptStringEncode(sf.Description)}'}}}}").Aggregate((a, b) => $"{a},{b}");

            return new MvcHtmlString($"[{relations}]");
        }
    }
}
