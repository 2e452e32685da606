using Gallerel.Model.Log.Types;
using System;

namespace Gallerel.Model.Log.Interfaces
{
	/// <summary>
	/// ILogItem
	/// </summary>
	public interface ILogItem
	{
		/// <summary>
		/// Get ItemType of this LogItem object
		/// </summary>
		/// <returns></returns>
		LogItemTypes GetLogItemType();

		/// <summary>
		/// Get the Id for this LogItem, typically matchId but not for streaming items.
		/// </summary>
		/// <returns></returns>
		Guid? GetItemId();
	}
}
