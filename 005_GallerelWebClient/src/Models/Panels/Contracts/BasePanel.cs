/*
 * Abstract base for panels with a title, an ng-show expression and a PanelPosition.
 */
using System.Web;

namespace Gallerel.WebClient.Models.Panels.Contracts
{
    public abstract class BasePanel
    {
        public string Title { get; set; }
        public string PanelNgShow { get; set; }
        public PanelPosition Position { get; set; }

    }
}
