using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Model.Config {
	/// <summary>
	/// Search Field Configuration .
	/// </summary>
    [Serializable]
	public class SearchFieldConfiguration {
		#region fields

		/// <summary>
		/// The search field value
		/// </summary>
		private string _searchFieldValue;

		#endregion

		#region constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SearchFieldConfiguration"/> class.
		/// </summary>
		public SearchFieldConfiguration() {
			// Do nothing
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SearchFieldConfiguration"/> class.
		/// </summary>
		/// <param name="searchField"></param>
		/// <param name="isRestriction"></param>
		public SearchFieldConfiguration(SearchField searchField, bool isRestriction) {
			this.SearchField = searchField;
			this.IsRestriction = isRestriction;
			this.IsDeleted = searchField.IsDeleted;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SearchFieldConfiguration"/> class.
		/// </summary>
		/// <param name="searchField">The search field.</param>
		/// <param name="restrictionType">Type of the restriction, restricted or not. Parameter added
		/// for easier integration with bool.</param>
		public SearchFieldConfiguration(SearchField searchField, RestrictionType restrictionType) {
			this.SearchField = searchField;

			if (restrictionType == RestrictionType.Restricted) {
				this.IsRestriction = true;
			}
			else {
				this.IsRestriction = false;
			}
			this.IsDeleted = searchField.IsDeleted;
		}

		#endregion

		#region properties

		/// <summary>
		/// Gets or sets the search field.
		/// </summary>
		/// <value>The search field.</value>
		public SearchField SearchField {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the op.
		/// </summary>
		/// <value>The op.</value>
		public string Operator {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the operator id.
		/// </summary>
		/// <value>The operator id.</value>
		public int OperatorId {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether we are presenting a left parenthesis in a statement.
		/// </summary>
		/// <value><c>true</c> if [left parenthesis]; otherwise, <c>false</c>.</value>
		public bool LeftParenthesis {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether we are presenting a right parenthesis in a statement.
		/// </summary>
		/// <value><c>true</c> if [right parenthesis]; otherwise, <c>false</c>.</value>
		public bool RightParenthesis {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the group op.
		/// </summary>
		/// <value>The group op.</value>
		public string GroupOperator {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the group operator id.
		/// </summary>
		/// <value>The group operator id.</value>
		public int GroupOperatorId {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the search field value.
		/// </summary>
		/// <value>The search field value.</value>
		/// <exception cref="ArithmeticException">
		/// The value does not match the data type of the search field.
		/// </exception>
		public string SearchValue {
			get {
				if (this.SearchField != null && this.SearchField.SearchFieldDataType != null) {
					if (string.Compare(this.SearchField.SearchFieldDataType.Name, "Integer") == 0) {
						if (string.IsNullOrWhiteSpace(this._searchFieldValue)) {
							return null;
						}
						int i;
						bool success = int.TryParse(_searchFieldValue, out i);
						if (success) {
							return this._searchFieldValue;
						}
						else {
							throw new ArithmeticException(string.Format("Search Field value is expected to be a integer but the value '{0}' is not a integer", this._searchFieldValue));
						}
					}
					else if (string.Compare(this.SearchField.SearchFieldDataType.Name, "Long Integer") == 0) {
						if (string.IsNullOrWhiteSpace(this._searchFieldValue)) {
							return null;
						}
						long i;
						bool success = long.TryParse(_searchFieldValue, out i);
						if (success) {
							return this._searchFieldValue;
						}
						else {
							throw new ArithmeticException(string.Format("Search Field value is expected to be a long integer but the value '{0}' is not a long integer", this._searchFieldValue));
						}
					}
					else if (string.Compare(this.SearchField.SearchFieldDataType.Name, "Real number with 2 decimals") == 0) {
						if (string.IsNullOrWhiteSpace(this._searchFieldValue)) {
							return null;
						}
						float i;
						bool success = float.TryParse(_searchFieldValue, out i);
						if (success) {
							return this._searchFieldValue;
						}
						else {
							throw new ArithmeticException(string.Format("Search Field value is expected to be a real number with 2 decimals but the value '{0}' is not a real number with 2 decimals", this._searchFieldValue));
						}
					}
					else {
						return string.Format("{0}", this._searchFieldValue);
					}
				}
				else {
					return string.Format("{0}", this._searchFieldValue);
                }
			}

			set {
                this._searchFieldValue = value;
            }
        }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is restriction.
		/// </summary>
		/// <value><c>true</c> if this instance is restriction; otherwise, <c>false</c>.</value>
		public bool IsRestriction {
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
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name {
			get {
                return this.SearchField.Name;
            }
        }

		/// <summary>
		/// Gets the name of the artifact renaming.
		/// </summary>
		/// <value>The name of the artifact renaming.</value>
		[Display(Name = "Artifact Renaming")]
		[StringLength(256)]
		public string ArtifactRenaming {
			get {
                return this.SearchField.ArtifactRenaming;
            }
        }

		#endregion
	}

	/// <summary>
	/// Compares search field configurations by their search field id.
	/// </summary>
	public class SearchFieldConfigurationComparer : IEqualityComparer<SearchFieldConfiguration> {
		/// <summary>
		/// Determines whether the specified <see cref="Object"/>s are equal by comparing the values of
		/// their properties.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns><c>true</c> if the specified <see cref="Object"/>s are equal; otherwise, <c>false</c>.</returns>
		public bool Equals(SearchFieldConfiguration x, SearchFieldConfiguration y) {
			if (Object.ReferenceEquals(x, y)) {
				return true;
            }

			//Check whether any of the compared objects is null.
			if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null)) {
				return false;
            }

			//Check whether the search field ids are equal.
			return x.SearchField.SearchFieldId == y.SearchField.SearchFieldId;
        }

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns>A hash code for this instance, suitable for use in hashing algorithms and data
		/// structures like a hash table.</returns>
		public int GetHashCode(SearchFieldConfiguration obj) {
			return obj.SearchField.SearchFieldId.GetHashCode();
        }
    }

} // end of namespace
