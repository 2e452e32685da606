/*
 * Groups one alarm with its related monitor views and resources; the constructor creates all
 * three, so none starts null.
 */
using Gallerel.Model.Config;

namespace Gallerel.Model.Config;

public class AlarmGroup
{
	public AlarmGroup()
	{
		Alarm = new Alarm();
		MonitorViews = new List<MonitorView>();
		Resources = new List<Resource>();
	}

	public Alarm Alarm { get; set; }

	public List<MonitorView> MonitorViews { get; set; }

	public List<Resource> Resources { get; set; }
}
