/*
 * Modal model for copying a value. It holds a label and value pair, a general filter, and paired
 * show and value strings for the system, service, direction, type and log-agent filters. A second
 * group of id, label, title, text and value fields follows.
 */
using System.Web;
using Gallerel.WebClient.Models.Modals.Contracts;

namespace Gallerel.WebClient.Models.Modals
{
    public class CopyValueModal : BaseModal
    {
        public string Label { get; set; }
        public string Value { get; set; }

        public string ShowFilter { get; set; }
        public string Filter { get; set; }

        public string ShowFilterSystem { get; set; }
        public string FilterSystem { get; set; }
        public string ShowFilterService { get; set; }
        public string FilterService { get; set; }
        public string ShowFilterDirection { get; set; }
        public string FilterDirection { get; set; }
        public string ShowFilterType { get; set; }
        public string FilterType { get; set; }
        public string ShowFilterLogAgent { get; set; }
        public string FilterLogAgent { get; set; }


        /// <summary>
        /// This group mirrors ModalId, AriaLabelledBy, Title, Text, Label and Value for a second
        /// dialog.
        /// </summary>
        public string ConfirmModalId2 { get; set; }
        public string AriaLabelledBy2 { get; set; }

        public string Title2 { get; set; }
        public string Text2 { get; set; }
        public string Label2 { get; set; }
        public string Value2 { get; set; }
    }
}
