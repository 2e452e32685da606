using System;
using System.Diagnostics;
using Gallerel.Model.Log;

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

        public Guid? CorrelationId { get; set; }

        public void StartTimer() => _timer.Restart();

        /// <summary>
        /// An audit log entry of this action, with the time it has taken so far.
        /// </summary>
        public LogAudit CreateLog(string message, LogAuditStatus status, LogAuditLevel level)
        {
            return new LogAudit
            {
                Source = Source,
                Action = Action,
                Information = Information,
                Message = message,
                Status = status,
                Level = level,
                CorrelationId = CorrelationId,
                Duration = _timer.ElapsedMilliseconds
            };
        }
    }
}
