using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;
using IBSS.Libraries.DAL.Config.ArticleTags;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The tags that articles carry.
    /// </summary>
    public class ArticleTagManager : ConfigItemManager<ArticleTag>
    {
        public ArticleTagManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "ArticleTag";

        protected override string IdColumn => "ArticleTagId";

        protected override string[] FilterColumns => new[] { "Name" };

        protected override string[] OrderColumns => new[] { "Name" };

        /// <summary>
        /// The number of tags the search finds (whether uses are included changes nothing here).
        /// </summary>
        public int CountSearch(string filter, bool includeDeleted, bool includeUses) => CountItems(includeDeleted, filter);

        public List<ArticleTag> Search(int numberOfItems, int page, string filter, string orderBy, bool includeDeleted) =>
            GetItems(includeDeleted, numberOfItems, page, filter, orderBy);

        /// <summary>
        /// As Search, with the articles that use each found tag (by tag id; a tag nobody uses has no entry).
        /// </summary>
        public List<ArticleTag> Search(out Dictionary<int, List<ArticleTagUsage>> tagUsage, int numberOfItems, int page, string filter, string orderBy, bool includeDeleted)
        {
            var tags = Search(numberOfItems, page, filter, orderBy, includeDeleted);
            var ids = tags.Select(t => t.ArticleTagId).ToList();

            using (var connection = Open())
            {
                tagUsage = connection.Query<(int ArticleTagId, int ArticleId, string Title)>(
                        "SELECT l.ArticleTagId, a.ArticleId, a.Title FROM ArticleTagInArticle l JOIN Article a ON a.ArticleId = l.ArticleId WHERE l.ArticleTagId IN @ids AND a.IsDeleted = 0 ORDER BY a.Title",
                        new { ids })
                    .GroupBy(u => u.ArticleTagId)
                    .ToDictionary(g => g.Key, g => g.Select(u => new ArticleTagUsage { ArticleId = u.ArticleId, Title = u.Title }).ToList());
            }

            return tags;
        }

        /// <summary>
        /// Removes the tag from every article and deletes it for good.
        /// </summary>
        public void HardDelete(int id, Guid correlationId)
        {
            using (var connection = Open())
                connection.Execute("DELETE FROM ArticleTagInArticle WHERE ArticleTagId = @id; DELETE FROM ArticleTag WHERE ArticleTagId = @id;", new { id });
        }

        /// <summary>
        /// Removes the tag from every article; the tag itself stays.
        /// </summary>
        public void Clear(int id, Guid correlationId)
        {
            using (var connection = Open())
                connection.Execute("DELETE FROM ArticleTagInArticle WHERE ArticleTagId = @id", new { id });
        }
    }
}
