/*
 * Holds panel settings as plain get/set values; nothing here validates them, and the strings may
 * be null.
 */
namespace Gallerel.WebClient.Models.Panels
{
    public class LogPointsPanel
    {
        public string PanelNgShow { get; set; }
        public PanelPosition Position { get; set; }
        public string LogPoints { get; set; }
        public string JSManager { get; set; }
        public bool IsDaysToKeep { get; set; }
    }
}
