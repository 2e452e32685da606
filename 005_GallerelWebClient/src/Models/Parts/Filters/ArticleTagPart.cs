/*
 * Select-director filter part whose property name is articleTag, or articleTags when multiple.
 */
using System.Web;
using DotLiquid;
using Gallerel.WebClient.Models.Parts.Filters.Base;

namespace Gallerel.WebClient.Models.Parts.Filters
{
    public class ArticleTagPart : SelectDirectorPart
    {
        public ArticleTagPart() : base("articleTag")
        {

        }
    }
}
