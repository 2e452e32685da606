using Gallerel.Model.Config.Comparers;

namespace Gallerel.Model.Config;

/// <summary>
/// Used to compare Alarm objects based on AlarmId.
/// </summary>
[Obsolete("Use Alarm_Id_Comparer instead", true)]
public class AlarmComparer : Alarm_Id_Comparer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="AlarmComparer" /> class.
	/// </summary>
	public AlarmComparer() { }
}
