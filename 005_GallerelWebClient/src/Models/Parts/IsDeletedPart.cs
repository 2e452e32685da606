/*
 * Plain holder for a name and display name, with no logic.
 */
namespace Gallerel.WebClient.Models.Parts
{
    public class IsDeletedPart
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
    }
}
