namespace Gallerel.Model.Config
{
	/// <summary>
	/// Used to compare CustomFieldType objects based on CustomFieldTypeId.
	/// </summary>
	public class CustomFieldTypeComparer : IEqualityComparer<CustomFieldType>
	{
		/// <summary>
		/// Equals the specified x.
		/// </summary>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <returns></returns>
		public bool Equals(CustomFieldType x, CustomFieldType y)
		{
			// Check whether the compared objects reference the same data.
			if (ReferenceEquals(x, y)) return true;

			//Check whether any of the compared objects is null.
			if (x is null || y is null)
				return false;

			//Check whether the custom field types properties are equal.
			return x.CustomFieldTypeId == y.CustomFieldTypeId;
		}

		/// <summary>
		/// Gets the hash code.
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <returns></returns>
		public int GetHashCode(CustomFieldType obj) => obj.CustomFieldTypeId.GetHashCode();
	}
}
