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
		Failed,

		/// <summary>
		/// Done, with something to look at
		/// </summary>
		Warning
	}
}
