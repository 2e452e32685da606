using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

using Gallerel.Model.Config.Comparers;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;
using Gallerel.Model.Validation;

namespace Gallerel.Model.Config;


/// <summary>
/// Represents a value of a custom field.
/// </summary>
[Serializable]
public class CustomValue : ConfigActiveDeletedItem
{
	/// <summary>
	/// Gets or sets the CustomValueId.
	/// </summary>
	/// <value>
	/// The CustomValueId.
	/// </value>
	public int? CustomValueId { get; set; }
	/// <summary>
	/// Gets or sets the name of the custom value.
	/// </summary>
	/// <value>
	/// The name of the custom value.
	/// </value>
	[Required]
	public string Value { get; set; }
	/// <summary>
	/// Gets or sets the description of the custom value.
	/// </summary>
	/// <value>
	/// The description of the custom value.
	/// </value>
	public string Description { get; set; }
	/// <summary>
	/// Gets or sets the web site for this custom value.
	/// </summary>
	/// <value>
	/// The web site.
	/// </value>
	[Display(Name = "Web Site")]
	[StringLength(1024)]
	public string WebSite { get; set; }

	/// <summary>
	/// Gets or sets the file in base 64
	/// </summary>
	/// <value>
	/// The file.
	/// </value>
	[RequiredIf("FileChanged")]
	public string FileBase64 { get; set; }

	/// <summary>
	/// Content type for file
	/// </summary>
	public string ContentType { get; set; }

	/// <summary>
	/// Gets or sets the file.
	/// </summary>
	/// <value>
	/// The file.
	/// </value>
	public byte[] File { get; set; }
	/// <summary>
	/// Gets or sets a value indicating whether [file changed].
	/// </summary>
	/// <value>
	/// true if [file changed]l; otherwise, false.
	/// </value>
	public bool FileChanged { get; set; }

	/// <summary>
	/// Gets or sets the custom value type.
	/// </summary>
	/// <value>
	/// The type of the custom value.
	/// </value>
	public CustomFieldType ValueType { get; set; }
	/// <summary>
	/// Gets or sets the size.
	/// </summary>
	/// <value>
	/// The size.
	/// </value>
	[DefaultValue((string)null)]
	public int? Size { get; set; }

	/// <summary>
	/// Always return the ID value of the <see cref="Gallerel.Model.Config.Interfaces.ConfigItem"/>
	/// </summary>
	/// <returns></returns>
	public override int? GetItemId() => CustomValueId;

	/// <summary>
	/// Returns the Item´s repository item type
	/// </summary>
	/// <returns>The Item type <see cref="ConfigItemTypes"/></returns>
	public override ConfigItemTypes GetConfigItemType() => ConfigItemTypes.CustomValue;
}

/// <summary>
/// Helpers for custom values that hold files.
/// </summary>
public static class CustomValueExtention
{
	/// <summary>
	/// The check is an exact match against lowercase MIME types, so parameters such as "; charset"
	/// make it fail.
	/// </summary>
	public static List<string> imageContentTypes = new() { "image/png", "image/jpeg", "image/gif", "image/bmp" };

	/// <summary>
	/// Determines whether [is content type web safe image] [the specified custom value].
	/// </summary>
	/// <param name="customValue">The custom value.</param>
	/// <returns>
	///   <c>true</c> if [is content type web safe image] [the specified custom value]; otherwise, <c>false</c>.
	/// </returns>
	public static bool IsContentTypeWebSafeImage(this CustomValue customValue) => imageContentTypes.Contains(customValue.ContentType?.ToLower());
}
