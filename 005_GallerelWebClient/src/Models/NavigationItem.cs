/*
 * A navigation link: display name and target URL.
 */
namespace Gallerel.WebClient.Models
{
	public class NavigationItem
	{
		public string Name { get; set; }
		public string Url { get; set; }
	}
}
