namespace IBSS.Libraries.DAL.Config.ArticleTags
{
    /// <summary>
    /// An article that uses a tag.
    /// </summary>
    public class ArticleTagUsage
    {
        public int ArticleId { get; set; }

        public string Title { get; set; }
    }
}
