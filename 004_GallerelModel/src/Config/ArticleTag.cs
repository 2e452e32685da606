using System.ComponentModel.DataAnnotations;

using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config;

/// <summary>
/// Represents a tag that can be associated with an article.
/// </summary>
[Serializable]
public class ArticleTag : ConfigActiveDeletedItem
{
	/// <summary>
	/// Gets or sets the ArticleTagId
	/// </summary>
	/// <value>
	/// The ArticleTagId
	/// </value>
	public int? ArticleTagId { get; set; }

	/// <summary>
	/// Gets or sets the Name.
	/// </summary>
	/// <value>
	/// The Name.
	/// </value>
	[Required]
	public string Name { get; set; }

	/// <summary>
	/// Always returns the ArticleTagId value of the object
	/// </summary>
	/// <returns></returns>
	public override int? GetItemId() => ArticleTagId;

	/// <summary>
	/// Returns the Item´s repository item type
	/// </summary>
	/// <returns></returns>
	public override ConfigItemTypes GetConfigItemType() => ConfigItemTypes.ArticleTag;
}
