namespace Gallerel.Model.Api.v4.Status;

/// <summary>
/// A module of the status board (Log, Monitor, the product) and its parts.
/// </summary>
public class ModuleStatus
{
    public string Name { get; set; }
    public List<PartStatus> Parts { get; set; }
}
