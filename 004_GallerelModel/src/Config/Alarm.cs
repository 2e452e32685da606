using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using Newtonsoft.Json;

using Gallerel.Model.Config.Comparers;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config;


/// <summary>
/// Alarm definition: the plugin assembly, settings with their schema, trigger type and optional
/// recurrence. Assembly is created in the constructor so it is never null on a new instance.
/// </summary>
[Serializable]
public class Alarm : ConfigDeletedItem
{
	/// <summary>
	/// Initializes a new instance of the <see cref="Alarm"/> class.
	/// </summary>
	public Alarm() => Assembly = new AlarmAssembly();

	/// <summary>
	/// Gets or sets the alarm id.
	/// </summary>
	/// <value>
	/// The alarm id.
	/// </value>
	public int? AlarmId { get; set; }
	/// <summary>
	/// Gets or sets the assembly.
	/// </summary>
	/// <value>
	/// The assembly.
	/// </value>
	[Required]
	public AlarmAssembly Assembly { get; set; }
	/// <summary>
	/// Gets or sets the name of the alarm.
	/// </summary>
	/// <value>
	/// The name of the alarm.
	/// </value>
	[Required]
	[StringLength(256)]
	public string Name { get; set; }
	/// <summary>
	/// Gets or sets the description of the alarm.
	/// </summary>
	/// <value>
	/// The description of the alarm.
	/// </value>
	public string Description { get; set; }
	/// <summary>
	/// Gets or sets the web site for this alarm.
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
	/// The settings.
	/// </value>
	public string Settings { get; set; }
	/// <summary>
	/// Gets or sets the settings schema.
	/// </summary>
	/// <value>
	/// The settings schema.
	/// </value>
	[JsonIgnore]
	[IgnoreDataMember]
	public string SettingsSchema { get; set; }
	/// <summary>
	/// Gets or sets a value indicating whether [using stylesheet].
	/// </summary>
	/// <value>
	///   <c>true</c> if [using stylesheet]; otherwise, <c>false</c>.
	/// </value>
	public bool UsingStylesheet { get; set; }

	/// <summary>
	/// Gets or sets the stylesheet.
	/// </summary>
	/// <value>
	/// The stylesheet.
	/// </value>
	public Stylesheet Stylesheet { get; set; }

	/// <summary>
	/// Gets or sets the alarm trigger type.
	/// </summary>
	/// <value>
	/// The alarm trigger type.
	/// </value>
	public AlarmTriggerTypes AlarmTriggerType { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether [allow recurrence].
	/// </summary>
	/// <value>
	///   <c>true</c> if [allow recurrence]; otherwise, <c>false</c>.
	/// </value>
	public bool AllowRecurrence { get; set; }

	/// <summary>
	/// Gets or sets the recurrence.
	/// </summary>
	/// <value>
	/// The recurrence.
	/// </value>
	public AlarmRecurrence Recurrence { get; set; }

	/// <summary>
	/// Gets or sets the alarm specific options.
	/// </summary>
	/// <value>
	/// The specific options.
	/// </value>
	public string SpecificOptions { get; set; }
	/// <summary>
	/// Gets or sets the alarm specific options schema.
	/// </summary>
	/// <value>
	/// The specific schema.
	/// </value>
	public string SpecificOptionsSchema { get; set; }

	/// <summary>
	/// Gets or sets the specific stylesheet.
	/// </summary>
	/// <value>
	/// The specific stylesheet.
	/// </value>
	public Stylesheet SpecificStylesheet { get; set; }

	/// <summary>
	/// Gets or sets the specific stylesheet identifier.
	/// </summary>
	/// <value>
	/// The specific stylesheet identifier.
	/// </value>
	public int? SpecificStylesheetId { get; set; }

	/// <summary>
	/// Returns the Item´s repository item type
	/// </summary>
	/// <returns>The Item type <see cref="ConfigItemTypes"/></returns>
	public override ConfigItemTypes GetConfigItemType() => ConfigItemTypes.Alarm;
	/// <summary>
	/// Always return the ID value of the <see cref="Gallerel.Model.Config.Interfaces.ConfigItem"/>
	/// </summary>
	/// <returns></returns>
	public override int? GetItemId() => AlarmId;
}
