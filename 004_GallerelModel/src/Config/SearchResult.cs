using System;
using System.Collections;
using System.Collections.Generic;
using Gallerel.Model.Config;
using Gallerel.Model.Log;

namespace Gallerel.Model.Config {
	/// <summary>
	/// Class SearchResult.
	/// </summary>
    [Serializable]
	public class SearchResult {
		/// <summary>
		/// Gets or sets the event.
		/// </summary>
		/// <value>The event.</value>
		public Event Event {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the MessageType.
		/// </summary>
		/// <value>The MessageType.</value>
		public MessageType MessageType {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the end point.
		/// </summary>
		/// <value>The end point.</value>
		public EndPoint EndPoint {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the message data part.
		/// </summary>
		/// <value>The message data part.</value>
		public MessageDataPart MessageDataPart {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the integrations.
		/// </summary>
		/// <value>The integrations.</value>
		public IList<Integration> Integrations {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the services.
		/// </summary>
		/// <value>The services.</value>
		public IList<Service> Services {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the systems.
		/// </summary>
		/// <value>The systems.</value>
		public IList<Config.System> Systems {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the contracts.
		/// </summary>
		/// <value>The contracts.</value>
		public IList<Contract> Contracts {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the transport contracts.
		/// </summary>
		/// <value>The transport contracts.</value>
		public IList<TransportContract> TransportContracts {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the log agent.
		/// </summary>
		/// <value>The log agent.</value>
		public LogAgent LogAgent {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the log agent database.
		/// </summary>
		/// <value>The log agent database.</value>
		public int LogDatabaseId {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the search fielddata.
		/// </summary>
		/// <value>The search fielddata.</value>
		public IList<SearchFieldValue> SearchFieldValues {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the search fielddata.
		/// </summary>
		/// <value>The search fielddata.</value>
		public SearchFieldValue SearchFieldValue {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the grouping value to add before.
		/// </summary>
		/// <value>The grouping value to add before.</value>
		public string GroupingValueToAddBefore {
			get;
			set;
		}


		/// <summary>
		/// Gets or sets the context.
		/// </summary>
		/// <value>The context.</value>
		public IDictionary<string, object> Context {
			get;
			set;
		}
	}
} // end of namespace
