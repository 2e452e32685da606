/*
 * Describes a log database as a configuration item with its server, optional cloud host, database
 * name, date range, availability flags and free-form key/value properties. GetConnectionString and
 * DatabaseOnServerToString both build their text from Server and Database alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config
{
    [global::System.Serializable()]
    public class LogDatabase : ConfigActiveDeletedItem
    {
        /// <summary>
        /// Starts with an empty DatabaseProperties list, so callers can add entries without a null
        /// check; IsRemoteServer is also set to false explicitly.
        /// </summary>
        public LogDatabase()
        {
            this.IsRemoteServer = false;
            this.DatabaseProperties = new List<KeyValuePair<string, string>>();
        }

        public int? LogDatabaseId { get; set; }

        [Required()]
        [StringLength(255)]
        public string Server { get; set; }

        /// <summary>
        /// A cloud server is reached at Host rather than at Server.
        /// </summary>
        public bool? IsCloudServer { get; set; }
        public string Host { get; set; }

        public bool IsRemoteServer { get; set; }
        public bool IsReadOnly { get; set; }

        [Required()]
        [StringLength(255)]
        public string Database { get; set; }

        public string Description { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        public bool IsAvailable { get; set; }

        public List<KeyValuePair<string, string>> DatabaseProperties { get; set; }

        public string DatabaseOnServerToString()
        {
            return string.Format("database: '{0}' on server : '{1}'", this.Database, this.Server);
        }

        /// <summary>
        /// Builds a Windows integrated-security connection string from Server and Database only;
        /// Host and IsCloudServer take no part. For Server "sqlhost" and Database "Logs" it yields
        /// "Data Source=sqlhost;Initial Catalog=Logs;Integrated Security=SSPI".
        /// </summary>
        public string GetConnectionString()
        {
            return string.Format("Data Source={0};Initial Catalog={1};Integrated Security=SSPI", this.Server, this.Database);
        }

        public override int? GetItemId()
        {
            return this.LogDatabaseId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.LogDatabase;
        }
    }
}
