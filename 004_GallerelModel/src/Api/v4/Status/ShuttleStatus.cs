namespace Gallerel.Model.Api.v4.Status;

/// <summary>
/// The status board: one module per part of the product.
/// </summary>
public class ShuttleStatus
{
    public List<ModuleStatus> Modules { get; set; }
}
