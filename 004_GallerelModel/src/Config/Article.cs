using System.ComponentModel.DataAnnotations;

using Newtonsoft.Json;

using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;
using Gallerel.Model.Helpers;
using Gallerel.Model.Log.Interfaces;
using Gallerel.Model.Log.Types;

namespace Gallerel.Model.Config;

/// <summary>
/// Article is made from two properties Title and Content
/// </summary>
[Serializable]
public class Article : ConfigActiveDeletedItem, ICustomMetaDataItem
{

	/// <summary>
	/// GetItemId
	/// </summary>
	/// <returns></returns>
	public override int? GetItemId() => ArticleId;

	/// <summary>
	/// Gets or sets the article id.
	/// </summary>
	/// <value>
	/// The article id.
	/// </value>
	public int? ArticleId { get; set; }
	/// <summary>
	/// Gets or sets the title of the Article.
	/// </summary>
	/// <value>
	/// The title of the Article.
	/// </value>
	[Required]
	[StringLength(256)]
	public string Title { get; set; }
	/// <summary>
	/// Gets or sets the content.
	/// </summary>
	/// <value>
	/// In MarkDown format
	/// </value>
	public string Content { get; set; }
	/// <summary>
	/// Gets or sets the StartDate.
	/// </summary>
	/// <value>
	/// The StartDate.
	/// </value>
	public DateTime? StartDate { get; set; }
	/// <summary>
	/// Gets or sets the EndDate.
	/// </summary>
	/// <value>
	/// The EndDate.
	/// </value>
	public DateTime? EndDate { get; set; }
	/// <summary>
	/// Gets or sets the ReviewDate.
	/// </summary>
	/// <value>
	/// The ReviewDate.
	/// </value>
	public DateTime? ReviewDate { get; set; }
	/// <summary>
	/// Gets or sets the ArticleTags.
	/// </summary>
	/// <value>
	/// The Tags.
	/// </value>
	public List<ArticleTag> ArticleTags { get; set; }
	/// <summary>
	/// Gets or sets the Resources.
	/// </summary>
	/// <value>
	/// The Resources.
	/// </value>
	public List<Resource> Resources { get; set; }
	/// <summary>
	/// Gets or sets the Applications.
	/// </summary>
	/// <value>
	/// The Applications.
	/// </value>
	public List<Application> Applications { get; set; }

	/// <summary>
	/// Gets or sets the Categories.
	/// </summary>
	/// <value>
	/// The Categories.
	/// </value>
	public List<Category> Categories { get; set; }

	/// <summary>
	/// How the Content is written.
	/// </summary>
	public ArticleContentType ContentType { get; set; }
	/// <summary>
	/// Gets or sets the IsRelatedByResource.
	/// </summary>
	/// <value>
	/// The IsRelatedByResource.
	/// </value>
	public bool? IsRelatedByResource { get; set; }
	/// <summary>
	/// Gets or sets the IsRelatedByCategory.
	/// </summary>
	/// <value>
	/// The IsRelatedByCategory.
	/// </value>
	public bool? IsRelatedByCategory { get; set; }
	/// <summary>
	/// Gets or sets the IsRelatedByApplication.
	/// </summary>
	/// <value>
	/// The IsRelatedByApplication.
	/// </value>
	public bool? IsRelatedByApplication { get; set; }
	public List<CustomMetaData> CustomMetaDatas { get; set; }
	/// <summary>
	/// Returns the Item´s repository item type
	/// </summary>
	/// <returns>The Item type <see cref="ConfigItemTypes"/></returns>         
	public override ConfigItemTypes GetConfigItemType() => ConfigItemTypes.Article;

	public CustomMetaDataRepositoryTypes GetCustomMetaDataRepositoryType() => CustomMetaDataRepositoryTypes.Article;
}
