namespace Gallerel.Model.Config
{
	/// <summary>
	/// Used to compare CustomValue objects based on CustomValueId.
	/// </summary>
	public class CustomValueComparer : IEqualityComparer<CustomValue>
	{
		/// <summary>
		/// Equals the specified x.
		/// </summary>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <returns></returns>
		public bool Equals(CustomValue x, CustomValue y)
		{
			// Check whether the compared objects reference the same data.
			if (ReferenceEquals(x, y)) return true;

			//Check whether any of the compared objects is null.
			if (x is null || y is null)
				return false;

			//Check whether the custom values properties are equal.
			return x.CustomValueId == y.CustomValueId;
		}

		/// <summary>
		/// Gets the hash code.
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <returns></returns>
		public int GetHashCode(CustomValue obj) => obj.CustomValueId.GetHashCode();
	}
}
