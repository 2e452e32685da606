/*
 * Pairs a flow event with a reader over a message body, plus that body's content type and file
 * name.
 */
using Gallerel.Model.Api.v4.FlowEventDetails;
using System.IO;

namespace Gallerel.WebClient.Models
{
	public class EventMessageBodyStream
	{
		public string ContentType { get; set; }

		public string FileName { get; set; }

		public FlowEventDetailsEvent Event { get; set; }

		public StreamReader StreamReader { get; set; }
	}
}
