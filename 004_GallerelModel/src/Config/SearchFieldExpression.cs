using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Model.Config {
    [Serializable]
	public class SearchFieldExpression {
		/// <summary>
		/// Gets or sets the id.
		/// </summary>
		/// <value>The id.</value>
		public int? SearchFieldExpressionId {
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
		/// Gets or sets the expression.
		/// </summary>
		/// <value>The expression.</value>
		[Required]
		public string Expression {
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
		/// Gets or sets the type.
		/// </summary>
		/// <value>The type.</value>
		public SearchFieldExpressionType SearchFieldExpressionType {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the message types.
		/// </summary>
		/// <value>The message types.</value>
		public List<MessageType> MessageTypes {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is global.
		/// </summary>
		/// <value><c>true</c> if this instance is global; otherwise, <c>false</c>.</value>
		public Boolean IsGlobal {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether to suppress warnings.
		/// </summary>
		/// <value><c>true</c> if [suppress warnings]; otherwise, <c>false</c>.</value>
		public bool SuppressWarnings {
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
	}

	/// <summary>
	/// Compares search field expressions by their id.
	/// </summary>
	public class SearchFieldExpressionComparer : IEqualityComparer<SearchFieldExpression> {
		/// <summary>
		/// Determines whether the specified <see cref="Object"/>s are equal by comparing the values of
		/// their properties.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns><c>true</c> if the specified <see cref="Object"/>s are equal; otherwise, <c>false</c>.</returns>
		public bool Equals(SearchFieldExpression x, SearchFieldExpression y) {
			if (Object.ReferenceEquals(x, y)) {
				return true;
            }

			//Check whether any of the compared objects is null.
			if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null)) {
				return false;
            }

			//Check whether the expression ids are equal.
			return x.SearchFieldExpressionId == y.SearchFieldExpressionId;
        }

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns>A hash code for this instance, suitable for use in hashing algorithms and data
		/// structures like a hash table.</returns>
		public int GetHashCode(SearchFieldExpression obj) {
			return obj.SearchFieldExpressionId.GetHashCode();
        }
    }
} // end of namespace
