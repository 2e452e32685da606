using System;

namespace Gallerel.Model.Log
{
	/// <summary>
	/// LogAuditLevel
	/// </summary>
	[Serializable]
	public enum LogAuditLevel
	{
		/// <summary>
		/// DEBUG level only used for debugging by LogAudit agents
		/// </summary>
		Debug,

		/// <summary>
		/// INFORMATION level only used for informational messages used by LogLogic.
		/// </summary>
		Information,

		/// <summary>
		/// WARNING level that can be used by Client API.
		/// </summary>
		Warning,

		/// <summary>
		/// ERROR level that can be used by Client API.
		/// </summary>
		Error,

		/// <summary>
		/// CRITICAL level that can be used by Client API.
		/// </summary>
		Critical,

		/// <summary>
		/// Delete level that can be used by the LogLogic internal deletion process.
		/// </summary>
		DeleteInformation = 99,

		/// <summary>
		/// Written whatever level the audit log keeps.
		/// </summary>
		LogAlwaysLevel = 100
	}
}
