/*
 * Base for views: a view type, the permissions held for it, customized column settings, and linked
 * Integrations and Roles.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Gallerel.Model.Config.Permissions;

namespace Gallerel.Model.Config.Interfaces;

/// <summary>
///     Defines a Monitor View and have base properties inherted by Monitor View and User Meta Data View
/// </summary>
public abstract class MessageView : StandardItem
{
    /// <summary>
    /// JsonIgnore keeps the id out of Newtonsoft.Json output and ignores it on input.
    /// </summary>
    [JsonIgnore] public int? MessageViewId { get; set; }
    public MessageViewType MessageViewType { get; set; }
    public List<Permission> UserPermissions { get; set; }

    /// <summary>
    /// Hands this view's UserPermissions to Permission.IsPermitted together with the object type
    /// and the optional id.
    /// </summary>
    public bool IsPermitted(PermissionObjectTypes objectType, int? objectId = null)
    {
        return Permission.IsPermitted(UserPermissions, objectType, objectId);
    }

    public CustomizedColumsConfigurationType ShowCustomizedColumns { get; set; }

    public List<DisplayField> CustomizedColumns { get; set; }

    public DisplayFieldConfiguration CustomizedColumnsDisplayFieldConfiguration { get; set; }

    public List<Integration> Integrations { get; set; }

    public List<Role> Roles { get; set; }
}
