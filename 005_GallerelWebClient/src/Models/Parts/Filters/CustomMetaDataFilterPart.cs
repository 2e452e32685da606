/*
 * Filter part for custom metadata. It has defaults for the button CSS classes and the Angular
 * manager name, plus repository types, a header flag and an id suffix that defaults to empty.
 */
using System.Web;
using Gallerel.Model.Config;
using Gallerel.WebClient.Models.Parts.Filters.Base;

namespace Gallerel.WebClient.Models.Parts.Filters
{
    public class CustomMetaDataFilterPart : BaseFilterPart
    {
    
        public string ButtonClass { get; set; } = "col-12 col-sm-1 mt-2 mt-md-0";
        public string NgManager { get; set; } = "CustomMetaDataFilter";

        public CustomMetaDataRepositoryTypes RepositoryTypes { get; set; }
        public bool IsHeader { get; set; }
        public string FilterIdSuffix { get; set; } = string.Empty;
    }
}
