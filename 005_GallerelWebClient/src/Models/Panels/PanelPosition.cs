/*
 * Placement choices for a panel: center, right, left or none.
 */
namespace Gallerel.WebClient.Models.Panels
{
    public enum PanelPosition
    {
        Center,
        Right,
        Left,
        None
    }
}
