/*
 * Turns processing states, directions and event-direction flags into display strings, and
 * processing states into HTML markup for layered Font Awesome icons. GetProcessingStateIcon picks
 * colors from the state and an optional status code type, then fills the tooltip with
 * GetProcessingStateText, so both must cover the same states. GetProcessingStateTitle gives a
 * shorter label for those states. Every method is static and keeps no state. Values that match no
 * branch fall back to an unprocessed text, an empty string or a plain gear icon.
 */
namespace Gallerel.WebClient.Helpers
{
	using Gallerel.Model.Config;
	using Gallerel.Model.Log;

	/// <summary>
	/// Comon actions that should return text readable for Gallerel..
	/// </summary>
	public class NameHelper
	{
		/// <summary>
		/// Returns a fa-layers span whose title is the state text; placeholder {1} takes the
		/// overlay color, so the masked background shape becomes, for example, text-black-50 or
		/// text-white-30.
		/// </summary>
		public static string GetProcessingStateIcon(ProcessingState processingState, LogStatusCodeType? logStatusCodeType = null)
		{
			// The overlay stays black when no status code type is given or when it is None or
			// Warning; any other type, such as Error or NotAllowed, turns it white.
			string iconOverlayColor = "black";

			if (logStatusCodeType.HasValue)
			{
				if (logStatusCodeType != LogStatusCodeType.None && logStatusCodeType != LogStatusCodeType.Warning)
				{
					iconOverlayColor = "white";
				}
			}

			// Processed stacks three layers: the gear-masked circle in the overlay color, a filled
			// circle in colorNotAllowed and a check mark in colorAllowed.
			if (processingState == ProcessingState.Processed)
			{
				string colorAllowed = "success";
				string colorNotAllowed = "white";

				// Inversed is allowed
				if (logStatusCodeType.HasValue && logStatusCodeType == LogStatusCodeType.NotAllowed)
				{
					colorAllowed = "white";
					colorNotAllowed = "success";
				}

				return string.Format("<span class=\"fa-layers n-icon-1-5\" title=\"{0}\"><i class=\"fas fa-circle text-{1}-50\" data-fa-mask=\"far fa-gear\" data-fa-transform=\"shrink-3 right-6\" style=\"left: -0.25em;\"></i><i class=\"fas fa-circle text-" + colorNotAllowed + "\" data-fa-transform=\"shrink-4 right-4\"></i><i class=\"fa fa-check-circle text-" + colorAllowed + "\" data-fa-transform=\"shrink-4 right-4\"></i></span>", GetProcessingStateText(processingState), iconOverlayColor);
			}
			// Every matched branch returns, so this plain if still acts as part of one chain and
			// at most one state's markup is built.
			if (processingState == ProcessingState.CompletedWithWarnings)
			{
				string colorAllowed = "warning";
				string colorNotAllowed = "white";

				// Inversed is allowed
				if (logStatusCodeType.HasValue && logStatusCodeType == LogStatusCodeType.Warning)
				{
					colorAllowed = "white";
					colorNotAllowed = "warning";
				}

				return string.Format("<span class=\"fa-layers n-icon-1-5\" title=\"{0}\"><i class=\"fas fa-triangle text-{1}-50\" data-fa-mask=\"far fa-gear\" data-fa-transform=\"shrink-3 right-5\" style=\"left: -0.25em;\"></i><i class=\"fas fa-triangle text-" + colorNotAllowed + "\" data-fa-transform=\"shrink-4 right-3\" style=\"top: 0.025em;\"></i><i class=\"fa fa-exclamation-triangle text-" + colorAllowed + "\" data-fa-transform=\"shrink-4 right-3\" style=\"top: 0.025em;\"></i></span>", GetProcessingStateText(processingState), iconOverlayColor);
			}
			else if (processingState == ProcessingState.Failed)
			{
				string colorAllowed = "danger";
				string colorNotAllowed = "white";

				// Inversed is allowed
				if (logStatusCodeType.HasValue && logStatusCodeType == LogStatusCodeType.Error)
				{
					colorAllowed = "white";
					colorNotAllowed = "danger";
				}

				return string.Format("<span class=\"fa-layers n-icon-1-5\" title=\"{0}\"><i class=\"fas fa-circle text-{1}-50\" data-fa-mask=\"far fa-gear\" data-fa-transform=\"shrink-3 right-6\" style=\"left: -0.25em;\"></i><i class=\"fas fa-circle text-" + colorNotAllowed + "\" data-fa-transform=\"shrink-4 right-4\"></i><i class=\"fa fa-times-circle text-" + colorAllowed + "\" data-fa-transform=\"shrink-4 right-4\"></i></span>", GetProcessingStateText(processingState), iconOverlayColor);
			}
			// Reindexing has only two layers and a lighter -30 background; ReIndexing only
			// recolors the sync icon to white, as there is no filled circle to swap.
			if (processingState == ProcessingState.Reindexing)
			{
				string colorAllowed = "info";

				// Inversed is allowed
				if (logStatusCodeType.HasValue && logStatusCodeType == LogStatusCodeType.ReIndexing)
				{
					colorAllowed = "white";
				}

				return string.Format("<span class=\"fa-layers n-icon-1-5\" title=\"{0}\"><i class=\"fas fa-circle text-{1}-30\" data-fa-mask=\"far fa-gear\" data-fa-transform=\"shrink-3 right-6\" style=\"left: -0.25em;\"></i><i class=\"fas fa-sync-alt text-" + colorAllowed + "\" data-fa-transform=\"shrink-4 right-4\"></i></span>", GetProcessingStateText(processingState), iconOverlayColor);
			}
			else if (processingState == ProcessingState.Counted)
			{
				// Counted uses a fixed black-50 plus icon; the status code type changes only the
				// overlay color.
				string colorAllowed = "black-50";

				return string.Format("<span class=\"fa-layers n-icon-1-5\" title=\"{0}\"><i class=\"fas fa-circle text-{1}-30\" data-fa-mask=\"far fa-gear\" data-fa-transform=\"shrink-3 right-6\" style=\"left: -0.25em;\"></i><i class=\"far fa-plus-circle text-" + colorAllowed + "\" data-fa-transform=\"shrink-4 right-4\"></i></span>", GetProcessingStateText(processingState), iconOverlayColor);
			}

			// Unknown
			return string.Format("<span class=\"fa-layers n-icon-1-5\" title=\"{0}\"><i class=\"far fa-gear text-{1}-30\" style=\"left: -0.25em;\"></i></span>", GetProcessingStateText(processingState), iconOverlayColor);
		}

		/// <summary>
		/// Gives the sentence used as the icon tooltip; any state not listed yields Event
		/// unprocessed.
		/// </summary>
		public static string GetProcessingStateText(ProcessingState processingState)
		{
			if (processingState == ProcessingState.Processed)
			{

				return "Event processed";
			}
			else if (processingState == ProcessingState.CompletedWithWarnings)
			{
				return "Event processed with warnings";
			}
			else if (processingState == ProcessingState.Failed)
			{

				return "Event processing failed";
			}
			else if (processingState == ProcessingState.Reindexing)
			{

				return "Event is set to be reindexed";
			}
			else if (processingState == ProcessingState.Counted)
			{

				return "Event counted";
			}

			return "Event unprocessed";
		}

		/// <summary>
		/// Short label for the same five states in the same order, with Unprocessed as the
		/// fallback.
		/// </summary>
		public static string GetProcessingStateTitle(ProcessingState processingState)
		{
			if (processingState == ProcessingState.Processed)
			{
				return "Processed";
			}
			else if (processingState == ProcessingState.CompletedWithWarnings)
			{
				return "Completed With Warnings";
			}
			else if (processingState == ProcessingState.Failed)
			{
				return "Failed";
			}
			else if (processingState == ProcessingState.Reindexing)
			{
				return "Reindexing";
			}
			else if (processingState == ProcessingState.Counted)
			{
				return "Counted";
			}

			return "Unprocessed";
		}

		public static string GetDirectionText(Direction direction)
		{
			// Starts empty, so a Direction matching none of the six branches returns an empty
			// string.
			string returnValue = "";

			if (direction == Direction.Receive)
			{
				returnValue = "Receive";
			}
			else if (direction == Direction.Send)
			{
				returnValue = "Send";
			}
			else if (direction == Direction.TwoWayReceive)
			{
				returnValue = "Two way receive";
			}
			else if (direction == Direction.TwoWaySend)
			{
				returnValue = "Two way send";
			}
			else if (direction == Direction.None)
			{
				returnValue = "None";
			}
			else if (direction == Direction.Unknown)
			{
				returnValue = "Unknown";
			}

			return returnValue;
		}

		/// <summary>
		/// Gets the event direction text.
		/// </summary>
		/// <param name="eventDirection">The event direction.</param>
		/// <returns>System.String.</returns>
		public static string GetEventDirectionText(EventDirection? eventDirection)
		{
			// A null direction skips all work and returns the empty string.
			string text = "";

			if (eventDirection.HasValue)
			{
				// Keeps only the bits in TypeMask, so the switch and every flag check below see
				// the masked value; bits outside the mask never reach the text.
				eventDirection &= EventDirection.TypeMask;

				// The switch names exact values only; a masked value equal to none of the ten
				// cases leaves the base text empty.
				switch (eventDirection)
				{
					case EventDirection.ExternalIncoming:

						text = "External Incoming";
						break;

					case EventDirection.ExternalIncomingRequest:

						text = "External Incoming Request";
						break;

					case EventDirection.ExternalIncomingResponse:

						text = "External Incoming Response";
						break;

					case EventDirection.ExternalOutgoing:

						text = "External Outgoing";
						break;

					case EventDirection.ExternalOutgoingRequest:

						text = "External Outgoing Request";
						break;

					case EventDirection.ExternalOutgoingResponse:

						text = "External Outgoing Response";
						break;

					case EventDirection.InternalIncoming:

						text = "Internal Incoming";
						break;

					case EventDirection.InternalOutgoing:

						text = "Internal Outgoing";
						break;

					case EventDirection.ProcessIncoming:

						text = "Process Incoming";
						break;

					case EventDirection.ProcessOutgoing:

						text = "Process Outgoing";
						break;

					default:

						text = "";
						break;
				}

				// Each flag that is set appends a comma and its label in this fixed order. HasFlag
				// is true only when all bits of the tested flag are set, so a flag with several
				// bits matches only in full, and the result starts with a comma when the switch
				// left the text empty.
				if (eventDirection.Value.HasFlag(EventDirection.IncomingRequest))
				{
					text = text + ", " + "Incoming Request";
				}

				if (eventDirection.Value.HasFlag(EventDirection.OutgoingRequest))
				{
					text = text + ", " + "Outgoing Request";
				}

				if (eventDirection.Value.HasFlag(EventDirection.IncomingResponse))
				{
					text = text + ", " + "Incoming Response";
				}

				if (eventDirection.Value.HasFlag(EventDirection.OutgoingResponse))
				{
					text = text + ", " + "Outgoing Response";
				}

				if (eventDirection.Value.HasFlag(EventDirection.ExternalIncoming))
				{
					text = text + ", " + "External Incoming";
				}

				if (eventDirection.Value.HasFlag(EventDirection.ExternalOutgoing))
				{
					text = text + ", " + "External Outgoing";
				}

				if (eventDirection.Value.HasFlag(EventDirection.Incoming))
				{
					text = text + ", " + "Incoming";
				}

				if (eventDirection.Value.HasFlag(EventDirection.Outgoing))
				{
					text = text + ", " + "Outgoing";
				}

				if (eventDirection.Value.HasFlag(EventDirection.Request))
				{
					text = text + ", " + "Request";
				}

				if (eventDirection.Value.HasFlag(EventDirection.Response))
				{
					text = text + ", " + "Response";
				}

				if (eventDirection.Value.HasFlag(EventDirection.External))
				{
					text = text + ", " + "External";
				}

				if (eventDirection.Value.HasFlag(EventDirection.Internal))
				{
					text = text + ", " + "Internal";
				}

				if (eventDirection.Value.HasFlag(EventDirection.Process))
				{
					text = text + ", " + "Process";
				}
			}

			return text;
		}
	}
}
