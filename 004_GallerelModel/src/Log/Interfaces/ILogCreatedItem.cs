using System;

namespace Gallerel.Model.Log.Interfaces
{
	/// <summary>
	/// ILogCreatedItem
	/// </summary>
	public interface ILogCreatedItem : ILogItem
	{
		/// <summary>
		/// CreatedBy
		/// </summary>
		string CreatedBy { get; set; }

		/// <summary>
		/// Created time for this LogItem
		/// </summary>
		DateTimeOffset Created { get; set; }

		/// <summary>
		/// TimeStamp for ADO.Net concurrency checks
		/// </summary>
		byte[] Timestamp { get; set; }
	}
}
