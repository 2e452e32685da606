using System.ComponentModel.DataAnnotations;

using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;
using Gallerel.Model.Helpers;

namespace Gallerel.Model.Config;

/// <seealso cref="Gallerel.Model.Config.Interfaces.ConfigActiveDeletedItem" />
public class BizTalkLogAgent : ConfigActiveDeletedItem
{
	/// <summary>
	/// Gets or sets the BizTalkLogAgentId.
	/// </summary>
	/// <value>
	/// The BizTalkLogAgentId.
	/// </value>
	public int? BizTalkLogAgentId { get; set; }
	/// <summary>
	/// Gets or sets the LogAgent.
	/// </summary>
	/// <value>
	/// The LogAgent.
	/// </value>
	public LogAgent LogAgent { get; set; }
	/// <summary>
	/// Gets or sets the name of the Management database.
	/// </summary>
	/// <value>
	/// The name of the management database.
	/// </value>
	[Required]
	[StringLength(128)]
	public string MgmtDatabaseName { get; set; }
	/// <summary>
	/// Gets or sets the name of the Management server.
	/// </summary>
	/// <value>
	/// The name of the management server.
	/// </value>
	[Required]
	[StringLength(128)]
	public string MgmtServerName { get; set; }
	/// <summary>
	/// Gets or sets the name of the DTA database.
	/// </summary>
	/// <value>
	/// The name of the DTA database.
	/// </value>
	[Required]
	[StringLength(128)]
	public string DTADatabaseName { get; set; }
	/// <summary>
	/// Gets or sets the name of the DTA server.
	/// </summary>
	/// <value>
	/// The name of the DTA server.
	/// </value>
	[Required]
	[StringLength(128)]
	public string DTAServerName { get; set; }

	/// <summary>
	/// Gets or sets the synchronize EndPoints polling interval.
	/// </summary>
	/// <value>
	/// The synchronize EndPoints polling interval.
	/// </value>
	public int SyncEndPointsPollingInterval { get; set; }
	/// <summary>
	/// Gets or sets a value indicating whether [synchronize EndPoints tracking].
	/// </summary>
	/// <value>
	///   <c>true</c> if [synchronize EndPoints tracking]; otherwise, <c>false</c>.
	/// </value>
	public bool SyncEndPointsTracking { get; set; }
	/// <summary>
	/// Gets or sets the copy tracked events and data polling interval.
	/// </summary>
	/// <value>
	/// The copy tracked events and data polling interval.
	/// </value>
	public int CopyTrackedEventsAndDataPollingInterval { get; set; }
	/// <summary>
	/// Gets or sets the maximum number of events.
	/// </summary>
	/// <value>
	/// The maximum number of events.
	/// </value>
	public int MaxNumberOfEvents { get; set; }
	/// <summary>
	/// Gets or sets the maximum number of data rows.
	/// </summary>
	/// <value>
	/// The maximum number of data rows.
	/// </value>
	public int MaxNumberOfDataRows { get; set; }

	/// <summary>
	/// Always returns the BizTalkLogAgentId value of the object
	/// </summary>
	/// <returns></returns>
	public override int? GetItemId() => BizTalkLogAgentId;
	/// <summary>
	/// Returns the Item´s repository item type
	/// </summary>
	/// <returns>The Item type <see cref="ConfigItemTypes"/></returns>
	public override ConfigItemTypes GetConfigItemType() => ConfigItemTypes.Unkown;
}
