using System;

namespace Gallerel.Model.Log.Interfaces
{
	/// <summary>
	/// ILogCreatedChangedItem
	/// </summary>
	public interface ILogCreatedChangedItem : ILogCreatedItem
	{
		/// <summary>
		/// ChangedBy
		/// </summary>
		string ChangedBy { get; set; }

		/// <summary>
		/// Timestamp for when the UserEvent was last changed.
		/// </summary>
		DateTimeOffset Changed { get; set; }
	}
}
