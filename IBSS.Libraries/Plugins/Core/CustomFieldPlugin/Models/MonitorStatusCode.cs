namespace IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models
{
    /// <summary>
    /// A monitor status as a number and its name.
    /// </summary>
    public class MonitorStatusCode
    {
        public int StatusCode { get; set; }

        public string Name { get; set; }
    }
}
