/*
 * Exercises Permission.IsPermitted over lists built by Grant. A grant with no ObjectId covers its
 * whole type, and one with an id covers that object only. A denial overrides a grant, and a denial
 * nested under granted children still applies.
 */
using System.Collections.Generic;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Permissions;
using Xunit;

namespace GallerelModel.Tests;

public class PermissionTests
{
    /// <summary>
    /// A null objectId makes a grant for the whole type; children go into Permissions to build
    /// nested trees.
    /// </summary>
    private static Permission Grant(PermissionObjectTypes type, bool permitted, int? objectId = null, params Permission[] children) =>
        new Permission { ObjectType = type, Permitted = permitted, ObjectId = objectId, Permissions = new List<Permission>(children) };

    [Fact]
    public void A_global_grant_covers_every_object_of_its_type_and_nothing_else()
    {
        var permissions = new List<Permission> { Grant(PermissionObjectTypes.LogView, true) };

        Assert.True(Permission.IsPermitted(permissions, PermissionObjectTypes.LogView));
        Assert.True(Permission.IsPermitted(permissions, PermissionObjectTypes.LogView, 7));
        Assert.False(Permission.IsPermitted(permissions, PermissionObjectTypes.MonitorView, 7));
        // A null list is no permission, not an error.
        Assert.False(Permission.IsPermitted(null, PermissionObjectTypes.LogView));
    }

    [Fact]
    public void An_object_grant_covers_that_object_only_and_a_denial_wins_over_a_grant()
    {
        var permissions = new List<Permission> { Grant(PermissionObjectTypes.LogView, true, 7) };
        Assert.True(Permission.IsPermitted(permissions, PermissionObjectTypes.LogView, 7));
        Assert.False(Permission.IsPermitted(permissions, PermissionObjectTypes.LogView, 8));

        // The denial is added after the grant for the same object 7, and IsPermitted then refuses.
        permissions.Add(Grant(PermissionObjectTypes.LogView, false, 7));
        Assert.False(Permission.IsPermitted(permissions, PermissionObjectTypes.LogView, 7));
    }

    [Fact]
    public void A_denial_nested_under_a_grant_denies()
    {
        var permissions = new List<Permission>
        {
            Grant(PermissionObjectTypes.LogViews, true, null, Grant(PermissionObjectTypes.LogView, true, null, Grant(PermissionObjectTypes.LogView, false, 3)))
        };

        Assert.True(Permission.IsPermitted(permissions, PermissionObjectTypes.LogViews));
        // The denial of object 3 sits two levels down, under grants for LogViews and for all
        // LogView objects, and it still decides.
        Assert.False(Permission.IsPermitted(permissions, PermissionObjectTypes.LogView, 3));
    }
}
