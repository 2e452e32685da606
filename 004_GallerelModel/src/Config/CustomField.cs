using System.ComponentModel;

using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config;

/// <summary>
/// Represents a custom field for a <see cref="CustomValue"/>.
/// </summary>
[Serializable]
public class CustomField : StandardItem
{
	/// <summary>
	/// Gets or sets the CustomFieldId.
	/// </summary>
	/// <value>
	/// The CustomFieldId.
	/// </value>
	public int? CustomFieldId { get; set; }
	/// <summary>
	/// Gets or sets the custom field value type.
	/// </summary>
	/// <value>
	/// The custom field value type.
	/// </value>
	public CustomFieldType ValueType { get; set; }
	/// <summary>
	/// Gets or sets a value indicating whether [custom value is single value].
	/// </summary>
	/// <value>
	///   <c>true</c> if [single value]; otherwise, <c>false</c>.
	/// </value>
	[DefaultValue(false)]
	public bool SingleValue { get; set; }
	/// <summary>
	/// Gets or sets the custom values.
	/// </summary>
	/// <value>
	/// The custom values.
	/// </value>
	public IList<CustomValue> CustomValues { get; set; }

	/// <summary>
	/// Always return the ID value of the <see cref="Gallerel.Model.Config.Interfaces.ConfigItem"/>
	/// </summary>
	/// <returns></returns>
	public override int? GetItemId() => CustomFieldId;


	/// <summary>
	/// Returns the Item´s repository item type
	/// </summary>
	/// <returns>The Item type <see cref="ConfigItemTypes"/></returns>
	public override ConfigItemTypes GetConfigItemType() => ConfigItemTypes.CustomField;
}
