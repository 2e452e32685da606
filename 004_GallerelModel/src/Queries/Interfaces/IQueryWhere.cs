using System;
using System.Collections.Generic;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Queries.Interfaces
{
	/// <summary>
	/// IQueryWhere interface.
	/// </summary>
	public interface IQueryWhere
	{
		/// <summary>
		/// Type defines what type this filter should use. Ex. Application, System, I ntegration, MessageType, EndPoint
		/// </summary>
		ConfigItemTypes Type { get; set; }

		/// <summary>
		/// Joins on current type with another downstream filter.
		/// </summary>
		List<IQueryWhere> Joins { get; set; }
	}
}
