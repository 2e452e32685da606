using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;
using System;

namespace Gallerel.Model.Config {
	/// <summary>
	/// Defines a connection between two SearchFields so that we can create synergy effects if they
	/// have connections.
	/// </summary>
	[Serializable]
	public class SearchFieldLink : StandardItem {
		/// <summary>
		/// Gets or sets the search field link id.
		/// </summary>
		/// <value>The search field link id.</value>
		public int? SearchFieldLinkId {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the search field id.
		/// </summary>
		/// <value>The search field id.</value>
		public int SearchFieldId {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the order.
		/// </summary>
		/// <value>The order.</value>
		public int Order {
			get;
			set;
		}


		/// <summary>
		/// Gets the item identifier.
		/// </summary>
		/// <returns></returns>
		public override int? GetItemId() {
			return this.SearchFieldLinkId;
		}

		/// <summary>
		/// Gets the type of the configuration item.
		/// </summary>
		/// <returns>The configuration item type.</returns>
		public override ConfigItemTypes GetConfigItemType() {
			return ConfigItemTypes.SearchFieldLink;
		}
	}
} // end of namespace
