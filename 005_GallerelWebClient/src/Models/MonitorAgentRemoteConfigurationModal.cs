/*
 * Id, aria label reference, title and JSManager string for a remote configuration modal.
 */
namespace Gallerel.WebClient.Models
{
	public class MonitorAgentRemoteConfigurationModal
	{
		public string SourceRemoteConfigurationModalId { get; set; }
		public string AriaLabelledBy { get; set; }
		public string Title { get; set; }
		public string JSManager { get; set; }
	}
}
