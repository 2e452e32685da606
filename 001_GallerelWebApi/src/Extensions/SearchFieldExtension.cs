/*
 * Maps a saved search field configuration onto a Filter.
 */
using Gallerel.Model.Config;

namespace Gallerel.WebApi.Extensions
{
    internal static class SearchFieldExtension
    {
        internal static Filter ToFilter(this SearchFieldConfiguration searchField)
        {
            // OperatorId becomes the mathematical operator and GroupOperatorId the logical one.
            // SearchField must be non-null for its id to be read.
            return new Filter
            {
                MathematicalOperatorId = searchField.OperatorId,
                LogicalOperatorId = searchField.GroupOperatorId,
                Value = searchField.SearchValue,
                SearchFieldId = searchField.SearchField.SearchFieldId
            };
        }
    }
}
