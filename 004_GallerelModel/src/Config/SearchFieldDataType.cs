using System;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Model.Config {
	/// <summary>
	/// Class SearchFieldDataType.
	/// </summary>
    [Serializable]
	public class SearchFieldDataType {
		#region constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SearchFieldDataType"/> class.
		/// </summary>
		public SearchFieldDataType() {
		}

		#endregion

		#region properties

		/// <summary>
		/// Gets or sets the id.
		/// </summary>
		/// <value>The id.</value>
		public int? SearchFieldDataTypeId {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		[Required]
		public string Name {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the descr.
		/// </summary>
		/// <value>The descr.</value>
		public string Description {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the display index.
		/// </summary>
		/// <value>The display index.</value>
		public int DisplayOrder {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the created by.
		/// </summary>
		/// <value>The created by.</value>
		public string CreatedBy {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the created.
		/// </summary>
		/// <value>The created.</value>
		public DateTime Created {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the changed by.
		/// </summary>
		/// <value>The changed by.</value>
		public string ChangedBy {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the changed.
		/// </summary>
		/// <value>The changed.</value>
		public DateTime Changed {
			get;
			set;
		}

		#endregion
	}
} // end of namespace
