/*
 * Compares custom metadata definitions. Two nulls are equal outright. Otherwise the inherited
 * standard checks must pass, DataType and RepositoryTypes must match, and the CustomValues
 * collections must form the same set under CustomValue_Data_Comparer with its type-aware mode off,
 * so every value's FileBase64 is compared regardless of type. GetHashCode combines the base hash,
 * both fields and the sum of the distinct value hashes.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Model.Config.Comparers;

public class CustomMetaData_Data_Comparer : Standard_Data_Comparer<Model.Config.CustomMetaData>, IEqualityComparer<Model.Config.CustomMetaData>
{
    public bool Equals(Model.Config.CustomMetaData x, Model.Config.CustomMetaData y)
    {
        // This check runs before the base call, so two null items match without relying on the
        // base comparison.
        if (x == null && y == null)
            return true;

        if (!base.Equals(x, y))
            return false;

        if (x.DataType != y.DataType)
            return false;

        if (x.RepositoryTypes != y.RepositoryTypes)
            return false;

        var customValueComparer = new Model.Config.Comparers.CustomValue_Data_Comparer(false);

        // Except in both directions tests set equality, so [a, b, a] and [b, a] match.
        var elementsInFirstButMissingInSecond = x.CustomValues.Except(y.CustomValues, customValueComparer);
        var elementsInSecondButMissingInFirst = y.CustomValues.Except(x.CustomValues, customValueComparer);

        if (elementsInFirstButMissingInSecond.Count() > 0 || elementsInSecondButMissingInFirst.Count() > 0)
        {
            return false;
        }

        return true;
    }

    public int GetHashCode(CustomMetaData obj)
    {
        if (obj == null)
            return 0;

        const int prime = 16777619;
        unchecked
        {
            var hash = base.GetHashCode(obj);

            hash = (hash * prime) ^ obj.RepositoryTypes.GetHashCode();
            hash = (hash * prime) ^ obj.DataType.GetHashCode();

            // Hash the content of each collection
            var customValueComparer = new Model.Config.Comparers.CustomValue_Data_Comparer(false);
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
