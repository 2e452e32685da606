/*
 * Compares two Stylesheet objects by Name, Description, Template and TemplateType, returning false
 * at the first difference. It hashes the same four fields in the same order.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


namespace Gallerel.Model.Config.Comparers
{
    /// <summary>
    /// Compare two Stylesheet class objects for equal/not equal
    /// </summary>
    public class Stylesheet_Data_Comparer : IEqualityComparer<Stylesheet>
    {
        public bool Equals(Stylesheet x, Stylesheet y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            // This check is case-sensitive, so names that differ only in letter case count as
            // different stylesheets, while two null names count as equal.
            if (string.Compare(x.Name, y.Name, false) != 0)
            {
                return false;
            }

            if (string.Compare(x.Description, y.Description, false) != 0)
            {
                return false;
            }

            if (string.Compare(x.Template, y.Template, false) != 0)
            {
                return false;
            }

            if (x.TemplateType != y.TemplateType)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Create unique hashcode based on stylesheet members
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(Stylesheet obj)
        {
            if (obj != null)
            {
                // Null strings hash as -1, -2 and -3 by position, so a null is not confused with a
                // string whose hash is 0. Each step multiplies by 16777619 and then XORs, so
                // moving a value between Description and Template changes the hash.
                int hashCode = (obj.Name != null ? obj.Name.GetHashCode() : -1);
                hashCode = (hashCode * 16777619) ^ (obj.Description != null ? obj.Description.GetHashCode() : -2);
                hashCode = (hashCode * 16777619) ^ (obj.Template != null ? obj.Template.GetHashCode() : -3);
                hashCode = (hashCode * 16777619) ^ (obj.TemplateType.GetHashCode());

                return hashCode;
            }

            return 0;
        }
    }
}
