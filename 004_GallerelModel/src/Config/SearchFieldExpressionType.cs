using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Model.Config {
	/// <summary>
	/// Class SearchFieldExpressionType.
	/// </summary>
    [Serializable]
	public class SearchFieldExpressionType {

		#region constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SearchFieldExpressionType"/> class.
		/// </summary>
		public SearchFieldExpressionType() {
			this.IsActive = true;
            this.Assembly = new SearchFieldExpressionTypeAssembly();
        }

		#endregion

		#region properties

		/// <summary>
		/// Gets or sets the id.
		/// </summary>
		/// <value>The id.</value>
		public int? SearchFieldExpressionTypeId {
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
		/// Gets or sets the web site.
		/// </summary>
		/// <value>The web site.</value>
		public string WebSite {
			get;
			set;
		}

        /// <summary>
        /// Gets or sets the settings schema.
        /// </summary>
        /// <value>The settings schema.</value>
        public string SettingsSchema {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the assembly.
		/// </summary>
		/// <value>The assembly.</value>
		[Required]
		public SearchFieldExpressionTypeAssembly Assembly {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is active.
		/// </summary>
		/// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
		public bool IsActive {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is deleted.
		/// </summary>
		/// <value><c>true</c> if this instance is deleted; otherwise, <c>false</c>.</value>
		public bool IsDeleted {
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

	/// <summary>
	/// Compares search field expression types by their id.
	/// </summary>
	public class SearchFieldExpressionTypeComparer : IEqualityComparer<SearchFieldExpressionType> {
		/// <summary>
		/// Determines whether the specified <see cref="Object"/>s are equal by comparing the values of
		/// their properties.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns><c>true</c> if the specified <see cref="Object"/>s are equal; otherwise, <c>false</c>.</returns>
		public bool Equals(SearchFieldExpressionType x, SearchFieldExpressionType y) {
			if (Object.ReferenceEquals(x, y)) {
				return true;
            }

			//Check whether any of the compared objects is null.
			if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null)) {
				return false;
            }

			//Check whether the expression type ids are equal.
			return x.SearchFieldExpressionTypeId == y.SearchFieldExpressionTypeId;
        }

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns>A hash code for this instance, suitable for use in hashing algorithms and data
		/// structures like a hash table.</returns>
		public int GetHashCode(SearchFieldExpressionType obj) {
			return obj.SearchFieldExpressionTypeId.GetHashCode();
        }
    }

	/// <summary>
	/// Compares search field expression types by the GUID of their plugin assembly.
	/// </summary>
	public class SearchFieldExpressionTypeGUIDComparer : IEqualityComparer<SearchFieldExpressionType> {
		/// <summary>
		/// Determines whether the specified <see cref="Object"/>s are equal by comparing the values of
		/// their properties.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns><c>true</c> if the specified <see cref="Object"/>s are equal; otherwise, <c>false</c>.</returns>
		public bool Equals(SearchFieldExpressionType x, SearchFieldExpressionType y) {
			if (Object.ReferenceEquals(x, y)) {
				return true;
            }

			//Check whether any of the compared objects is null.
			if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null)) {
				return false;
            }

			//Check whether the plugin GUIDs are equal.
			return x.Assembly.PluginGUID == y.Assembly.PluginGUID;
        }

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns>A hash code for this instance, suitable for use in hashing algorithms and data
		/// structures like a hash table.</returns>
		public int GetHashCode(SearchFieldExpressionType obj) {
			return obj.Assembly.PluginGUID.GetHashCode();
        }
    }


    [Serializable]
	public class SearchFieldExpressionTypeAssembly {

		/// <summary>
		/// Gets or sets the GUID.
		/// </summary>
		/// <value>The GUID.</value>
		[Required]
		public Guid PluginGUID {
			get;
			set;
		}

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version {
			get;
			set;
		}
	}
} // end of namespace
