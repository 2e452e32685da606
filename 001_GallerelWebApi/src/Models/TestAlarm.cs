/*
 * Holds an Alarm together with a MonitorStatusCode.
 */
using Gallerel.Model.Config;

namespace Gallerel.WebApi.Models
{
    public class TestAlarm
    {
        public Alarm alarm { get; set; }

        public MonitorStatusCode status { get; set; }
    }
}
