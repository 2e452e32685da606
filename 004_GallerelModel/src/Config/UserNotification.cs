/*
 * A notification with a Title of up to 256 characters, Content, a Status, promoted and global
 * flags, a StartDate and an EndDate, and the Roles it targets. Audit fields and the Timestamp come
 * from ConfigCreatedChangedItem, and identity comes from UserNotificationId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config
{
    [Serializable]
    public class UserNotification : ConfigCreatedChangedItem
    {
        public int? UserNotificationId { get; set; }

        /// <example>
        ///     "New Time interval configuration available"
        /// </example>
        [Required]
        [StringLength(256)]
        public string Title { get; set; }

        /// <example>
        ///     "<p>Please go to System Settings and create a new Time Interval Configuration for Resubmit on Receive Location.</p>"
        /// </example>
        public string Content { get; set; }

        public UserNotificationStatus Status { get; set; }

        public bool IsPromoted { get; set; }

        public bool IsGlobal { get; set; }

        /// <example>
        /// "2019-03-05T09:08:12.197+0100"
        /// </example>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Like StartDate, a non-nullable DateTime that holds DateTime.MinValue until it is set.
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <example>
        ///     [{"Name": "Administrator" }, {"Name": "User" }]
        /// </example>
        public List<Role> Roles { get; set; }

        /// <summary>
        /// Null until the notification is assigned an id.
        /// </summary>
        public override int? GetItemId()
        {
            return UserNotificationId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.UserNotification;
        }
    }
}
