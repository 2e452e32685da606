namespace Gallerel.Model.Config;

/// <summary>
/// Used to compare ActiveDirectoryGroup objects based on DomainGroupName
/// </summary>
public class ActiveDirectoryGroup_DomainGroupNameComparer : IEqualityComparer<ActiveDirectoryGroup>
{
	/// <summary>
	/// Equals the specified x.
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


		//Check whether the ActiveDirectoryGroup's properties are equal.
		return string.Compare(x.DomainGroupName, y.DomainGroupName, true) == 0;
	}

	/// <summary>
	/// Gets the hash code.
	/// </summary>
	/// <param name="activeDirectoryGroup">The ActiveDirectoryGroup.</param>
	/// <returns></returns>
	public int GetHashCode(ActiveDirectoryGroup activeDirectoryGroup)
	{
		// Hashes with current culture ignoring case, matching the case-insensitive compare in
		// Equals, so names differing only in case land in the same bucket.
		return StringComparer.CurrentCultureIgnoreCase.GetHashCode(activeDirectoryGroup.DomainGroupName);
	}
}
