/*
 * Carries one flow event with its log view, display fields, message wrapper JSON, copy URL and
 * hidden additional field values for rendering event details.
 */
using System.Collections.Generic;
using Gallerel.Model.Api.v4.FlowEventDetails;
using Gallerel.Model.Config;

namespace Gallerel.WebClient.Models
{
    public class FlowEventViewModel
    {
        public LogView LogView { get; set; }
        public long? FlowSearchGroup { get; set; }
        public FlowEventDetailsEvent FlowEvent { get; set; }
        public string MessageWrapperJson { get; set; }
        public List<DisplayField> DisplayFields { get; set; }
        public string CopyUrl { get; set; }
        private string InternalMargin;
        /// <summary>
        /// Falls back to "mb-3" whenever the backing field is null, including after Margin is
        /// explicitly set to null.
        /// </summary>
        public string Margin
        {
            get
            {
                return InternalMargin ?? "mb-3";
            }
            set
            {
                InternalMargin = value;
            }
        }
        public Dictionary<string, string> HiddenAdditionalFieldValues { get; set; }
    }
}
