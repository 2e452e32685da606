using System;

namespace Gallerel.Model.Log
{
	/// <summary>
	/// LogAuditStatus
	/// </summary>
	[Serializable]
	public enum LogAuditStatus
	{
		/// <summary>
		/// Started
		/// </summary>
		Started,

		/// <summary>
		/// Accepted
		/// </summary>
		Accepted,

		/// <summary>
		/// Suceeded
		/// </summary>
		Succeeded,

		/// <summary>
		/// Failed
		/// </summary>
		Failed
	}
}
