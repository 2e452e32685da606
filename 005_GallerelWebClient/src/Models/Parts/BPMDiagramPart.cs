/*
 * Builds the ng-init attribute that calls init with the manager name, the editable flag and the
 * diagram reference. When NgModel is set it wins over BpmId and is passed as a single-quoted
 * string; otherwise BpmId is written as a number.
 */
using System.Web.Mvc;
using Gallerel.WebClient.Models.Parts.Base;

namespace Gallerel.WebClient.Models.Parts
{
    public class BPMDiagramPart : BasePart
    {
        /// <summary>
        /// The handler variable name for the AngularJS directive.
        /// </summary>
        public string NgManager { get; set; } = "bpmDiagramManager";
        public int? BpmId { get; set; }
        public bool Editable { get; set; }

        public MvcHtmlString GenerateNgInit()
        {
            string editableValue = Editable ? "true" : "false";
            string bpmIdValue = string.Empty;
            if (!BpmId.HasValue && string.IsNullOrEmpty(NgModel))
            {
                // With neither BpmId nor NgModel, null is passed.
                bpmIdValue = "null";
            }
            else
            {
                bpmIdValue = !string.IsNullOrEmpty(NgModel) ? "'" + NgModel + "'" : BpmId.ToString();
            }

            // Example: the default NgManager, Editable true, BpmId 7 and no NgModel give
            // ng-init="init(bpmDiagramManager,true,7)".
            var html = "ng-init=\"init(" + NgManager + "," + editableValue + "," + bpmIdValue + ")\"";
            return new MvcHtmlString(html);
        }
    }
}
