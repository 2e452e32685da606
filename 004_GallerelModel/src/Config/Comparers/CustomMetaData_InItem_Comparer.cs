/*
 * Matches custom metadata as carried by an item. The inherited unique-name comparison must pass,
 * and the CustomValues collections must contain the same set of Value strings under
 * CustomValue_SelectedValue_Comparer; every other value field is ignored. GetHashCode XORs each
 * distinct value's hash, multiplied by the prime, into the base hash.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Model.Config.Comparers;

public class CustomMetaData_InItem_Comparer : Standard_UniqueName_Comparer<Model.Config.CustomMetaData>, IEqualityComparer<Model.Config.CustomMetaData>
{
    public virtual bool Equals(Model.Config.CustomMetaData x, Model.Config.CustomMetaData y)
    {
        if (!base.Equals(x, y))
            return false;

        var customValueComparer = new Model.Config.Comparers.CustomValue_SelectedValue_Comparer();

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

            // Hash the content of each collection
            var customValueComparer = new Model.Config.Comparers.CustomValue_SelectedValue_Comparer();
            // Distinct values are folded order-independently, so reordered or repeated but equal
            // metadata hashes the same.
            foreach (var item in obj.CustomValues.Distinct(customValueComparer))
            {
                // Because XOR is commutative, values X and Y give base ^ hX*p ^ hY*p in either
                // order. A repeated value would cancel itself out, which the Distinct call keeps
                // from happening.
                hash ^= customValueComparer.GetHashCode(item) * prime;
            }

            return hash;
        }

    }
}
