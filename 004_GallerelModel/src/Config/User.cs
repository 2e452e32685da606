/*
 * A user identified by Domain and Name, with a description, a mail address and Roles, that starts
 * active. When a domain-qualified login is stored in domainUserName, it takes precedence over
 * Domain and Name. UserName and DomainName split that login at the backslash, and DomainUserName
 * rebuilds it from the two parts. Nested types shape API payloads, and the comparers match users
 * by DomainUserName or by their editable data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Gallerel.Model.Config.Comparers;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config;

[Serializable]
public class User : ConfigActiveDeletedItem
{
    /// <summary>
    /// Backing store for the DomainUserName setter. No getter returns it as is; they re-split it.
    /// </summary>
    private string domainUserName;

    #region SetDefaultValues

    public User()
    {
        IsActive = true;
    }

    #endregion

    public int? UserId { get; set; }

    /// <example>
    ///     "INTEGRATION"
    /// </example>
    [Required]
    [StringLength(255)]
    public string Domain { get; set; }

    [Required]
    [StringLength(20)]
    public string Name { get; set; }

    /// <example>
    ///     "position": "Programmer",
    ///     "notes": "A note or random text."
    /// </example>
    public string Description { get; set; }

    public string MailAddress { get; set; }

    /// <example>
    /// "Administrator, User, Monitor View Access Configurer"
    /// </example>
    public virtual ICollection<Role> Roles { get; set; }

    /// <summary>
    /// Returns the second backslash-separated segment of the stored login, or null when nothing is
    /// stored or there is no backslash. Example: INTEGRATION\jdoe gives jdoe, and a leading
    /// backslash as in \jdoe still gives jdoe.
    /// </summary>
    public virtual string UserName
    {
        get
        {
            if (!string.IsNullOrEmpty(domainUserName) &&
                domainUserName.IndexOf('\\') >= 0)
            {
                return domainUserName.Split('\\')[1];
            }

            return null;
        }
    }

    /// <summary>
    /// Returns the first segment, but only when the backslash comes after position 0. So \jdoe
    /// yields null here while UserName still yields jdoe.
    /// </summary>
    public virtual string DomainName
    {
        get
        {
            if (!string.IsNullOrEmpty(domainUserName) &&
                domainUserName.IndexOf('\\') > 0)
            {
                return domainUserName.Split('\\')[0];
            }

            return null;
        }
    }

    /// <summary>
    /// Falls back to Domain\Name when nothing is stored: Domain INTEGRATION and Name jdoe give
    /// INTEGRATION\jdoe. Otherwise it is rebuilt from DomainName and UserName, so any text after a
    /// second backslash is dropped. Because the value is interpolated it is never null, which lets
    /// the comparers hash it without a null check.
    /// </summary>
    [Required]
    public virtual string DomainUserName
    {
        get
        {
            if (string.IsNullOrEmpty(domainUserName))
            {
                return $"{Domain}\\{Name}";
            }

            return $"{DomainName}\\{UserName}";
        }
        set => domainUserName = value;
    }

    public override int? GetItemId()
    {
        return UserId;
    }

    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.User;
    }

    #region Nested type: ApiSave_User

    /// <summary>
    ///     Class for saving users with support of changing User Roles
    /// </summary>
    public abstract class ApiSave_User : User
    {
        /// <summary>
        ///     The Role objects only contains the Name the User belongs to.
        /// </summary>
        /// <example>[{"name":"User"},{"name":"Administrator"}]</example>
        public ICollection<Role.Api_Role_Ref> Roles { get; set; }

        /// <summary>
        /// These private properties hide User's UserName and DomainName only for code inside this
        /// class; code outside still reaches the inherited virtual getters. The Roles property
        /// above also hides User.Roles, with a separate collection of role references, so the two
        /// are stored independently.
        /// </summary>
        private string UserName { get; } = null;
        private string DomainName { get; } = null;
    }

    #endregion

    #region Nested type: Api_User_Ref

    /// <summary>
    ///     Implicit reference of a User
    /// </summary>
    public abstract class Api_User_Ref
    {
        /// <summary>
        /// Non-nullable, unlike User.UserId, so a reference always carries a number, which is 0
        /// when unset.
        /// </summary>
        public int UserId { get; set; }
    }

    #endregion
}

/// <summary>
///     Compares User object on UserId
/// </summary>
[Obsolete("Use User_Id_Comparer instead", true)]
public class User_IdComparer : User_Id_Comparer
{
}

/// <summary>
///     Compares User object on DomainUserName
/// </summary>
public class User_DomainUserNameComparer : IEqualityComparer<User>
{
    /// <summary>
    /// Compares DomainUserName case-insensitively in the current culture, so INTEGRATION\JDoe and
    /// integration\jdoe match. Since DomainUserName falls back to Domain\Name, a user with a stored
    /// login can match one built only from Domain and Name.
    /// </summary>
    public bool Equals(User x, User y)
    {
        //Check whether the compared objects reference the same data.
        if (ReferenceEquals(x, y))
        {
            return true;
        }

        //Check whether any of the compared objects is null.
        if (x is null || y is null)
        {
            return false;
        }

        //Check whether the users properties are equal.
        return string.Compare(x.DomainUserName, y.DomainUserName, StringComparison.CurrentCultureIgnoreCase) ==
               0;
    }

    /// <summary>
    /// Uses the same culture and case rule as Equals, so users that are equal hash alike; a null
    /// user throws.
    /// </summary>
    public int GetHashCode(User user)
    {
        return StringComparer.CurrentCultureIgnoreCase.GetHashCode(user.DomainUserName);
    }
}

/// <summary>
///     Compares User Objects on Data
/// </summary>
public class User_DataComparer : IEqualityComparer<User>
{
    /// <summary>
    /// Compares Name, Description and MailAddress case-sensitively in the current culture, then
    /// compares the role sets by Role_NameComparer. Domain, ids and audit fields are not compared.
    /// string.Compare treats two nulls as equal and a null against text as different.
    /// </summary>
    public bool Equals(User x, User y)
    {
        //Check whether the compared objects reference the same data.
        if (ReferenceEquals(x, y))
        {
            return true;
        }

        //Check whether any of the compared objects is null.
        if (x is null || y is null)
        {
            return false;
        }

        if (string.Compare(x.Name, y.Name, StringComparison.CurrentCulture) != 0)
        {
            return false;
        }

        if (string.Compare(x.Description, y.Description, StringComparison.CurrentCulture) != 0)
        {
            return false;
        }

        if (string.Compare(x.MailAddress, y.MailAddress, StringComparison.CurrentCulture) != 0)
        {
            return false;
        }

        // Except yields distinct set differences, so role order and repeats do not matter: roles
        // Admin, Admin against Admin are equal. One extra role on either side makes the users
        // differ.
        if (y.Roles != null && x.Roles != null)
        {
            // Compare Users Roles..
            var duplicates = new Role_NameComparer();

            var rolesToRemove = x.Roles.Except(y.Roles, duplicates);
            var rolesToAdd = y.Roles.Except(x.Roles, duplicates);

            if (rolesToRemove.Count() > 0 || rolesToAdd.Count() > 0)
            {
                return false;
            }
        }
        else if (x.Roles == null && y.Roles != null)
        {
            // A null role collection differs from any non-null one, even an empty one; two nulls
            // fall through and count as equal.
            return false;
        }
        else if (y.Roles == null && x.Roles != null)
        {
            return false;
        }

        return true;
    }

    public int GetHashCode(User obj)
    {
        // Builds one string from Name, Description and MailAddress, where a null field adds
        // nothing, then combines the distinct roles' hashes independently of their order.
        var hash = string.Format("{0}{1}{2}", obj.Name, obj.Description ?? "", obj.MailAddress ?? "");
        var roleHash = 0;

        if (obj.Roles != null)
        {
            var duplicates = new Role_NameComparer();
            foreach (var role in obj.Roles.Distinct(duplicates))
            {
                roleHash ^= duplicates.GetHashCode(role);
            }
        }

        return hash.GetHashCode() ^ roleHash;
    }
}
