namespace Gallerel.Model.Config;

/// <summary>
/// Can be set to not send duplicate alarms for the same MonitorStatusCode
/// </summary>
[Serializable]
public class AlarmRecurrence
{
	/// <summary>
	/// Initializes a new instance of the <see cref="AlarmRecurrence"/> class.
	/// </summary>
	public AlarmRecurrence()
	{
	}

	/// <summary>
	/// Gets or sets a value indicating whether to [temporarily disable the recurrence functionality].
	/// Used by Set alarm status functionality
	/// </summary>
	/// <value>
	///   <c>true</c> if [temporarily disable recurrence functionality]; otherwise, <c>false</c>.
	/// </value>
	public bool TemporarilyDisableRecurrence { get; set; }

	/// <summary>
	/// Gets or sets the ok time interval.
	/// </summary>
	/// <value>
	/// The ok time interval.
	/// </value>
	public TimeInterval OkTimeInterval { get; set; }
	/// <summary>
	/// Gets or sets the warning time interval.
	/// </summary>
	/// <value>
	/// The warning time interval.
	/// </value>
	public TimeInterval WarningTimeInterval { get; set; }
	/// <summary>
	/// Gets or sets the error time interval.
	/// </summary>
	/// <value>
	/// The error time interval.
	/// </value>
	public TimeInterval ErrorTimeInterval { get; set; }
	/// <summary>
	/// Gets or sets the unavailable time interval.
	/// </summary>
	/// <value>
	/// The unavailable time interval.
	/// </value>
	public TimeInterval UnavailableTimeInterval { get; set; }
	/// <summary>
	/// Gets or sets the connection error time interval.
	/// </summary>
	/// <value>
	/// The connection error time interval.
	/// </value>
	public TimeInterval ConnectionErrorTimeInterval { get; set; }


	/// <summary>
	/// Gets or sets the last time the alarm was sent.
	/// </summary>
	/// <value>
	/// The last sent time.
	/// </value>
	public DateTime LastSent { get; set; }
	/// <summary>
	/// Gets or sets the last sent statuscode.
	/// </summary>
	/// <value>
	/// The last sent statuscode.
	/// </value>
	public MonitorStatusCode LastSentStatusCode { get; set; }
}
