/*
 * Standard edit card adding a flag to warn when a monitor view is missing.
 */
using Gallerel.Model.Config;
using System.Web;

namespace Gallerel.WebClient.Models.Cards
{
    public class ResourceEditCard : StandardEditCard
    {
        public bool WarnOnMissingMonitorView { get; set; }
    }
}
