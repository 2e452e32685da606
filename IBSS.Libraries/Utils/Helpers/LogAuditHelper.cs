using System;
using System.Diagnostics;

namespace IBSS.Libraries.Utils.Helpers
{
    /// <summary>
    /// One audited action: where it runs, its correlation id and how long it takes.
    /// </summary>
    public class LogAuditHelper
    {
        private readonly Stopwatch _timer = new Stopwatch();

        public LogAuditHelper(string source, string action)
        {
            Source = source;
            Action = action;
        }

        public LogAuditHelper(string source, string action, string information) : this(source, action)
        {
            Information = information;
        }

        public string Source { get; }

        public string Action { get; }

        public string Information { get; }

        public Guid CorrelationId { get; set; }

        public void StartTimer() => _timer.Restart();
    }
}
