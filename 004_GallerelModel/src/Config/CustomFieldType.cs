using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using Newtonsoft.Json;
using System;

namespace Gallerel.Model.Config;


/// <summary>
/// Represents a type of custom field.
/// </summary>
[Serializable]
public class CustomFieldType
{
	/// <summary>
	/// Id of the built-in type whose values keep a file.
	/// </summary>
	public const int EmbeddedFile = 1;

	/// <summary>
	/// Gets or sets the CustomFieldTypeId.
	/// </summary>
	/// <value>
	/// The CustomFieldTypeId.
	/// </value>
	public int? CustomFieldTypeId { get; set; }
	/// <summary>
	/// Gets or sets the Plugin GUID.
	/// </summary>
	/// <value>
	/// The Plugin GUID.
	/// </value>
	[Required]
	public Nullable<Guid> PluginGUID { get; set; }
	/// <summary>
	/// Gets or sets the name of the custom field type.
	/// </summary>
	/// <value>
	/// The name of the custom field type.
	/// </value>
	[Required]
	[StringLength(255)]
	public string Name { get; set; }
	/// <summary>
	/// Gets or sets the description of the custom field type.
	/// </summary>
	/// <value>
	/// The description of the custom field type.
	/// </value>
	public string Description { get; set; }

	/// <summary>
	/// Gets or sets the web site for this custom field type.
	/// </summary>
	/// <value>
	/// The web site.
	/// </value>
	[Display(Name = "Web Site")]
	[StringLength(1024)]
	public string WebSite { get; set; }

	/// <summary>
	/// Gets or sets the settings.
	/// </summary>
	/// <value>
	/// Setting in JSON format.
	/// </value>
	public string Settings { get; set; }


	/// <summary>
	/// Gets or sets the settings schema.
	/// </summary>
	/// <value>
	/// The settings schema.
	/// </value>
	[IgnoreDataMember]
	public string SettingsSchema { get; set; }

	/// <summary>
	/// Gets or sets the version.
	/// </summary>
	/// <value>
	/// The version.
	/// </value>
	public string Version { get; set; }


	/// <summary>
	/// Gets or sets a value indicating whether this instance is deleted.
	/// </summary>
	/// <value>
	///   <c>true</c> if this instance is deleted; otherwise, <c>false</c>.
	/// </value>
	[DefaultValue(false)]
	public bool IsDeleted { get; set; } = false;


	/// <summary>
	/// Gets or sets the created by.
	/// </summary>
	/// <value>
	/// The created by.
	/// </value>
	public string CreatedBy { get; set; }
	/// <summary>
	/// Gets or sets the create date.
	/// </summary>
	/// <value>
	/// The create date.
	/// </value>
	public DateTime Created { get; set; }
	/// <summary>
	/// Gets or sets the changed by.
	/// </summary>
	/// <value>
	/// The changed by.
	/// </value>
	public string ChangedBy { get; set; }
	/// <summary>
	/// Gets or sets the changed date.
	/// </summary>
	/// <value>
	/// The changed date.
	/// </value>
	public DateTime Changed { get; set; }
}
