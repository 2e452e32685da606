/*
 * Matches a custom field as it appears on an item. The inherited unique-name comparison must pass,
 * and the two CustomValues collections must contain the same set of Value strings, compared
 * case-sensitively through CustomValue_SelectedValue_Comparer. Descriptions, flags and files are
 * ignored. GetHashCode starts from the base hash and adds the sum of the distinct values' hashes,
 * so order and repeats make no difference.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Model.Config.Comparers;

public class CustomField_InItem_Comparer : Standard_UniqueName_Comparer<Model.Config.CustomField>, IEqualityComparer<Model.Config.CustomField>
{
    public virtual bool Equals(Model.Config.CustomField x, Model.Config.CustomField y)
    {
        if (!base.Equals(x, y))
            return false;

        var customValueComparer = new Model.Config.Comparers.CustomValue_SelectedValue_Comparer();

        // For example, values [Red, Blue, Red] and [Blue, Red] leave both differences empty and
        // count as equal.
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

            // Hash the content of each collection
            var customValueComparer = new Model.Config.Comparers.CustomValue_SelectedValue_Comparer();
            // Distinct values are summed, so order and duplicates do not change the hash.
            var valuesHash = 0;
            foreach (var item in obj.CustomValues.Distinct(customValueComparer))
            {
                valuesHash += customValueComparer.GetHashCode(item);
            }
            hash = (hash * prime) ^ valuesHash;

            return hash;
        }

    }
}
