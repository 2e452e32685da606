namespace Gallerel.Model.Config;

/// <summary>
/// Used to compare ActiveDirectoryGroup objects
/// </summary>
public class ActiveDirectoryGroup_DataComparer : IEqualityComparer<ActiveDirectoryGroup>
{
	/// <summary>
	/// Compares x and y, used to determine if any property has been changed.
	/// </summary>
	/// <param name="x">The x.</param>
	/// <param name="y">The y.</param>
	/// <returns></returns>
	public bool Equals(ActiveDirectoryGroup x, ActiveDirectoryGroup y)
	{
		// Check whether the compared objects reference the same data.
		if (ReferenceEquals(x, y)) return true;

		//Check whether any of the compared objects is null.
		if (x is null || y is null)
			return false;


		//Check whether the groups properties are equal.
		if (string.Compare(x.Name, y.Name, false) != 0)
			return false;

		//Check whether the groups properties are equal.
		if (string.Compare(x.Description, y.Description, false) != 0)
			return false;

		//Check that Roles are equal.
		if (y.Roles != null && x.Roles != null)
		{
			// Roles are compared by name only, as sets: order and duplicates are ignored, so {A,A}
			// equals {A}.
			var roleIdComparer = new Role_NameComparer();

			var except = x.Roles.Except(y.Roles, roleIdComparer);
			var except2 = y.Roles.Except(x.Roles, roleIdComparer);

			// Both directions of Except are needed; a single Except misses roles present only in
			// y.
			if (except.Count() > 0 || except2.Count() > 0)
				return false;

		}
		else
		{
			// A null role list and an empty one count as different, while two nulls count as
			// equal.
			if ((x.Roles is null) && (y.Roles != null))
				return false;

			if ((y.Roles is null) && (x.Roles != null))
				return false;
		}

		return true;
	}

	/// <summary>
	/// Gets the hash code.
	/// </summary>
	/// <param name="obj">The obj.</param>
	/// <returns></returns>
	public int GetHashCode(ActiveDirectoryGroup obj)
	{
		// The hash uses the same Name, Description and role set (ignoring order and duplicates)
		// that Equals compares.
		var stringComparer = StringComparer.CurrentCulture;
		var hash = (obj.Name is null ? 0 : stringComparer.GetHashCode(obj.Name)) * 397
			^ (obj.Description is null ? 0 : stringComparer.GetHashCode(obj.Description));

		if (obj.Roles != null)
		{
			var roleIdComparer = new Role_NameComparer();
			foreach (var item in obj.Roles.Distinct(roleIdComparer))
			{
				hash ^= roleIdComparer.GetHashCode(item);
			}
		}

		return hash;
	}
}
