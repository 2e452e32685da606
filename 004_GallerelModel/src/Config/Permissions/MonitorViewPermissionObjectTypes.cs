/*
 * An empty class that declares no members of its own.
 */
namespace Gallerel.Model.Config.Permissions;

public class MonitorViewPermissionObjectTypes
{
}
