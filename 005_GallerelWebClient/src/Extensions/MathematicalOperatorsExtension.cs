/*
 * Keeps only the mathematical operators whose SearchFieldDataTypeId equals the given data type's
 * id, and filters lazily as the result is enumerated.
 */
using Gallerel.Model.Config;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.WebClient.Extensions
{
    public static class MathematicalOperatorsExtension
    {
        public static IEnumerable<MathematicalOperator> FilterByType(this IEnumerable<MathematicalOperator> filter, SearchFieldDataType type)
        {
            return filter.Where(m => m.SearchFieldDataTypeId == type.SearchFieldDataTypeId);
        }
    }
}
