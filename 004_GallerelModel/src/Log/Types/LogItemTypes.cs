namespace Gallerel.Model.Log.Types
{
	/// <summary>
	/// LogItemTypes
	/// </summary>
	public enum LogItemTypes
	{
		/// <summary>
		/// Unknown
		/// </summary>
		Unknown,

		/// <summary>
		/// Comment
		/// </summary>
		Comment,

		/// <summary>
		/// MonitorEvent
		/// </summary>
		MonitorEvent,

		/// <summary>
		/// Event
		/// </summary>
		Event,

		/// <summary>
		/// LogAudit
		/// </summary>
		LogAudit,

		/// <summary>
		/// DistributedNotification
		/// </summary>
		DistributedNotification
	}
}
