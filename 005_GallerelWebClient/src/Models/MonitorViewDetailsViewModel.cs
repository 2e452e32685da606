/*
 * Monitor view with its history filters and notification fields as strings, its columns, and
 * whether to show the actions button.
 */
using System.Collections.Generic;
using Gallerel.Model.Config;

namespace Gallerel.WebClient.Models
{
    public class MonitorViewDetailsViewModel
    {
        public MonitorView MonitorView { get; set; }
        public string HistoryFilters { get; set; }
        public string NotificationsFields { get; set; }
        public List<DisplayField> Columns { get; set; }
        public bool ShowActionsButton { get; set; }
    }
}
