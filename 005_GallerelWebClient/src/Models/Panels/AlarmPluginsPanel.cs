/*
 * Edit panel listing alarm plugins, together with the id of the modal that edits them.
 */
using Gallerel.Model.Config;
using Gallerel.WebClient.Models.Panels.Contracts;
using System.Web;

namespace Gallerel.WebClient.Models.Panels
{
    public class AlarmPluginsPanel : EditPanel
    {
        public string AlarmPluginsModalId { get; set; }
        public string AlarmPlugins { get; set; }
    }
}
