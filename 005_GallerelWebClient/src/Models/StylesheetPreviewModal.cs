/*
 * String settings for a stylesheet preview modal: setup and preview modal ids, aria label
 * reference, title, and OK, confirm and cancel click values.
 */
namespace Gallerel.WebClient.Models
{
    public class StylesheetPreviewModal
    {
        public string StylesheetPreviewSetupModalId { get; set; }
        public string StylesheetPreviewModalId { get; set; }
        public string AriaLabelledBy { get; set; }
        public string Title { get; set; }
        public string OkClick { get; set; }
        public string ConfirmClick { get; set; }
        public string CancelClick { get; set; }
    }
}
