using System.ComponentModel.DataAnnotations;

using Gallerel.Model.Config.Comparers;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config;

/// <summary>
/// Represents an Active Directory Group.
/// </summary>
[Serializable]
public class ActiveDirectoryGroup : ConfigActiveDeletedItem
{
	/// <summary>
	/// Holds the raw "domain\group" string when set directly; when empty the name is built from
	/// Domain and Name instead.
	/// </summary>
	private string domainGroupName;

	/// <summary>
	/// Initializes a new instance of the <see cref="ActiveDirectoryGroup"/> class.
	/// </summary>
	public ActiveDirectoryGroup() => IsActive = true;

	/// <summary>
	/// Gets or sets the ActiveDirectory group id.
	/// </summary>
	/// <value>
	/// The ActiveDirectory group id.
	/// </value>
	public int? ActiveDirectoryGroupId { get; set; }
	/// <summary>
	/// Gets or sets the domain.
	/// </summary>
	/// <value>
	/// The domain.
	/// </value>
	[Required]
	[StringLength(256)]
	public string Domain { get; set; }
	/// <summary>
	/// Gets or sets the name of the ActiveDirectory group.
	/// </summary>
	/// <value>
	/// The name of the ActiveDirectory group.
	/// </value>
	[Required]
	[StringLength(256)]
	public string Name { get; set; }
	/// <summary>
	/// Gets or sets the description of the ActiveDirectory group.
	/// </summary>
	/// <value>
	/// The description of the ActiveDirectory group.
	/// </value>
	public string Description { get; set; }
	/// <summary>
	/// Gets or sets the roles assigned to this ActiveDirectory group.
	/// </summary>
	/// <value>
	/// The roles assigned to this ActiveDirectory group.
	/// </value>
	public virtual ICollection<Role> Roles { get; set; }

	/// <summary>
	/// Gets the name of the group without the domain name.
	/// </summary>
	/// <value>
	/// The name of the group parsed from the DomainGroupName property.
	/// </value>
	public virtual string GroupName => !string.IsNullOrEmpty(domainGroupName) && domainGroupName.IndexOf('\\') >= 0 ? domainGroupName.Split('\\')[1] : null;
	/// <summary>
	/// Gets the name of the domain.
	/// </summary>
	/// <value>
	/// The name of the ActiveDirectory group parsed from DomainGroupName property.
	/// </value>
	public virtual string DomainName => !string.IsNullOrEmpty(domainGroupName) && domainGroupName.IndexOf('\\') > 0 ? domainGroupName.Split('\\')[0] : null;
	/// <summary>
	/// Gets the name of the Domain and the ActiveDirectory group.
	/// </summary>
	/// <value>
	/// The name of the Domain and the ActiveDirectory group.
	/// </value>
	[Required]
	public virtual string DomainGroupName
	{
		// With no stored value, Domain "CORP" and Name "Ops" give "CORP\Ops". A stored value is
		// split on the backslash, so a missing domain part yields "\group" and no backslash at all
		// yields "\".
		get => string.IsNullOrEmpty(domainGroupName) ? string.Format("{0}\\{1}", Domain, Name) : string.Format("{0}\\{1}", DomainName, GroupName);
		set => domainGroupName = value;
	}

	/// <summary>
	/// Always return the ID value of the <see cref="Gallerel.Model.Config.Interfaces.ConfigItem"/>
	/// </summary>
	/// <returns></returns>
	public override int? GetItemId() => ActiveDirectoryGroupId;

	/// <summary>
	/// Returns the Item´s repository item type
	/// </summary>
	/// <returns>The Item type <see cref="ConfigItemTypes"/></returns>
	public override ConfigItemTypes GetConfigItemType() => ConfigItemTypes.ActiveDirectoryGroup;

	/// <summary>
	/// ApiSave ActiveDirectoryGroup
	/// </summary>
	public abstract class ApiSave_ActiveDirectoryGroup : ActiveDirectoryGroup
	{
		/// <summary>
		/// Gets or sets the roles assigned to this ActiveDirectory group.
		/// </summary>
		/// <value>
		/// The roles assigned to this ActiveDirectory group.
		/// </value>
		public new ICollection<Role.Api_Role_Ref> Roles { get; set; }

		/// <summary>
		/// Hide them with private attribute
		/// </summary>
		private string GroupName { get; }
		/// <summary>
		/// Hide them with private attribute
		/// </summary>
		private string DomainName { get; }
	}
	/// <summary>
	/// API ActiveDirectory group Reference
	/// </summary>
	public class Api_ActiveDirectoryGroup_Ref
	{		
		/// <summary>
		/// Gets or sets the ActiveDirectoryGroupId
		/// </summary>
		/// <value>
		/// The ActiveDirectoryGroupId
		/// </value>
		public int ActiveDirectoryGroupId { get; set; }

	}
}
