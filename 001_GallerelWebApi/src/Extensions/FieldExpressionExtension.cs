/*
 * Removes every pair of single quotes from each expression's Value, in place.
 */
using System.Collections.Generic;
using Gallerel.Model.Config;

namespace Gallerel.WebApi.Extensions
{
    internal static class FieldExpressionExtension
    {
        internal static List<FieldExpression> CleanEmptyFields(this List<FieldExpression> fieldExpression)
        {
            // Example: "name = ''" becomes "name = ". Each Value must be non-null. The same list
            // is returned for chaining.
            fieldExpression.ForEach(e => { e.Value = e.Value.Replace("''", string.Empty); });
            return fieldExpression;
        }
    }
}
