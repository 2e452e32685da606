using Gallerel.Model.Log.Types;

namespace Gallerel.Model.Log.Interfaces
{

	/// <summary>
	/// This Item is a base for all items used in logging.
	/// Items with "Created" and "CreatedBy"
	/// </summary>
	[Serializable]
	public abstract class LogCreatedItem : ILogCreatedItem, ILogItem
	{
		/// <summary>
		/// Always return the ID value of the <see cref="ILogItem"/>
		/// </summary>
		public abstract Guid? GetItemId();
		/// <summary>
		/// Returns the Item´s log repository item type
		/// </summary>
		public abstract LogItemTypes GetLogItemType();
		/// <summary>
		/// The Operator or System that created the item
		/// </summary>
		public string CreatedBy { get; set; }
		/// <summary>
		/// Created in UTC format
		/// </summary>
		public DateTimeOffset Created { get; set; }
		/// <summary>
		/// Optimistic Concurrency
		/// </summary>
		public byte[] Timestamp { get; set; }
	}
}
