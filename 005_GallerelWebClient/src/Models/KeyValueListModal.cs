/*
 * String settings for a key-value list modal: id, aria label reference, title, text, OK click, API
 * state and message, and the list itself as one string.
 */
using Gallerel.WebClient.Models.Modals.Contracts;
using Gallerel.Model.Config;

namespace Gallerel.WebClient.Models
{
	public class KeyValueListModal
	{
		public string KeyValueListModalId { get; set; }

		public string AriaLabelledBy { get; set; }

		public string Title { get; set; }

		public string Text { get; set; }

		public string OkClick { get; set; }

		public string ApiState { get; set; }

		public string ApiMessage { get; set; }

		public string List { get; set; }
	}
}
