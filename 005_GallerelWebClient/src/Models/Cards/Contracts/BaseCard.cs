using System.Web;

namespace Gallerel.WebClient.Models.Cards.Contracts
{
    /// <summary>
    /// Base class for all cards.
    /// </summary>
    public abstract class BaseCard
    {
        /// <summary>
        /// Gets or sets the title of the card.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the icon of the card.
        /// </summary>
        public string Icon { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the angular NgShow attribute of the card.
        /// </summary>
        public string NgShow { get; set; }
    }
}
