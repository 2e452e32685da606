/*
 * Access and membership checks for monitor views: one tests whether a user shares a role with the
 * view, and the other asks the resource manager whether a resource is linked to the view.
 */
using System.Collections.Generic;
using System.Linq;
using IBSS.Libraries.Core;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Comparers;
using Gallerel.Model.Config.Interfaces;

namespace Gallerel.WebApi.Extensions
{
    internal static class MonitorViewExtension
    {
        internal static bool IsUserAllowedAccess(this MonitorView monitorView, User user)
        {
            // Roles are matched with Role_Id_Comparer. A view with null Roles denies everyone;
            // user.Roles must be non-null.
            if (monitorView.Roles != null && user.Roles.Intersect(monitorView.Roles, new Role_Id_Comparer() as IEqualityComparer<IConfigItem>).Count() > 0)
                return true;

            return false;
        }

        internal static bool IsResourceInMonitorView(this MonitorView monitorView, ResourceManager resourceManager, int resourceId)
        {            
            // Loads all resources for the view's id and returns true if any has the requested
            // ResourceId. The view must have a MonitorViewId.
            return resourceManager.GetAllByMessageViewId(
                        messageviewid: monitorView.MonitorViewId.Value
                        ).Any(r => r.ResourceId.Value == resourceId);
        }

    }
}
