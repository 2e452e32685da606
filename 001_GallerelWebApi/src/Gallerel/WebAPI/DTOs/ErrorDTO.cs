using Gallerel.Model.Config;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;

namespace Gallerel.WebAPI.DTOs
{
    /// <summary>
    /// Custom error
    /// </summary>
    public class ErrorDTO
    {
        [Required]
        public string Title { get; set; }

        /// <summary>
        /// Id that will be used by external system
        /// </summary>
        [Required]
        public string Code { get; set; }

        /// <summary>
        /// Message with detailed reason for the error, not to be shown in the UI
        /// Only for log purposes.
        /// </summary>
        [Required]
        public string Message { get; set; }

        public override string ToString()
        {
            var newLine = "\r\n";

            return ToString(newLine);
        }

        public string ToString(string separator)
        {
            StringBuilder returntString = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(this.Code))
            {
                returntString.Append("Code: " + this.Code);
            }

            if (!string.IsNullOrWhiteSpace(this.Title))
            {
                if (returntString.Length > 0)
                {
                    returntString.Append(separator);
                }

                returntString.Append("Title: " + this.Title);
            }

            if (!string.IsNullOrWhiteSpace(this.Message))
            {
                if (returntString.Length > 0)
                {
                    returntString.Append(separator);
                }

                returntString.Append("Message: " + this.Message);
            }

            if (returntString.Length > 0)
            {
                return returntString.ToString();
            }

            return ("Code: " + separator + "Title: " + separator + "Message: ");
        }
    }
}
