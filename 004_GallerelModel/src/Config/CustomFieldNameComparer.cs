namespace Gallerel.Model.Config
{
	/// <summary>
	/// Used to compare CustomField objects based on Name.
	/// </summary>
	public class CustomFieldNameComparer : IEqualityComparer<CustomField>
	{
		/// <summary>
		/// Equals the specified x.
		/// </summary>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <returns></returns>
		public bool Equals(CustomField x, CustomField y)
		{
			// Check whether the compared objects reference the same data.
			if (ReferenceEquals(x, y)) return true;

			//Check whether any of the compared objects is null.
			if (x is null || y is null)
				return false;

			//Check whether the custom fields properties are equal.
			return string.Compare(x.Name, y.Name, true) == 0;
		}

		/// <summary>
		/// Gets the hash code.
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <returns></returns>
		public int GetHashCode(CustomField obj) => StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name);
	}
}
