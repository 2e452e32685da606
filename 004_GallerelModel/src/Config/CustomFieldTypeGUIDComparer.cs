namespace Gallerel.Model.Config
{
	/// <summary>
	/// Used to compare CustomFieldType objects based on PluginGUID.
	/// </summary>	
	public class CustomFieldTypeGUIDComparer : IEqualityComparer<CustomFieldType>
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

			//Nullable types
			var x2 = x.PluginGUID;
			var y2 = y.PluginGUID;
			// A null PluginGUID equals only another null; one null against one value is unequal.
			if (x2.HasValue != y2.HasValue) { return false; }
			if (!x2.HasValue) { return true; }

			//Check whether the custom field types properties are equal.
			return x2.GetValueOrDefault() == y2.GetValueOrDefault();
		}

		/// <summary>
		/// Gets the hash code.
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <returns></returns>
		public int GetHashCode(CustomFieldType obj) => obj.PluginGUID.GetHashCode();
	}
}
