/*
 * Compares repository items on the inherited data, an optional ArtifactRenaming string, and their
 * custom field and custom metadata lists treated as unordered sets. The constructor flag is fixed
 * for the comparer's life and decides whether ArtifactRenaming takes part in both Equals and
 * GetHashCode, which keeps the two in step. The Service, MessageType and Integration comparers
 * build on this class and call its Equals and GetHashCode first. The generic subclass at the end
 * only forwards to these methods.
 */
using System.Collections.Generic;
using System.Linq;
using Gallerel.Model.Config.Interfaces;

namespace Gallerel.Model.Config.Comparers;

/// <summary>
/// Compare two Repository class objects for equal/not equal
/// </summary>
public class Repository_Data_Comparer : Standard_Data_Comparer, IEqualityComparer<IRepositoryItem>
{
    //used i subclasses as workaround to leave ArtifactRenaming out of the comparison

    private readonly bool _includeArtifactRenaming;

    public Repository_Data_Comparer(bool includeArtifactRenaming)
    {
        this._includeArtifactRenaming = includeArtifactRenaming;
    }

    public bool Equals(IRepositoryItem x, IRepositoryItem y)
    {
        if (x == null && y == null)
        {
            return true;
        }

        // Compare using base class method first.
        if (base.Equals(x, y) == false)
        {
            return false;
        }

        // When the flag is false, items that differ only in ArtifactRenaming compare equal; the
        // hash skips the same field below.
        if (_includeArtifactRenaming)
        {
            if (string.Compare(x.ArtifactRenaming, y.ArtifactRenaming, false) != 0)
            {
                return false;
            }
        }

        //Custom Fields
        CustomField_InItem_Comparer customFieldComparer = new CustomField_InItem_Comparer();

        if (CompareCustomFieldsIn(x.CustomFields, y.CustomFields, customFieldComparer) == false)
        {
            return false;
        }

        //Custom Mapping MetaData
        CustomMetaData_InItem_Comparer customMapMetaDataComparer = new CustomMetaData_InItem_Comparer();

        if (CompareCustomMetaDatasIn(x.CustomMetaDatas, y.CustomMetaDatas, customMapMetaDataComparer) == false)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Two null lists count as equal, and exactly one null as unequal even if the other list is
    /// empty. When both lists exist they must match as sets under the given comparer, with order
    /// and duplicates ignored.
    /// </summary>
    private static bool CompareCustomMetaDatasIn(List<CustomMetaData> yList, List<CustomMetaData> xList,
        CustomMetaData_InItem_Comparer comparer)
    {
        if (xList != null && yList != null)
        {
            int customMetaSettingXnotInYCount =
                yList.Except(xList, comparer).Count();

            int customMetaSettingYnotInXCount =
                xList.Except(yList, comparer).Count();

            if (customMetaSettingXnotInYCount > 0 || customMetaSettingYnotInXCount > 0)
            {
                return false;
            }
        }
        else
        {
            if (yList == null && xList != null)
            {
                return false;
            }

            if (xList == null && yList != null)
            {
                return false;
            }
        }

        return true;
    }

    private static bool CompareCustomFieldsIn(List<CustomField> yList, List<CustomField> xList, CustomField_InItem_Comparer comparer)
    {
        if (xList != null && yList != null)
        {
            int customFieldsXnotInYCount =
                yList.Except(xList, comparer).Count();

            int customFieldsYnotInXCount =
                xList.Except(yList, comparer).Count();

            if (customFieldsXnotInYCount > 0 || customFieldsYnotInXCount > 0)
            {
                return false;
            }
        }
        else
        {
            if (yList == null && xList != null)
            {
                return false;
            }

            if (xList == null && yList != null)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Create unique hashcode based on repository item members
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public int GetHashCode(IRepositoryItem obj)
    {
        if (obj != null)
        {
            int hashCode = base.GetHashCode(obj);

            // This is mixed in only under the same flag that Equals checks; a null
            // ArtifactRenaming contributes -1.
            if (_includeArtifactRenaming)
            {
                hashCode = (hashCode * 16777619) ^ (obj.ArtifactRenaming != null
                                   ? obj.ArtifactRenaming.GetHashCode()
                                   : -1);
            }

            //Custom Fields
            if (obj is { CustomFields: not null })
            {
                // A null list leaves the hash untouched, while an empty list still multiplies it
                // by 16777619. Null and empty lists, which Equals treats as different, therefore
                // usually hash apart too.
                CustomField_InItem_Comparer customFieldComparer = new CustomField_InItem_Comparer();
                int customFieldsHash = 0;
                // Each distinct field's hash is XORed in, so order does not matter: {F, G} and {G,
                // F, F} both give hF ^ hG. Custom metadata is not hashed, so items that differ
                // only there share a hash.
                foreach (CustomField customField in obj.CustomFields.Distinct(customFieldComparer))
                {
                    customFieldsHash ^= customFieldComparer.GetHashCode(customField);
                }

                hashCode = hashCode * 16777619 ^ customFieldsHash;
            }

            return hashCode;
        }

        return 0;
    }
}

/// <summary>
/// The repository comparison typed for one item type, so that LINQ set operations keep that type.
/// </summary>
public class Repository_Data_Comparer<T> : Repository_Data_Comparer, IEqualityComparer<T> where T : IRepositoryItem
{
    public Repository_Data_Comparer(bool includeArtifactRenaming) : base(includeArtifactRenaming)
    {
    }

    /// <summary>
    /// T converts to IRepositoryItem, so this forwards to the untyped comparison above and lets
    /// Except or Distinct on a list of T use it directly.
    /// </summary>
    public bool Equals(T x, T y) => base.Equals(x, y);

    public int GetHashCode(T obj) => base.GetHashCode(obj);
}
