using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Model.Config
{
    /// <summary>
    /// C# wrapper to ADO.NET table ResourceConfiguration and MonitorConfigurations
    /// </summary>
    [Serializable]
    public class Resource : MonitorItem, IResource, ICustomMetaDataItem
    {
        [Required]
        [StringLength(1024)]
        public override string Name
        {
            get => base.Name;
            set => base.Name = value;
        }

        public int? ResourceId { get; set; }

        public MonitorAgent MonitorAgent { get; set; }

        public Category Category { get; set; }

        public Application Application { get; set; }

        /// <summary>
        /// The status of the monitored resources is an int with flags, flags could be disabled for some reason. Default value = Error but this can be 
        /// overridden by setting MonitorDefinition using e.g. SQL Stored Procedures or jobs
        /// </summary>

        public MonitorStatusCode StatusCode { get; set; }

        /// <summary>
        /// For confs, 404
        /// </summary>
        public int ErrorCode { get; set; }

        /// <summary>
        /// Use StatusCode instead
        /// </summary>
        public int Status
        {
            get => (int)StatusCode;
            // Enum.Parse on the int's text accepts any number, so a value with no named
            // MonitorStatusCode is stored as is rather than rejected. Example: 2 parses to
            // whatever member has value 2.
            set => StatusCode = (MonitorStatusCode)Enum.Parse(typeof(MonitorStatusCode), value.ToString());
        }

        /// <summary>
        /// Checks that one of the Expected statuses are set
        /// </summary>
        public bool UsingExpectedState
        {
            get
            {
                // Any one override set makes this true, even if it does not apply to the current
                // StatusCode.
                if (ExpectedOkStatusCode is not null ||
                    ExpectedWarningStatusCode is not null ||
                    ExpectedErrorStatusCode is not null ||
                    ExpectedUnavailableStatusCode is not null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            // Empty setter so serializers can write the computed value back without effect.
            private set
            {

            }
        }

        /// <summary>
        /// The status set by external monitoring agent might be OK, but because one of Expected states are turn on, then this is used to display the
        /// Card using the Expected color instead. E.g. StatusCode = OK = BLUE and the ExpectedWarningStatusCode = YELLOW = YELLOW.
        /// </summary>
        public MonitorStatusCode ExpectedStatusCode
        {
            get
            {
                // Each override only replaces the code it is named for; e.g. StatusCode OK with
                // ExpectedWarningStatusCode set still returns OK.
                if (StatusCode == MonitorStatusCode.OK)
                {
                    if (ExpectedOkStatusCode is not null)
                    {
                        return ExpectedOkStatusCode.Value;
                    }
                }

                if (StatusCode == MonitorStatusCode.WARNING)
                {
                    if (ExpectedWarningStatusCode is not null)
                    {
                        return ExpectedWarningStatusCode.Value;
                    }
                }

                if (StatusCode == MonitorStatusCode.ERROR)
                {
                    if (ExpectedErrorStatusCode is not null)
                    {
                        return ExpectedErrorStatusCode.Value;
                    }
                }

                if (StatusCode == MonitorStatusCode.UNAVAILABLE)
                {
                    if (ExpectedUnavailableStatusCode is not null)
                    {
                        return ExpectedUnavailableStatusCode.Value;
                    }
                }

                // With no matching override the raw StatusCode is shown.
                return StatusCode;
            }
            private set
            {

            }
        }

        //Monitor task log text
        public string LogText { get; set; }

        //(Green flag) Use this value for the Ok Resource flag
        public MonitorStatusCode? ExpectedOkStatusCode { get; set; }

        //(Yellow flag)
        public MonitorStatusCode? ExpectedWarningStatusCode { get; set; }

        //(Orange flag)
        public MonitorStatusCode? ExpectedErrorStatusCode { get; set; }

        //(Red flag)
        public MonitorStatusCode? ExpectedUnavailableStatusCode { get; set; }

        /// <summary>
        /// Has Resource Auto healings configured
        /// </summary>
        public List<AutoHealing> AutoHealings { get; set; }

        /// <summary>
        /// Returns true if 1 or more actions are specified
        /// </summary>
        public bool UsingAutoHealing
        {
            get
            {
                // A null or empty list both count as no auto healing.
                if (AutoHealings is not null && AutoHealings.Count > 0)
                {
                    return true;
                }

                return false;
            }
            private set
            {

            }
        }

        /// <summary>
        /// The monitored resource has related Articles and the number of them
        /// </summary>
        public List<Article> Articles { get; set; }

        /// <summary>
        /// Stored separately from Articles, so it may hold a count when the list is not loaded.
        /// </summary>
        public int ArticleCount { get; set; }

        public int? MonitorViewsCount { get; set; }

        public List<CustomMetaData> CustomMetaDatas { get; set; }

        public override ConfigItemTypes GetConfigItemType() => ConfigItemTypes.Resource;

        public CustomMetaDataRepositoryTypes GetCustomMetaDataRepositoryType() => CustomMetaDataRepositoryTypes.Resource;
    }

    public class ResourceDataComparer : IEqualityComparer<Resource>
    {
        public bool Equals(Resource x, Resource y)
        {
            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y))
                return true;

            //Check whether any of the compared objects is null.
            if (x is null || y is null)
                return false;

            // Name is compared ordinally-culture sensitive and case sensitive; null names equal
            // only each other.
            if (string.Compare(x.Name, y.Name) != 0)
                return false;

            // Null and empty description count as equal, matching the hash below.
            if (string.Compare(x.Description ?? "", y.Description ?? "") != 0)
                return false;

            if (string.Compare(x.LogText ?? "", y.LogText ?? "") != 0)
                return false;

            if (x.StatusCode != y.StatusCode)
                return false;

            if (x.ErrorCode != y.ErrorCode)
                return false;

            return true;
        }


        /// <summary>
        /// Uses the same fields and null-to-empty rules as Equals, so equal resources hash alike.
        /// </summary>
        public int GetHashCode(Resource obj)
        {
            return string.Format("{0}{1}{2}{3}{4}", obj.Name, obj.Description ?? "",
                obj.LogText ?? "", obj.StatusCode,
                obj.ErrorCode).GetHashCode();
        }

    }
}
