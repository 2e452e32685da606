using System.ComponentModel.DataAnnotations;

using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config;


/// <summary>
/// Represents an AutoHealing
/// </summary>
[Serializable]
public class AutoHealing : StandardItem
{
	/// <summary>
	/// Gets or sets the AutoHealingId id.
	/// </summary>
	/// <value>
	/// The AutoHealing id.
	/// </value>
	public int? AutoHealingId { get; set; }

	/// <summary>
	/// Gets or sets the ResourceId id.
	/// </summary>
	/// <value>
	/// The Resource id.
	/// </value>
	public int ResourceId { get; set; }

	/// <summary>
	/// Gets or sets the StatusCode id.
	/// </summary>
	/// <value>
	/// The StatusCode
	/// </value>
	public MonitorStatusCode StatusCode { get; set; }

	/// <summary>
	/// Gets or sets the Action id.
	/// </summary>
	/// <value>
	/// The Action
	/// </value>
	public Guid Action { get; set; }

	/// <summary>
	/// Gets or sets the ActionDisplayName.
	/// </summary>
	/// <value>
	/// The ActionDisplayName
	/// </value>
	public string ActionDisplayName { get; set; }

	/// <summary>
	/// Gets or sets the Attempts.
	/// </summary>
	/// <value>
	/// The Attempts
	/// </value>
	public int Attempts { get; set; }

	/// <summary>
	/// Gets or sets the TimeInterval.
	/// </summary>
	/// <value>
	/// The TimeInterval
	/// </value>
	public int TimeInterval { get; set; }

	/// <summary>
	/// Gets or sets the LastAttempt.
	/// </summary>
	/// <value>
	/// The LastAttempt
	/// </value>
	public DateTime? LastAttempt { get; set; }

	/// <summary>
	/// Gets or sets the UsedAttempts.
	/// </summary>
	/// <value>
	/// The UsedAttempts
	/// </value>
	public int UsedAttempts { get; set; }

	/// <summary>
	/// Gets or sets the Filter.
	/// </summary>
	/// <value>
	/// The Filter
	/// </value>
	public string Filter { get; set; }

	/// <summary>
	/// Gets or sets the State.
	/// </summary>
	/// <value>
	/// The State
	/// </value>
	public AutoHealingState State { get; set; }

	/// <summary>
	/// Gets or sets the ResultMessage.
	/// </summary>
	/// <value>
	/// The ResultMessage
	/// </value>
	public string ResultMessage { get; set; }

	/// <summary>
	/// Whether alerts on the resource wait while the auto healing makes its attempts.
	/// </summary>
	public bool PostponeAlerts { get; set; }

	/// <summary>
	/// Always returns the AutoHealingId value of the object
	/// </summary>
	/// <returns></returns>
	public override int? GetItemId() => AutoHealingId;

	/// <summary>
	/// Returns the Item´s repository item type
	/// </summary>
	/// <returns>The Item type <see cref="ConfigItemTypes"/></returns>
	public override ConfigItemTypes GetConfigItemType() => ConfigItemTypes.AutoHealing;
}
