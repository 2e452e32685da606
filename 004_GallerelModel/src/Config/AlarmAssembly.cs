using System.ComponentModel.DataAnnotations;

namespace Gallerel.Model.Config;

/// <summary>
/// The Assembly where Alarm is supported as a Plugin
/// </summary>
[Serializable]
public class AlarmAssembly
{
	/// <summary>
	/// Gets or sets the plugin GUID.
	/// </summary>
	/// <value>
	/// The plugin GUID.
	/// </value>
	[Required]
	public Guid PluginGUID { get; set; }
	/// <summary>
	/// Gets or sets the version.
	/// </summary>
	/// <value>
	/// The version.
	/// </value>
	public string Version { get; set; }
}
