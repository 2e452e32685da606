/*
 * One page of log audit search results with its paging numbers and totals.
 */
using System.Collections.Generic;
using Gallerel.Model.Log;

namespace Gallerel.WebClient.Models
{
    public class LogAuditSerachReslutViewModel
    {
        public List<LogAudit> LogAudits { get; set; }
        public long TotalNumberOfItemsAvailable { get; set; }
        public int NumberOfItemsFound { get; set; }
        public int Page { get; set; }
        public int NumberOfItems { get; set; }
        /// <summary>
        /// These setters are internal, so only this assembly's code can set the copy URL,
        /// correlation id and modal flag.
        /// </summary>
        public string CopyApiUrl { get; internal set; }
        public string CorrelationId { get; internal set; }
        public bool IsInModal { get; internal set; }
        public string Name { get; set; }
    }
}
