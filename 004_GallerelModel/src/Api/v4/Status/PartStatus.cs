namespace Gallerel.Model.Api.v4.Status;

/// <summary>
/// One line of the status board: a message with its status, how many it covers and an optional link.
/// </summary>
public class PartStatus
{
    public string Message { get; set; }
    public PartStatusCode Status { get; set; }
    public bool IsPromoted { get; set; }
    public int Count { get; set; }
    public string Link { get; set; }
}
