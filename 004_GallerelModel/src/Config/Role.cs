/*
 * Serializable role with a required name, a description, member users, Active Directory groups and
 * permissions; the constructor starts each new role active. Nested abstract types shape API
 * payloads: one swaps the member collections for reference types, the other carries only a role
 * id.
 */
using Newtonsoft.Json;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Model.Config
{
    [Serializable]
    public class Role : ConfigActiveDeletedItem
    {
        public Role()
        {
            IsActive = true;
        }

        public int? RoleId { get; set; }

        [Required]
        public string Name { get; set; }

        public string Description { get; set; }

        public virtual ICollection<User> Users { get; set; }

        public virtual ICollection<ActiveDirectoryGroup> ActiveDirectoryGroups { get; set; }

        public List<Permission> Permissions { get; set; }

        [JsonIgnore]
        public bool IsSystemProperty
        {
            // Only a RoleId of exactly 0 marks a system role; a null id returns false.
            get { return RoleId == 0; }
        }

        public override int? GetItemId()
        {
            return RoleId;
        }

        public override ConfigItemTypes GetConfigItemType() =>
            ConfigItemTypes.Role;

        #region Communication patterns for the attached DTO for saving data

        /// <summary>
        /// Used as the Save version of the Table
        /// </summary>
        public abstract class ApiSave_Role : Role
        {
            /// <summary>
            /// These properties hide Role.Users and Role.ActiveDirectoryGroups, so code holding the
            /// object as Role still reads the base collections.
            /// </summary>
            public ICollection<User.Api_User_Ref> Users { get; set; }

            public ICollection<ActiveDirectoryGroup.Api_ActiveDirectoryGroup_Ref> ActiveDirectoryGroups { get; set; }
        }

        public abstract class Api_Role_Ref
        {
            public int RoleId { get; set; }
        }


        #endregion Data sent to properties
    }
}
