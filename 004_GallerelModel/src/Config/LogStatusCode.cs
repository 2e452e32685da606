/*
 * Defines a log status code item (a required numeric status with a required description, an
 * optional link, a type and an owning log agent) and LogStatusCodeComparer, which treats two codes
 * as equal when their LogStatusCodeId values match.
 */
using Gallerel.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config
{
    [Serializable()]
    public class LogStatusCode : ConfigActiveDeletedItem
    {
        public int? LogStatusCodeId { get; set; }

        [Required()]
        public int LogStatus { get; set; }

        [Required()]
        public string Description { get; set; }

        public string URL { get; set; }

        public LogStatusCodeType LogStatusCodeType { get; set; }

        public LogAgent LogAgent { get; set; }

        public override int? GetItemId()
        {
            return this.LogStatusCodeId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.LogStatusCode;
        }
    }

    public class LogStatusCodeComparer : IEqualityComparer<LogStatusCode>
    {
        /// <summary>
        /// The same instance or two nulls gives true, and exactly one null gives false. Otherwise
        /// only the ids are compared, so two codes that both have a null id count as equal.
        /// </summary>
        public bool Equals(LogStatusCode x, LogStatusCode y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if ((x is null) || (y is null))
            {
                return false;
            }

            return (x.LogStatusCodeId == y.LogStatusCodeId);
        }

        /// <summary>
        /// Hashes the nullable id, which gives 0 for a null id; obj itself must not be null.
        /// </summary>
        public int GetHashCode(LogStatusCode obj)
        {
            return obj.LogStatusCodeId.GetHashCode();

        }
    }
}
