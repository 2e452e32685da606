using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;
using System.Collections.Generic;

namespace Gallerel.Model.Config;


/// <summary>
/// Category grouped under a monitor agent, which articles can be linked to.
/// </summary>
[Serializable]
public class Category : MonitorItem
{
	/// <summary>
	/// Initializes a new instance of the <see cref="Category"/> class.
	/// </summary>
	public Category()
	{
	}
	/// <summary>
	/// Gets or sets the category id.
	/// </summary>
	/// <value>
	/// The category id.
	/// </value>
	public int? CategoryId { get; set; }

	/// <summary>
	/// Gets or sets the monitor agent.
	/// </summary>
	/// <value>
	/// The monitor agent.
	/// </value>
	public MonitorAgent MonitorAgent { get; set; }

	/// <summary>
	/// Gets or sets the articles.
	/// </summary>
	/// <value>
	/// The articles.
	/// </value>
	public List<Article> Articles { get; set; }

	/// <summary>
	/// Returns the Item´s repository item type
	/// </summary>
	/// <returns>The Item type <see cref="ConfigItemTypes"/></returns>
	public override ConfigItemTypes GetConfigItemType() => ConfigItemTypes.Category;
}

/// <summary>
/// Treats categories as duplicates when they share a monitor agent and a name ignoring case; both
/// MonitorAgent values must be non-null.
/// </summary>
public class CategoryNameMonitorAgentComparer : IEqualityComparer<Category>
{
	public bool Equals(Category x, Category y)
	{
		// Check whether the compared objects reference the same data.
		if (ReferenceEquals(x, y)) return true;

		//Check whether any of the compared objects is null.
		if (x is null || y is null)
			return false;

		//Check MonitorAgentId
		if (x.MonitorAgent.MonitorAgentId != y.MonitorAgent.MonitorAgentId)
			return false;

		//Check whether the  properties are equal.
		return string.Compare(x.Name, y.Name, true) == 0;
	}

	/// <summary>
	/// Only the name is hashed, case-insensitively, which fits Equals because equal items always
	/// have equal names.
	/// </summary>
	public int GetHashCode(Category obj)
	{
		return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name);
	}
}

/// <summary>
/// Detects edits to a category by a case-sensitive compare of Name and Description.
/// </summary>
public class CategoryDataComparer : IEqualityComparer<Category>
{
	public bool Equals(Category x, Category y)
	{
		// Check whether the compared objects reference the same data.
		if (ReferenceEquals(x, y)) return true;

		//Check whether any of the compared objects is null.
		if (x is null || y is null)
			return false;

		//Check whether the  properties are equal.
		if (string.Compare(x.Name, y.Name, false) != 0)
			return false;

		//Check whether the properties are equal.
		if (string.Compare(x.Description, y.Description, false) != 0)
			return false;

		return true;
	}

	public int GetHashCode(Category obj)
	{
		// Throws when Name is null.
		return obj.Name.GetHashCode();
	}
}
