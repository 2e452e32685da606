namespace Gallerel.WebClient.Models
{
    /// <summary>
    /// Download model.
    /// </summary>
    public class DownloadModel
    {
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// Gets or sets the filename.
        /// </summary>
        public string Filename { get; set; }
    }
}
