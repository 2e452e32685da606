using System.Collections.Generic;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;
using IBSS.Libraries.Models.Generic.Base.Time;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The metrics (counts per interval) that log points keep.
    /// </summary>
    public class MetricManager : ConfigDatabaseManager
    {
        public MetricManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        /// <summary>
        /// The metrics that exist among those asked for, each with its values of the interval type
        /// that start within the range.
        /// </summary>
        public List<Metric> GetMetricValues(List<Metric> metrics, MetricIntervalTypes metricIntervalType, DateTimeRange range)
        {
            using (var connection = Open())
            {
                var found = connection.Query<Metric>("SELECT * FROM Metric WHERE MetricId IN @ids", new { ids = metrics.Select(m => m.MetricId) }).ToList();

                foreach (var metric in found)
                {
                    metric.MetricValues = connection.Query<MetricValue>(
                            "SELECT MetricValueId, MetricIntervalType, DateTime, Value FROM MetricValue WHERE MetricId = @id AND MetricIntervalType = @type AND DateTime >= @start AND DateTime <= @end ORDER BY DateTime",
                            new { id = metric.MetricId, type = (int)metricIntervalType, start = range.Start, end = range.End })
                        .ToDictionary(v => new KeyValuePair<MetricIntervalTypes, System.DateTime>(metricIntervalType, v.DateTime), v => v);
                }

                return found;
            }
        }
    }
}
