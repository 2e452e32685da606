using System.Collections.Generic;
using Gallerel.Model.Config;

namespace Gallerel.Model.Api.v5;

/// <summary>
/// What the Web API tells a client about its user: the user with its roles, the permissions of
/// those roles, and the customer and environment the installation serves.
/// </summary>
public class Settings
{
    public User CurrentUser { get; set; }
    public List<Permission> UserPermissions { get; set; }
    public string CustomerName { get; set; }
    public string Environment { get; set; }
    public string EnvironmentColor { get; set; }
}
