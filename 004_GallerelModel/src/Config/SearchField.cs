using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Model.Config {
	/// <summary>
	/// Class SearchField.
	/// </summary>
	[Serializable]
	public class SearchField : StandardItem {

		#region constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SearchField"/> class.
		/// </summary>
		public SearchField() {
			this.IsActive = true;
		}

		#endregion

		#region properties

		/// <summary>
		/// Gets or sets the id.
		/// </summary>
		/// <value>The search field id.</value>
		public int? SearchFieldId {
			get;
			set;
		}

		[Display(Name = "Search Field Links")]
		public List<SearchFieldLink> SearchFieldLinks {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the name of the artifact renaming.
		/// </summary>
		/// <value>The name of the artifact renaming.</value>
		[Display(Name = "Artifact Renaming")]
		[StringLength(256)]
		public string ArtifactRenaming {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the expression list.
		/// </summary>
		/// <value>The expression list.</value>
		public IList<SearchFieldExpression> SearchFieldExpressions {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the datatype.
		/// </summary>
		/// <value>The datatype.</value>
		public SearchFieldDataType SearchFieldDataType {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the search field operator list.
		/// </summary>
		/// <value>The search field operator list.</value>
		public IList<MathematicalOperator> MathematicalOperators {
			get;
			set;
		}

		#endregion

		/// <summary>
		/// Gets the type of the known search field data.
		/// </summary>
		/// <returns>KnownSearchFieldDataTypes.</returns>
		public KnownSearchFieldDataTypes GetKnownSearchFieldDataType() {
			KnownSearchFieldDataTypes knownSearchFieldData = Model.Config.KnownSearchFieldDataTypes.Text;

			if (this.SearchFieldDataType != null) {
				if (string.Compare(this.SearchFieldDataType.Name, "Text") == 0) {
					knownSearchFieldData = Model.Config.KnownSearchFieldDataTypes.Text;
				}
				else if (string.Compare(this.SearchFieldDataType.Name, "Integer") == 0) {
					knownSearchFieldData = Model.Config.KnownSearchFieldDataTypes.Integer;
				}
				else if (string.Compare(this.SearchFieldDataType.Name, "Long Integer") == 0) {
					knownSearchFieldData = Model.Config.KnownSearchFieldDataTypes.LongInteger;
				}
				else if (string.Compare(this.SearchFieldDataType.Name, "GUID") == 0) {
					knownSearchFieldData = Model.Config.KnownSearchFieldDataTypes.GUID;
				}
				else if (string.Compare(this.SearchFieldDataType.Name, "Double") == 0) {
					knownSearchFieldData = Model.Config.KnownSearchFieldDataTypes.Double;
				}
				else if (string.Compare(this.SearchFieldDataType.Name, "Real number with 2 decimals") == 0) {
					knownSearchFieldData = Model.Config.KnownSearchFieldDataTypes.RealNumberWith2Decimals;
				}
				else if (string.Compare(this.SearchFieldDataType.Name, "Date time with offset") == 0) {
					knownSearchFieldData = Model.Config.KnownSearchFieldDataTypes.DateTimeWithOffset;
				}
			}

			return knownSearchFieldData;
		}

		/// <summary>
		/// Gets the item identifier.
		/// </summary>
		/// <returns></returns>
		public override int? GetItemId() {
			return this.SearchFieldId;
		}

		/// <summary>
		/// Gets the type of the configuration item.
		/// </summary>
		/// <returns>The configuration item type.</returns>
		public override ConfigItemTypes GetConfigItemType() {
			return ConfigItemTypes.SearchField;
		}

	}


	/// <summary>
	/// Compares search fields by their id.
	/// </summary>
	[Obsolete("Use SearchField_Id_Comparer instead", true)]
	public class SearchFieldComparer : IEqualityComparer<SearchField> {
		/// <summary>
		/// Determines whether the specified <see cref="Object"/>s are equal by comparing the values of
		/// their properties.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns><c>true</c> if the specified <see cref="Object"/>s are equal; otherwise, <c>false</c>.</returns>
		public bool Equals(SearchField x, SearchField y) {
			if (Object.ReferenceEquals(x, y)) {
				return true;
            }

			//Check whether any of the compared objects is null.
			if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null)) {
				return false;
            }

			//Check whether the search field ids are equal.
			return x.SearchFieldId == y.SearchFieldId;
        }

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns>A hash code for this instance, suitable for use in hashing algorithms and data
		/// structures like a hash table.</returns>
		public int GetHashCode(SearchField obj) {
			return obj.SearchFieldId.GetHashCode();
        }
    }
} // end of namespace Gallerel.Model.Config
