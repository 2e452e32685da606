using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;
using System.Collections.Generic;

namespace Gallerel.Model.Config;


/// <summary>
/// Application is made from two properties Title and Description
/// Application is used from Articles to describe what kind of Application the Article is related to
/// </summary>
public class Application : MonitorItem
{
	/// <summary>
	/// Gets or sets the application id.
	/// </summary>
	/// <value>
	/// The application id.
	/// </value>
	public int? ApplicationId { get; set; }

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
	public override ConfigItemTypes GetConfigItemType() => ConfigItemTypes.Application;
}

/// <summary>
/// Treats applications as duplicates when they share a monitor agent and a name ignoring case.
/// MonitorAgent must be non-null on both, or Equals throws.
/// </summary>
public class ApplicationNameMonitorAgentComparer : IEqualityComparer<Application>
{
	public bool Equals(Application x, Application y)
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
	/// Hashes only the name, so applications with equal names on different agents share a bucket
	/// and are then told apart by Equals.
	/// </summary>
	public int GetHashCode(Application obj)
	{
		return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name);
	}
}

/// <summary>
/// Detects edits: Name and Description are compared case-sensitively, and null equals null.
/// </summary>
public class ApplicationDataComparer : IEqualityComparer<Application>
{
	public bool Equals(Application x, Application y)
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

	public int GetHashCode(Application obj)
	{
		// Throws when Name is null.
		return obj.Name.GetHashCode();
	}
}
