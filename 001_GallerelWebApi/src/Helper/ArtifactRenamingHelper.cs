/*
 * Looks up the artifact-renaming text configured for a search field or for a repository item.
 */
using System.Collections.Generic;
using System.Linq;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Interfaces;

namespace Gallerel.WebApi.Helper
{
    /// <summary>
    /// Helpers for Artifact Renaming
    /// </summary>
    internal static class ArtifactRenamingHelper
    {
        /// <summary>
        /// Artifact Renaming - Converts System Identifier in Name
        /// </summary>
        /// <param name="searchField"></param>
        /// <param name="artifactRenamingSearchFields"></param>
        /// <returns></returns>
        internal static string ArtifactRenaming_SearchField(SearchField searchField, List<SearchField> artifactRenamingSearchFields)
        {
            // Matches only by SearchFieldId, and the first match in the list wins.
            var foundSearchField = artifactRenamingSearchFields.Where(arsf => arsf.SearchFieldId == searchField.SearchFieldId).FirstOrDefault();

            if (foundSearchField != null)
            {
                return foundSearchField.ArtifactRenaming;
            }

            // No match gives null here, while ArtifactRenaming_Repository below gives an empty
            // string for a null item, so callers must handle both.
            return null;
        }

        internal static string ArtifactRenaming_Repository(IRepositoryItem repositoryItem)
        {
            if (repositoryItem != null)
            {
                return repositoryItem.ArtifactRenaming;
            }

            return string.Empty;
        }
    }
}
