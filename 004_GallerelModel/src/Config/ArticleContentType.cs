namespace Gallerel.Model.Config;

/// <summary>
/// How an article's content is written: Markdown (the default) or HTML.
/// </summary>
public enum ArticleContentType
{
    Markdown = 0,
    Html = 1
}
