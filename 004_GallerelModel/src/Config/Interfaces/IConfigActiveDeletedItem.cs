namespace Gallerel.Model.Config.Interfaces;

/// <summary>
/// A deletable item that also has an active switch.
/// </summary>
public interface IConfigActiveDeletedItem : IConfigDeletedItem
{
    bool IsActive { get; set; }
}
