using Gallerel.Model.Config;

namespace Gallerel.Model.Api.v5;

/// <summary>
/// The signed-in user's settings: the user, its permissions and the installation's names.
/// </summary>
[Serializable]
public class Settings
{
    public User CurrentUser { get; set; }

    public List<Permission> UserPermissions { get; set; }

    public string CustomerName { get; set; }

    public string Environment { get; set; }

    public string EnvironmentColor { get; set; }
}
