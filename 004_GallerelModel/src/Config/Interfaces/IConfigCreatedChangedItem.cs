namespace Gallerel.Model.Config.Interfaces;

/// <summary>
/// Base for items that record who created and changed them and when, plus a byte-array timestamp.
/// </summary>
public interface IConfigCreatedChangedItem : IConfigItem
{
    public string CreatedBy { get; set; }
    public DateTime Created { get; set; }

    public string ChangedBy { get; set; }
    public DateTime Changed { get; set; }

    public byte[] Timestamp { get; set; }
}
