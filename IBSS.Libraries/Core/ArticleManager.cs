/*
 * Keeps article rows through the shared config item base, together with their many-to-many links
 * to tags, resources, categories and applications, each held in a {Table}InArticle table, and
 * their custom metadata held by CustomMetaDataManager. Loading fills every link list of each
 * article, and saving replaces each list that is given. The OfResource condition ties an article
 * to a resource directly or through the resource's category or application; both the listing by
 * resource and the single check use it.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The articles (knowledge about resources): their tags, the resources, categories and
    /// applications they are about, and their custom metadata.
    /// </summary>
    public class ArticleManager : ConfigItemManager<Article>
    {
        internal const string OfResource = "(ArticleId IN (SELECT ArticleId FROM ResourceInArticle WHERE ResourceId = @resourceId)" +
            " OR ArticleId IN (SELECT l.ArticleId FROM CategoryInArticle l JOIN Resource r ON r.CategoryId = l.CategoryId WHERE r.ResourceId = @resourceId)" +
            " OR ArticleId IN (SELECT l.ArticleId FROM ApplicationInArticle l JOIN Resource r ON r.ApplicationId = l.ApplicationId WHERE r.ResourceId = @resourceId))";

        public ArticleManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "Article";

        protected override string IdColumn => "ArticleId";

        protected override string NameColumn => "Title";

        protected override string[] FilterColumns => new[] { "Title", "Content" };

        protected override string[] OrderColumns => new[] { "Title", "StartDate", "EndDate", "ReviewDate" };

        public int CountAll(bool includeDeleted, string filter) => CountItems(includeDeleted, filter);

        public List<Article> GetAll(bool includeDeleted, int numberOfItems, int page, string filter, string orderBy) => GetItems(includeDeleted, numberOfItems, page, filter, orderBy);

        /// <summary>
        /// The articles about the resource, its category or its application, each saying which of
        /// them it is about.
        /// </summary>
        public List<Article> GetAllByResourceId(int resourceId)
        {
            // The flags set below read the Resources, Categories and Applications lists, which
            // Fill sets from the link tables.
            var articles = GetItems(false, -1, -1, null, null, new List<string> { OfResource }, new DynamicParameters(new { resourceId }));
            using (var connection = Open())
            {
                // A missing resource gives a tuple of two nulls, so the category and application
                // flags then compare linked ids with null.
                var resource = connection.QueryFirstOrDefault<(int? CategoryId, int? ApplicationId)>("SELECT CategoryId, ApplicationId FROM Resource WHERE ResourceId = @resourceId", new { resourceId });
                foreach (var article in articles)
                {
                    // An article can match in more than one way, so several of the three flags may
                    // be true at once.
                    article.IsRelatedByResource = article.Resources.Any(r => r.ResourceId == resourceId);
                    article.IsRelatedByCategory = article.Categories.Any(c => c.CategoryId == resource.CategoryId);
                    article.IsRelatedByApplication = article.Applications.Any(a => a.ApplicationId == resource.ApplicationId);
                }
            }

            return articles;
        }

        /// <summary>
        /// True when the article is about the resource, its category or its application.
        /// </summary>
        public bool IsAboutResource(int articleId, int resourceId)
        {
            // OfResource is spliced into the SQL text, and its @resourceId is filled from the
            // anonymous parameters together with @articleId.
            using (var connection = Open())
                return connection.ExecuteScalar<int>($"SELECT COUNT(*) FROM Article WHERE ArticleId = @articleId AND {OfResource}", new { articleId, resourceId }) > 0;
        }

        protected override void Fill(IDbConnection connection, List<Article> items)
        {
            foreach (var article in items)
            {
                var id = new { id = article.ArticleId };
                // Builds the join from the table name alone, e.g. "Category" gives [Category] i
                // JOIN CategoryInArticle l ON l.CategoryId = i.CategoryId, ordered by the item's
                // Name.
                List<T> Linked<T>(string table, string columns) => connection.Query<T>(
                    $"SELECT {columns} FROM [{table}] i JOIN {table}InArticle l ON l.{table}Id = i.{table}Id WHERE l.ArticleId = @id ORDER BY i.Name", id).ToList();

                article.ArticleTags = Linked<ArticleTag>("ArticleTag", "i.*");
                // Only four columns are read, so the other Resource properties stay at their
                // defaults.
                article.Resources = Linked<Resource>("Resource", "i.ResourceId, i.Name, i.Description, i.StatusCode");
                article.Categories = Linked<Category>("Category", "i.*");
                article.Applications = Linked<Application>("Application", "i.*");
                // The article must carry an id, since its Value is read.
                article.CustomMetaDatas = CustomMetaDataManager.ForItem(connection, CustomMetaDataRepositoryTypes.Article, article.ArticleId.Value);
            }
        }

        /// <summary>
        /// Replaces the tags, resources, categories, applications and custom metadata values the
        /// article carries (a null list keeps the stored one).
        /// </summary>
        protected override void SaveLinks(IDbConnection connection, Article item, int id)
        {
            // A null list keeps the stored links. Otherwise the links are deleted and then
            // inserted, so the list becomes the whole link set; null ids are dropped and repeats
            // collapse, e.g. resource ids 7, null, 7 store one row.
            void Link<T>(string table, IEnumerable<T> items, System.Func<T, int?> itemId)
            {
                if (items == null)
                    return;
                connection.Execute($"DELETE FROM {table}InArticle WHERE ArticleId = @id", new { id });
                connection.Execute($"INSERT INTO {table}InArticle (ArticleId, {table}Id) VALUES (@id, @itemId)",
                    items.Select(itemId).Where(i => i.HasValue).Distinct().Select(i => new { id, itemId = i.Value }));
            }

            Link("ArticleTag", item.ArticleTags, t => t.ArticleTagId);
            Link("Resource", item.Resources, r => r.ResourceId);
            Link("Category", item.Categories, c => c.CategoryId);
            Link("Application", item.Applications, a => a.ApplicationId);

            // Only a non-null metadata list is handed on to be saved.
            if (item.CustomMetaDatas != null)
                CustomMetaDataManager.SaveForItem(connection, CustomMetaDataRepositoryTypes.Article, id, item.CustomMetaDatas);
        }
    }
}
