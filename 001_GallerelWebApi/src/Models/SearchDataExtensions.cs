using Gallerel.Model.Config;
using Gallerel.Model.Config.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.WebApi.Models
{
    /// <summary>
    /// A helper class for objects to SearchData class.
    /// </summary>
    internal static class SearchDataExtensions
    {
        /// <summary>
        /// Copy list of items to SearchData.
        /// </summary>
        /// <param name="searchData">Search data to copy objects to.</param>
        /// <param name="view">View to copy objects from.</param>
        internal static void CopyRepository(this SearchData searchData, LogView view)
        {
            searchData.Integrations = view.Integrations.Where(i => !i.IsDeleted).ToList();
            // Every list keeps only entries not flagged IsDeleted, so deleted items never reach
            // search data.
            searchData.Systems = view.Systems.Where(i => !i.IsDeleted).ToList();
            searchData.Services = view.Services.Where(i => !i.IsDeleted).ToList();
            searchData.EndPoints = view.EndPoints.Where(i => !i.IsDeleted).ToList();
            searchData.MessageTypes = view.MessageTypes.Where(i => !i.IsDeleted).ToList();
            searchData.LogAgents = view.LogAgents.Where(i => !i.IsDeleted).ToList();
        }

        /// <summary>
        /// Helper method for remove empty search fields.
        /// </summary>
        /// <param name="searchData">Object to remove empty search fields from.</param>
        internal static void ClearEmptySearchFields(this SearchData searchData)
        {
            // Keeps every field whose SearchValue is neither the literal two-quote string "''" nor
            // an empty string. ToList builds a new list that replaces the old one.
            IEnumerable<SearchFieldConfiguration> searchFields = searchData.SearchFields.ToList().Where(s =>
                s.SearchValue != "''" && s.SearchValue != string.Empty);

            searchData.SearchFields = searchFields.ToList();
        }
    }
}
