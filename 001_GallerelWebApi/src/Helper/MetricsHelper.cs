/*
 * Turns stored metric counts into stacked bar-chart data for the web API. GetMetrics turns a
 * comma-separated id string into Metric stubs. GetTimeScale picks x-axis time units and formats
 * from the action's TimeRange, and MakeXAxesScales and SetYAxesScales build the axis objects.
 * GetLogPointMetrics names each log point, fills the shared date labels once, adds up each
 * metric's values per interval into one dataset per metric, and then shortens labels based on how
 * many datasets survived. One colour pallet is advanced once per built dataset, so colours depend
 * on metric order.
 */
using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using IBSS.Libraries.Models.Generic.Base.Time;
using IBSS.Libraries.Models.Generic.Metrics.Colors;
using IBSS.Libraries.Models.Generic.Metrics.Control;
using IBSS.Libraries.Models.Generic.Metrics.DataSet;
using IBSS.Libraries.Models.Generic.Metrics.Interfaces;
using IBSS.Libraries.Models.Generic.Metrics.Options;
using IBSS.Libraries.Models.Generic.Metrics.Options.DisplayFormat;
using IBSS.Libraries.Models.Generic.Metrics.Options.Scales;
using IBSS.Libraries.Models.Generic.Metrics.Options.Scales.XAxesScale;
using IBSS.Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale;
using IBSS.Libraries.Models.Generic.Metrics.Response;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.WebApi.Helper
{
    public class MetricsHelper
    {
        /// <summary>
        /// Parsing stops at the first bad entry, and the metrics parsed before it are kept. For
        /// example, "3,x,5" returns metric 3 plus one error, and 5 is never read. Null or blank
        /// input returns an empty list with no errors.
        /// </summary>
        internal static List<Metric> GetMetrics(string metricIds, out List<Error> inputErrors)
        {
            inputErrors = new List<Error>();
            List<Metric> metrics = new List<Metric>();

            if (!String.IsNullOrWhiteSpace(metricIds))
            {
                try
                {
                    // Split keeps empty entries, so "1,,2" or a trailing comma reaches Int32.Parse
                    // with "" and ends up in the catch. Surrounding spaces such as "1, 2" parse
                    // fine.
                    foreach (string metricId in metricIds.Split(new char[] { ',' }))
                    {
                        metrics.Add(new Metric()
                        {
                            MetricId = Int32.Parse(metricId)
                        });
                    }
                }
                catch
                {
                    // Only one error is ever added, however many entries are bad, because the loop
                    // ends at the first exception.
                    inputErrors.Add(new Error
                    {
                        Title = "metricIds",
                        Message = "metricIds should be a comma separated list containing only available metricIds"
                    });
                }
            }

            return metrics;
        }

        /// <summary>
        /// When graphAction.Options is null, no x axis is chosen and xAxesScales stays null when it
        /// is passed on.
        /// </summary>
        internal static ScalesResponsiveTooltipsOptions GetTimeScale(GraphAction graphAction, List<IYAxesScale> yAxesScales = null)
        {
            ScalesResponsiveTooltipsOptions options = new ScalesResponsiveTooltipsOptions()
            {
                responsive = true,
                tooltips = new { mode = "index", sort = new { footer = "[gallerelFunctionSum]" }, itemSort = "normal" },
            };

            XAxesScales xAxesScales = null;
            if (graphAction.Options != null)
            {
                // Unmatched strings, including null and "last month", fall to the default of
                // 60-second steps. For example, "hourly" gives a tick every 5 minutes labelled
                // HH:mm, and "daily" gives one every 180 minutes.
                switch (graphAction.Options.TimeRange)
                {
                    case "past 15 min":
                        xAxesScales = MakeXAxesScales("minute", 1, new DisplayFormatMinute() { minute = "HH:mm" }, "YYYY-MM-DD HH:mm:ss");
                        break;
                    case "hourly":
                        xAxesScales = MakeXAxesScales("minute", 5, new DisplayFormatMinute() { minute = "HH:mm" }, "YYYY-MM-DD HH:mm:ss");
                        break;
                    case "daily":
                    case "past day":
                        xAxesScales = MakeXAxesScales("minute", 180, new DisplayFormatMinute() { minute = "MMM D, HH:mm" }, "YYYY-MM-DD HH:mm:ss");
                        break;
                    case "weekly":
                    case "past week":
                        xAxesScales = MakeXAxesScales("day", 1, new DisplayFormatDay() { day = "MMM D" }, "YYYY-MM-DD HH:mm:ss");
                        break;
                    case "monthly":
                    case "this month":
                        xAxesScales = MakeXAxesScales("week", 1, new DisplayFormatWeek() { week = "MMM D, YYYY" }, "YYYY-MM-DD");
                        break;
                    case "yearly":
                        xAxesScales = MakeXAxesScales("month", 1, new DisplayFormatMonth() { month = "MMM, YYYY" }, "YYYY-MM");
                        break;
                    default:
                        xAxesScales = MakeXAxesScales("second", 60, new DisplayFormatSecond() { second = "HH:mm:ss" }, "YYYY-MM-DD HH:mm:ss");
                        break;
                }
            }

            // Set YAxesScales if not null
            options.scales = SetYAxesScales(yAxesScales, xAxesScales);

            return options;
        }

        /// <summary>
        /// With y axes given, it returns a new combined scale that reuses the x-axis list.
        /// Otherwise it returns the x scales unchanged, which may be null.
        /// </summary>
        private static IScales SetYAxesScales(List<IYAxesScale> yAxesScales, XAxesScales scales)
        {
            if (yAxesScales != null)
            {
                XYAxesScales ytScales = new XYAxesScales()
                {
                    XAxes = scales.XAxes,
                    YAxes = yAxesScales,
                };

                return ytScales;
            }

            return scales;
        }

        /// <summary>
        /// Builds a single stacked time axis. unit and unitStepSize set the tick spacing:
        /// ("minute", 180) gives a tick every three hours, and tooltipFormat controls the hover
        /// text.
        /// </summary>
        private static XAxesScales MakeXAxesScales(string unit, int unitStepSize, IDisplayFormat displayFormat, string tooltipFormat)
        {
            XAxesScales scales = new XAxesScales();

            scales.XAxes = new List<IXAxesScale>()
            {
                new BarXAxesStackedTimeScale()
                {
                    stacked = true,
                    time = new TimeScale()
                    {
                        unit = unit,
                        unitStepSize = unitStepSize,
                        displayFormats = displayFormat,
                        tooltipFormat = tooltipFormat
                    }
                },
            };

            return scales;
        }

        /// <summary>
        /// Any Direction value not listed here yields an empty string.
        /// </summary>
        public static string GetDirectionText(Gallerel.Model.Config.Direction direction)
        {
            string directionText = "";
            if (direction == Direction.Receive)
            {
                directionText = "Receive";
            }
            else if (direction == Direction.Send)
            {
                directionText = "Send";
            }
            else if (direction == Direction.TwoWayReceive)
            {
                directionText = "Two way receive";
            }
            else if (direction == Direction.TwoWaySend)
            {
                directionText = "Two way send";
            }
            else if (direction == Direction.None)
            {
                directionText = "None";
            }
            else if (direction == Direction.Unknown)
            {
                directionText = "Unknown";
            }

            return directionText;
        }

        /// <summary>
        /// Returns labels and datasets only when the action's Options.Name is "Number of events",
        /// compared without regard to case. Otherwise the response holds just the axis options.
        /// </summary>
        internal static GraphBarDateTimeResponse GetLogPointMetrics(List<Metric> metrics, List<LogPoint> logPoints, GraphAction graphAction, ConfigItemTypes configItemType, MetricIntervalTypes metricIntervalType, DateTimeRange dateTimeRange = null)
        {
            GraphBarDateTimeResponse graphBarDateTimeResponse = new GraphBarDateTimeResponse();
            graphBarDateTimeResponse.Options = GetTimeScale(graphAction, new List<IYAxesScale>()
            {
                new LineYAxesStackedLableTicksBeginAtZeroScale("Number of events"){stacked=true},
            });

            ColorPallet colorPallet = new ColorPallet(GallerelColor.StockExchangeMix33);

            Dictionary<int, string> logPointNames = new Dictionary<int, string>();
            // Message-type graphs are labelled with the message type name later, so no names are
            // built for them. Otherwise names are made only as unique as needed. A lone endpoint
            // name is used as is. Duplicate names get a direction prefix such as "[Send] Orders"
            // and "[Receive] Orders", and if those still clash, the endpoint id is added as well.
            // Dictionary.Add throws if two log points share a LogPointId.
            if (configItemType != ConfigItemTypes.MessageTypes)
            {
                foreach (var logPointGroup in logPoints.GroupBy(lp => lp.EndPoint.Name))
                {
                    if (logPointGroup.Count() == 1)
                    {
                        LogPoint lp = logPointGroup.Single();
                        logPointNames.Add(lp.LogPointId.Value, lp.EndPoint.Name);
                    }
                    else
                    {
                        string endPointName = logPointGroup.Key;

                        foreach (var directionedGroup in logPointGroup.GroupBy(lp => lp.EndPoint.DirectionId))
                        {
                            if (directionedGroup.Count() == 1)
                            {
                                LogPoint lp = directionedGroup.Single();
                                logPointNames.Add(lp.LogPointId.Value, $"[{GetDirectionText(lp.EndPoint.DirectionId)}] {endPointName}");
                            }
                            else
                            {
                                foreach (LogPoint lp in directionedGroup)
                                {
                                    logPointNames.Add(lp.LogPointId.Value, $"[{lp.EndPoint.EndPointId}] [{GetDirectionText(lp.EndPoint.DirectionId)}] {endPointName}");
                                }
                            }
                        }
                    }
                }
            }

            // The default range is the whole current calendar month, or the previous month for
            // "last month". For example, a run on 15 March gives 1 March 00:00 to 31 March 00:00.
            if (dateTimeRange == null)
            {
                DateTime today = DateTime.Now;
                if (graphAction.Options.TimeRange == "last month")
                {
                    today = today.AddMonths(-1);
                }
                dateTimeRange = new DateTimeRange(new DateTime(today.Year, today.Month, 1), new DateTime(today.Year, today.Month, DateTime.DaysInMonth(today.Year, today.Month)));
            }

            foreach (Metric metric in metrics)
            {
                // Single throws unless exactly one log point carries this metric id.
                LogPoint logPoint = logPoints.Single(lp => lp.Metrics.Any(m => m.MetricId == metric.MetricId));

                if (Strings.Compare(graphAction.Options.Name, "Number of events", ignoreCase: true))
                {
                    // This is the current time moved by EndOf(Hour) and converted to UTC. Buckets
                    // that end after it are filled with zeros further down.
                    DateTime toUTCnow = System.DateTime.Now.EndOf(DateTimes.Unit.Hour).ToUniversalTime();

                    DateTime start = dateTimeRange.Start;
                    DateTime end = dateTimeRange.End;

                    DateTime date = start;
                    DateTime lastDate = date;

                    // Labels are generated only by the first metric that reaches this point, and
                    // later metrics reuse them. The stepping rules must match the data loop below
                    // so that the label count equals the value count. A Daily interval over 1–31
                    // March gives 31 of each.
                    if (graphBarDateTimeResponse.Labels.Count == 0)
                    {
                        while (date <= end)
                        {
                            graphBarDateTimeResponse.AddLabel(date);

                            if (metricIntervalType == MetricIntervalTypes.Yearly)
                            {
                                date = date.AddYears(1);
                            }
                            else if (metricIntervalType == MetricIntervalTypes.Monthly)
                            {
                                date = date.AddMonths(1);
                            }
                            else if (metricIntervalType == MetricIntervalTypes.Daily && graphAction.Options.TimeRange == "monthly")
                            {
                                // A Daily interval under the "monthly" range steps a week at a
                                // time, which matches the weekly x axis chosen for "monthly".
                                date = date.AddDays(7);
                            }
                            else if (metricIntervalType == MetricIntervalTypes.Daily)
                            {
                                date = date.AddDays(1);
                            }
                            else
                            {
                                date = date.AddHours(1);
                            }
                        }
                    }

                    // Rewinds to the range start because the label loop above moved date past end.
                    date = start;

                    string text;
                    if (configItemType == ConfigItemTypes.MessageTypes)
                    {
                        text = logPoint.MessageType.Name;
                    }
                    else
                    {
                        text = logPointNames[logPoint.LogPointId.Value];
                    }
                    BarLongDataSet dataset = new BarLongDataSet()
                    {
                        label = text,
                        data = new List<long>(),
                    };

                    // The colour advances for every dataset built, including ones later dropped
                    // for having no data, so a dropped series still uses up a colour.
                    colorPallet.MoveNext();

                    dataset.SetColor(colorPallet);

                    bool hasData = false;
                    bool calcBreak = false;
                    // Each pass steps date first and then adds up the values keyed in [lastDate,
                    // date), so bucket i covers label i up to label i+1. For a Daily interval, the
                    // 1 March bucket takes keys from 1 March 00:00 up to, but not including, 2
                    // March 00:00.
                    while (date <= end)
                    {
                        if (metricIntervalType == MetricIntervalTypes.Yearly)
                        {
                            date = date.AddYears(1);
                        }
                        else if (metricIntervalType == MetricIntervalTypes.Monthly)
                        {
                            date = date.AddMonths(1);
                        }
                        else if (metricIntervalType == MetricIntervalTypes.Daily && graphAction.Options.TimeRange == "monthly")
                        {
                            date = date.AddDays(7);
                        }
                        else if (metricIntervalType == MetricIntervalTypes.Daily)
                        {
                            date = date.AddDays(1);
                        }
                        else
                        {
                            date = date.AddHours(1);
                        }

                        // Once a bucket has passed the cut-off time, every later bucket is zero
                        // without being read.
                        if (calcBreak)
                        {
                            dataset.data.Add(0);
                        }
                        else
                        {
                            long value = 0;
                            if (metric.MetricValues != null)
                            {
                                var values = metric.MetricValues.Where(mv => mv.Key.Value >= lastDate && mv.Key.Value < date);
                                if (!hasData)
                                {
                                    hasData = values.Any();
                                }

                                // Each value is a byte array read as a 64-bit integer from its
                                // first 8 bytes in machine byte order. An array shorter than 8
                                // bytes throws.
                                value = values.Sum(mv => BitConverter.ToInt64(mv.Value.Value, 0));
                            }

                            dataset.data.Add(value);
                        }

                        // The bucket that first crosses the cut-off is still counted. Only the
                        // buckets after it are zeroed.
                        if (date > toUTCnow)
                        {
                            calcBreak = true;
                        }

                        lastDate = date;
                    }

                    // A metric with no values in any bucket is left out of the chart entirely.
                    if (hasData)
                    {
                        graphBarDateTimeResponse.Datasets.Add(dataset);
                    }
                }
            }

            // Shorten all long names
            int sumLength = graphBarDateTimeResponse.Datasets.Sum(ds => ds.label.Length);
            // The label length limit shrinks as the chart gets busier. For example, 7 datasets
            // whose labels total 150 characters get a limit of 32, so a 40-character label becomes
            // its first 32 characters plus "..". More than 10 datasets, or labels totalling over
            // 192 characters, give a limit of 16.
            int compareLength = 64;

            if (graphBarDateTimeResponse.Datasets.Count > 10 || sumLength > 192)
            {
                compareLength = 16;
            }
            else if (graphBarDateTimeResponse.Datasets.Count > 6)
            {
                compareLength = 32;
            }
            else if (graphBarDateTimeResponse.Datasets.Count > 4)
            {
                compareLength = 48;
            }

            foreach (var ds in graphBarDateTimeResponse.Datasets)
            {
                // Labels at exactly the limit are left untouched.
                if (ds.label.Length > compareLength)
                {
                    ds.label = ds.label.Substring(0, compareLength) + "..";
                }
            }

            return graphBarDateTimeResponse;
        }
    }
}
