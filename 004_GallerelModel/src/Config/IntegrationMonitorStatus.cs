/*
 * Holds monitoring results for integrations. IntegrationMonitorStatus pairs one integration and
 * message view with an optional status code. IntegrationMonitorStatuses keeps a list of
 * MonitorStatus entries for one integration and exposes one count per status code, recomputed on
 * every read.
 */
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config
{
    public class IntegrationMonitorStatus
    {
        public IntegrationMonitorStatus()
        {
        }

        public int IntegrationId { get; set; }
        public int MessageViewId { get; set; }
        public MonitorStatusCode? StatusCode { get; set; }
    }

    public class IntegrationMonitorStatuses
    {
        public IntegrationMonitorStatuses()
        {

        }

        public int IntegrationId { get; set; }

        /// <summary>
        /// May be null; every count below then returns 0 instead of throwing.
        /// </summary>
        public List<MonitorStatus> MonitorStatuses { get; set; }

        /// <summary>
        /// Each count re-scans MonitorStatuses with LINQ Count and tallies the entries whose
        /// StatusCode equals one value.
        /// </summary>
        public int ViewsOk
        {
            get
            {
                if (this.MonitorStatuses != null)
                    return this.MonitorStatuses.Count(i => i.StatusCode == MonitorStatusCode.OK);

                return 0;
            }
        }

        public int ViewsError
        {
            get
            {
                if (this.MonitorStatuses != null)
                    return this.MonitorStatuses.Count(i => i.StatusCode == MonitorStatusCode.ERROR);

                return 0;
            }
        }

        public int ViewsWarning
        {
            get
            {
                if (this.MonitorStatuses != null)
                    return this.MonitorStatuses.Count(i => i.StatusCode == MonitorStatusCode.WARNING);

                return 0;
            }
        }

        public int ViewsUnavailable
        {
            get
            {
                if (this.MonitorStatuses != null)
                    return this.MonitorStatuses.Count(i => i.StatusCode == MonitorStatusCode.UNAVAILABLE);

                return 0;
            }
        }

        public int ViewsConnectionError
        {
            get
            {
                if (this.MonitorStatuses != null)
                    return this.MonitorStatuses.Count(i => i.StatusCode == MonitorStatusCode.CONNECTION_ERROR);

                return 0;
            }
        }

        /// <summary>
        /// Counts entries with no status code at all. For example, codes [OK, null, ERROR, null]
        /// give 2 here, 1 for ViewsOk and 1 for ViewsError.
        /// </summary>
        public int ViewsNothingToMonitor
        {
            get
            {
                if (this.MonitorStatuses != null)
                    return this.MonitorStatuses.Count(i => !i.StatusCode.HasValue);

                return 0;
            }
        }
    }
}
