/*
 * Plain string settings for an export modal: element id, aria label reference, title, text,
 * JSManager, and Yes and No click values.
 */
namespace Gallerel.WebClient.Models
{
	public class ExportModal
	{
		public string ExportModalId { get; set; }
		public string AriaLabelledBy { get; set; }
		public string Title { get; set; }
		public string Text { get; set; }
		public string JSManager { get; set; }
		public string YesClick { get; set; }
        public string NoClick { get; set; }
    }
}
