namespace Gallerel.Model.Log
{
	/// <summary>
	/// NotificationType
	/// </summary>
	public enum NotificationType
	{
		/// <summary>
		/// Alarm
		/// </summary>
		Alarm = 0
	}
}
