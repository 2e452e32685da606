/*
 * A single flag that turns database maintenance on or off.
 */
namespace Gallerel.Model.Config.SystemParameters
{
    public class DatabaseMaintenance
    {
        public bool Enabled { get; set; }
    }
}
