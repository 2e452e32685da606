// In the model's namespace but built here: a Gallerel.Model.Enums namespace in the model itself would
// hide the model's Helpers.Enums class from Config/Permission.cs.
namespace Gallerel.Model.Enums
{
    /// <summary>
    /// The retry status of a received message.
    /// </summary>
    public enum ReceivedMessageRetryStatus
    {
        Pending
    }
}
