/*
 * Lightweight holder for a log view's id, name and description, with no logic.
 */
#region Imports

using System.Web;
using System.Web.Mvc;
using Gallerel.Model.Config;
using Gallerel.WebClient.Extensions;

#endregion

namespace Gallerel.WebClient.Models
{
    public class SimpleLogView
    {
        public int LogViewId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
