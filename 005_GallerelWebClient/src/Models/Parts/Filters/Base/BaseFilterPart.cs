/*
 * Base for filter parts, holding the name of the Angular model they bind to. A null value reads
 * back as "filters", while an empty string is kept.
 */
using System.Web;
using DotLiquid;

namespace Gallerel.WebClient.Models.Parts.Filters.Base
{
    public class BaseFilterPart
    {
        private string ngModel;
        public virtual string NgModel
        {
            get {
                if (this.ngModel == null)
                {
                    return "filters";
                }

                return this.ngModel;
            }
            set
            {
                this.ngModel = value;
            }
        }
    }
}
