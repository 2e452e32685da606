using System.Collections.Generic;

using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config;

/// <summary>
/// Custom metadata tied to the repository types that use it, holding the type of its JSON data and
/// the custom values it carries.
/// </summary>
[Serializable]
public class CustomMetaData : StandardItem
{
	/// <summary>
	/// Gets or sets the CustomMetaDataId.
	/// </summary>
	/// <value>
	/// The CustomMetaDataId.
	/// </value>
	public int? CustomMetaDataId { get; set; }
	/// <summary>
	/// Gets or sets the CustomMetaDataRepositoryTypes.
	/// </summary>
	/// <value>
	/// The CustomMetaDataRepositoryTypes the CustomMetaData is used by.
	/// </value>
	public CustomMetaDataRepositoryTypes RepositoryTypes { get; set; }
	/// <summary>
	/// The repository types whose items must have a value of the CustomMetaData.
	/// </summary>
	public CustomMetaDataRepositoryTypes RepositoryTypesRequired { get; set; }
	/// <summary>
	/// Gets or sets the CustomMetaDataType.
	/// </summary>
	/// <value>
	/// The DataType the CustomMetaData JSON contains - Important comes from Gallerel.Contracts.CustomField.
	/// </value>
	public CustomMetaDataType DataType { get; set; }
	/// <summary>
	/// Gets or sets the CustomValues.
	/// </summary>
	/// <value>
	/// The CustomValues.
	/// </value>
	public List<CustomValue> CustomValues { get; set; }

	/// <summary>
	/// Always return the ID value of the <see cref="Gallerel.Model.Config.Interfaces.ConfigItem"/>
	/// </summary>
	/// <returns></returns>
	public override int? GetItemId() => CustomMetaDataId;

	/// <summary>
	/// Returns the Item´s repository item type
	/// </summary>
	/// <returns>The Item type <see cref="ConfigItemTypes"/></returns>
	public override ConfigItemTypes GetConfigItemType() => ConfigItemTypes.CustomMetaData;
}
