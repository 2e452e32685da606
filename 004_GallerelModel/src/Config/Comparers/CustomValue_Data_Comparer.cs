/*
 * Compares custom values field by field: Value, Description and WebSite case-sensitively, then
 * IsDeleted and IsActive. The constructor flag chooses how file content and type are treated. When
 * it is on, the value type ids must match and FileBase64 is compared only for type id 2. When it
 * is off, type is ignored and FileBase64 is always compared. GetHashCode follows the same branch,
 * so hashing stays consistent with Equals.
 */
using System.Collections.Generic;

namespace Gallerel.Model.Config.Comparers;

public class CustomValue_Data_Comparer : IEqualityComparer<Model.Config.CustomValue>
{
    /// <summary>
    /// The flag is fixed for each instance; CustomField_Data_Comparer passes true and
    /// CustomMetaData_Data_Comparer passes false.
    /// </summary>
    private bool _includeCustomValueType;
    public CustomValue_Data_Comparer(bool includeCustomValueType)
    {
        _includeCustomValueType = includeCustomValueType;
    }
    public bool Equals(Model.Config.CustomValue x, Model.Config.CustomValue y)
    {
        if (ReferenceEquals(x, y))
            return true;

        if (x == null || y == null)
            return false;

        if (string.Compare(x.Value, y.Value, false) != 0)
            return false;

        if (string.Compare(x.Description, y.Description, false) != 0)
            return false;

        if (string.Compare(x.WebSite, y.WebSite, false) != 0)
            return false;

        if (_includeCustomValueType)
        {
            if (x.ValueType.CustomFieldTypeId != y.ValueType.CustomFieldTypeId)
                return false;

            // The type ids are equal at this point, so checking x alone decides for both. For any
            // other type, differing file content is ignored.
            if (x.ValueType.CustomFieldTypeId == 2)
            {
                if (string.Compare(x.FileBase64, y.FileBase64, false) != 0)
                    return false;
            }
        }
        else
        {
            if (string.Compare(x.FileBase64, y.FileBase64, false) != 0)
                return false;
        }

        if (x.IsDeleted != y.IsDeleted)
            return false;

        if (x.IsActive != y.IsActive)
            return false;

        return true;
    }

    public int GetHashCode(Model.Config.CustomValue obj)
    {
        if (obj == null)
            return 0;

        const int prime = 16777619;
        unchecked
        {
            var hash = (int)2166136261;

            // A null string contributes the fixed value -1, -2 or -3 in place of a string hash,
            // depending on the field.
            hash = (hash * prime) ^ (obj.Value != null ? obj.Value.GetHashCode() : -1);
            hash = (hash * prime) ^ (obj.Description != null ? obj.Description.GetHashCode() : -2);
            hash = (hash * prime) ^ (obj.WebSite != null ? obj.WebSite.GetHashCode() : -3);
            hash = (hash * prime) ^ (obj.IsDeleted.GetHashCode());
            hash = (hash * prime) ^ (obj.IsActive.GetHashCode());

            if (_includeCustomValueType)
            {
                hash = (hash * prime) ^ obj.ValueType.CustomFieldTypeId.GetHashCode();

                if (obj.ValueType.CustomFieldTypeId == 2)
                {
                    hash = (hash * prime) ^ (obj.FileBase64 != null ? obj.FileBase64.GetHashCode() : -1);
                }
            }
            else
            {
                hash = (hash * prime) ^ (obj.FileBase64 != null ? obj.FileBase64.GetHashCode() : -1);
            }

            return hash;
        }
    }
}
