namespace Gallerel.WebClient.Models
{
    using System.Collections.Generic;
    using Gallerel.Model.Api.v4.MessageControl;
    using Gallerel.Model.Config;

    /// <summary>
    /// Download batch.
    /// </summary>
    public class DownloadBatch
    {
        /// <summary>
        /// Gets or sets the log view.
        /// </summary>
        public LogView LogView { get; set; }

        /// <summary>
        /// Gets or sets the messages.
        /// </summary>
        public List<EventItem> Messages { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether batch will use original file names ("attached" filenames).
        /// </summary>
        public bool UseOriginalFilenames { get; set; } = false;
    }
}
