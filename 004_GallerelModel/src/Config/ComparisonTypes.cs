using Gallerel.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Model.Config
{
    #region ValritoMembershipModel/ConfigItem.cs
    /// <summary>
    /// Compares the ConfigItem.ItemId
    /// </summary>
    [global::System.Obsolete("Use Role_Id_Comparer instead", true)]
    public class Role_IdComparer : Gallerel.Model.Config.Comparers.Role_Id_Comparer
    { }

    /// <summary>
    /// Compares the ConfigItem.Name
    /// </summary>
    /// <returns>
    /// Name
    /// </returns>
    public class Role_NameComparer : IEqualityComparer<Role>
    {
        public bool Equals(Role x, Role y)
        {
            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y))
                return true;

            //Check whether any of the compared objects is null.
            if (x is null || y is null)
                return false;

            // Case-insensitive with the current culture, so "Admin" and "admin" are the same role.
            return (string.Compare(x.Name, y.Name, true) == 0);
        }


        public int GetHashCode(Role obj)
        {
            // Same culture and case rule as Equals, so names equal there hash alike.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name);
        }

    }

    /// <summary>
    /// Compares if a ConfigItem
    /// </summary>
    /// <returns>
    /// Name
    /// ChangedBy
    /// </returns>
    public class Role_DataComparer : IEqualityComparer<Role>
    {
        public bool Equals(Role x, Role y)
        {
            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y))
                return true;

            //Check whether any of the compared objects is null.
            if (x is null || y is null)
                return false;

            // Unlike Role_NameComparer this is case sensitive, so a change of case alone counts as
            // a change of data.
            if (string.Compare(x.Name, y.Name, false) != 0) //CaseSensitive search
                return false;

            // Null descriptions compare equal only to null; an empty description differs from null
            // here.
            if (string.Compare(x.Description, y.Description, false) != 0) //CaseSensitive search
                return false;

            //Check User List
            if (y.Users is not null && x.Users is not null)
            {
                User_DomainUserNameComparer UserNameComparer = new User_DomainUserNameComparer();

                //Group A
                IEnumerable<User> queryAB = x.Users.Except(y.Users, UserNameComparer);

                //Group B
                IEnumerable<User> queryAB2 = y.Users.Except(x.Users, UserNameComparer);

                if (queryAB.Count() > 0 || queryAB2.Count() > 0)
                {
                    return false;
                }
            }
            else
            {
                // One null list and one non-null list differ, even if the non-null list is empty.
                if (x.Users is null && y.Users is not null)
                {
                    return false;
                }

                if (y.Users is null && x.Users is not null)
                {
                    return false;
                }
            }

            //Check AD-Group List
            if (y.ActiveDirectoryGroups is not null && x.ActiveDirectoryGroups is not null)
            {
                ActiveDirectoryGroup_DomainGroupNameComparer ADGroupNameComparer =
                    new ActiveDirectoryGroup_DomainGroupNameComparer();

                //Group A
                IEnumerable<ActiveDirectoryGroup> queryAB =
                    x.ActiveDirectoryGroups.Except(y.ActiveDirectoryGroups, ADGroupNameComparer);

                //Group B
                IEnumerable<ActiveDirectoryGroup> queryAB2 =
                    y.ActiveDirectoryGroups.Except(x.ActiveDirectoryGroups, ADGroupNameComparer);

                if (queryAB.Count() > 0 || queryAB2.Count() > 0)
                {
                    return false;
                }
            }
            else
            {
                // One null group list and one non-null list differ, even if the non-null list is
                // empty.
                if (x.ActiveDirectoryGroups is null && y.ActiveDirectoryGroups is not null)
                {
                    return false;
                }

                if (y.ActiveDirectoryGroups is null && x.ActiveDirectoryGroups is not null)
                {
                    return false;
                }
            }

            return true; //no difference, so it's true
        }


        public int GetHashCode(Role obj)
        {
            // Description null maps to empty here, though Equals treats null and empty as
            // different; equal roles still hash alike.
            string teamHashCodes = string.Format("{0}{1}", obj.Name, obj.Description ?? "");
            int usersHash = 0;

            if (obj.Users is not null)
            {
                User_DomainUserNameComparer userNameComparer = new User_DomainUserNameComparer();
                foreach (User user in obj.Users.Distinct(userNameComparer))
                {
                    // Active Directory groups are left out of the hash; equal roles still agree on
                    // it, only collisions grow.
                    usersHash ^= userNameComparer.GetHashCode(user); //the order of users does not change the hashcode
                }
            }

            return teamHashCodes.GetHashCode() ^ usersHash;
        }

    }
    #endregion ValritoMembershipModel/ConfigItem.cs
}
