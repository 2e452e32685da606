/*
 * Wrapper exposing one DisplayField under a DisplayField property set by the constructor, so it
 * serializes as a nested object.
 */
using Gallerel.Model.Config;

namespace Gallerel.WebApi.Models.JsonConverterOutput
{
    /// <summary>
    /// Api JsonConverter
    /// </summary>
    public class Api_DisplayField
    {
        /// <summary>
		/// Displayfield.
		/// </summary>
        public DisplayField DisplayField { get; set; }

        public Api_DisplayField(DisplayField value)
        {
            DisplayField = value;
        }
    }
}
