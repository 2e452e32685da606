/*
 * Loads and saves the roles and permissions tied to a message view, which must be either a queue
 * view or a filter view. SelectRoles reads the view's roles and all of its permissions, then gives
 * each role the permissions that carry its RoleId. The insert/update and delete helpers pass the
 * view's current roles and the earlier roles to the role and permission repositories, roles first.
 * Select and insert/update first map the view kind to a permission object type, and any other kind
 * throws before a repository is called.
 */
namespace Gallerel.Authorization.DAL;

using Gallerel.Authorization.DAL.Abstractions;

using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

using Gallerel.DAL;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Permissions;
using Gallerel.Model.Config.Types;

public class MessageViewsRepository : DataAccess, IMessageViewsRepository
{
    public MessageViewsRepository(IConfiguration configuration, IHttpContextAccessor httpContextAccessor) : base(configuration, httpContextAccessor)
    {
    }

    /// <summary>
    /// The roles come back as the repository returned them, but each role's Permissions list is
    /// replaced by the view's permissions with a matching RoleId.
    /// </summary>
    internal static List<Model.Config.Role> SelectRoles(MessageView messageView, IRolesRepository rolesContext, IPermissionsRepository permissionsContext)
    {
        var viewType = GetPermissionViewType(messageView);

        // Get a list of the roles connected to this message view
        var fromMessageView = rolesContext.SelectByMessageViewId((int)messageView.MessageViewId, true);

        // Get the permissions connected to this message view
        var allViewPermissions = permissionsContext.SelectByObject(viewType, (int)messageView.MessageViewId);

        // For example, permissions for roles 1, 1 and 2 with roles 1 and 3 give role 1 two
        // permissions and role 3 an empty list.
        foreach (var role in fromMessageView)
        {
            // Append individual Role Permissions
            role.Permissions = allViewPermissions.Where(op => op.RoleId == role.RoleId).ToList();
        }

        return fromMessageView;
    }

    internal static void InsertOrUpdateRolesAndPermissions(MessageView messageView, List<Model.Config.Role> oldRoles, IRolesRepository rolesContext, IPermissionsRepository permissionsContext, Guid correlationId)
    {
        var viewType = GetPermissionViewType(messageView);

        // Roles are written before permissions, and both calls get the new and old role lists so
        // they can compare them.
        rolesContext.WithoutTransaction_InsertOrUpdateRolesInMessageView((int)messageView.MessageViewId, messageView.Roles, oldRoles, correlationId);

        // Update permissions based on changes in roles
        permissionsContext.WithoutTransaction_InsertOrUpdateInRolesInObject(viewType, (int)messageView.MessageViewId, messageView.Roles, oldRoles, correlationId);
    }

    internal static void DeleteRolesAndPermissions(MessageView messageView, List<Model.Config.Role> oldRoles, IRolesRepository rolesContext, IPermissionsRepository permissionsContext, Guid correlationId)
    {
        rolesContext.WithoutTransaction_DeleteRolesInMessageView((int)messageView.MessageViewId, messageView.Roles, oldRoles, correlationId);
        // This helper never resolves the view type, and the permission call gets only the two role
        // lists.
        permissionsContext.WithoutTransaction_DeleteInRolesInObject(messageView.Roles, oldRoles, correlationId);
    }

    public void DeleteRolesInMessageView(MessageView messageView, List<Model.Config.Role> roles)
    {
        throw new NotImplementedException("Unclear why this method exists in the DAL, unfinished");
    }

    public void InsertRolesInMessageView(MessageView messageView, List<Model.Config.Role> roles)
    {
        throw new NotImplementedException("Unclear why this method exists in the DAL, unfinished");
    }

    /// <summary>
    /// QueueView and FilterView config items map to the permission object type of the same name,
    /// and any other item type throws.
    /// </summary>
    private static PermissionObjectTypes GetPermissionViewType(MessageView messageView)
    {
        if (messageView.GetConfigItemType() == ConfigItemTypes.QueueView)
            return PermissionObjectTypes.QueueView;
        if (messageView.GetConfigItemType() == ConfigItemTypes.FilterView)
            return PermissionObjectTypes.FilterView;

        throw new Exception($"Unexpected Message View Type: {messageView.GetConfigItemType()}");
    }
}
