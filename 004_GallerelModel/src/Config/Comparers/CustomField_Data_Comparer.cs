/*
 * Compares custom field definitions. After the inherited standard checks, the SingleValue flag and
 * the value type id must match. Type ids above 99 also require non-null, equal PluginGUID values.
 * The CustomValues collections must hold the same set under CustomValue_Data_Comparer with its
 * type-aware mode on. GetHashCode mirrors this: it hashes PluginGUID in place of the type id above
 * 99 and XORs the hashes of the distinct values.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Model.Config.Comparers;

public class CustomField_Data_Comparer : Standard_Data_Comparer<Model.Config.CustomField>, IEqualityComparer<Model.Config.CustomField>
{
    public bool Equals(Model.Config.CustomField x, Model.Config.CustomField y)
    {
        if (!base.Equals(x, y))
            return false;

        if (x.SingleValue != y.SingleValue)
            return false;

        if (x.ValueType.CustomFieldTypeId != y.ValueType.CustomFieldTypeId)
            return false;

        // The type ids already match here, so testing either side selects the same branch. A null
        // PluginGUID on either side fails the comparison, even when both are null.
        if (x.ValueType.CustomFieldTypeId > 99 || y.ValueType.CustomFieldTypeId > 99)
        {
            if (x.ValueType.PluginGUID == null)
                return false;

            if (y.ValueType.PluginGUID == null)
                return false;

            if (x.ValueType.PluginGUID != y.ValueType.PluginGUID)
                return false;
        }

        var customValueComparer = new Model.Config.Comparers.CustomValue_Data_Comparer(true);

        // Except in both directions checks set equality. With the type-aware comparer, file
        // content counts only for values whose type id is 2.
        var elementsInFirstButMissingInSecond = x.CustomValues.Except(y.CustomValues, customValueComparer);
        var elementsInSecondButMissingInFirst = y.CustomValues.Except(x.CustomValues, customValueComparer);

        if (elementsInFirstButMissingInSecond.Count() > 0 || elementsInSecondButMissingInFirst.Count() > 0)
        {
            return false;
        }

        return true;
    }

    public int GetHashCode(CustomField obj)
    {
        if (obj == null)
            return 0;

        const int prime = 16777619;
        unchecked
        {
            var hash = base.GetHashCode(obj);

            hash = (hash * prime) ^ obj.SingleValue.GetHashCode();

            if (obj.ValueType.CustomFieldTypeId > 99)
            {
                hash = (hash * prime) ^ obj.ValueType.PluginGUID.GetHashCode();
            }
            else
            {
                hash = (hash * prime) ^ obj.ValueType.CustomFieldTypeId.GetHashCode();
            }

            // Hash the content of each collection
            var customValueComparer = new Model.Config.Comparers.CustomValue_Data_Comparer(true);
            // Values are combined as a set, so order and duplicates do not change the hash.
            var setHash = 0;
            foreach (var item in obj.CustomValues.Distinct(customValueComparer))
            {
                setHash ^= customValueComparer.GetHashCode(item);
            }
            hash = (hash * prime) ^ setHash;

            return hash;
        }

    }
}
