namespace Gallerel.Model.Log
{
	/// <summary>
	/// NotificationStatusCode
	/// </summary>
	public enum NotificationStatusCode
	{
		/// <summary>
		/// OK
		/// </summary>
		OK,

		/// <summary>
		/// WARNING
		/// </summary>
		WARNING,

		/// <summary>
		/// ERROR
		/// </summary>
		ERROR
	}
}
