using System;
using Gallerel.Model.Log;
using System.Collections.Generic;

namespace Gallerel.Model.Config {
	/// <summary>
	/// Class SearchResults.
	/// </summary>
	[Serializable]
	public class SearchResults {
		/// <summary>
		/// Gets or sets the search result.
		/// </summary>
		/// <value>The search result.</value>
		public List<SearchResult> SearchResult {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the total number of tracked messages.
		/// </summary>
		/// <value>The total number of tracked messages.</value>
		public long TotalNumberOfTrackedEvents {
			get;
			set;
		}
	}
} // end of namespace
