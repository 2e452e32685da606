/*
 * Error payload with a short message and a longer detail.
 */
namespace Gallerel.WebClient.Models
{
    public class JsonErrorMessage
    {
        public string Message { get; set; }
        public string MessageDetail { get; set; }
    }
}
