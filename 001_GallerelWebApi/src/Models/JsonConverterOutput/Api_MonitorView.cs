/*
 * Wraps one MonitorView in a MonitorView property set by the constructor, giving the output a
 * named outer object.
 */
using Gallerel.Model.Config;

namespace Gallerel.WebApi.Models.JsonConverterOutput
{
    /// <summary>
    /// Api JsonConverter
    /// </summary>
    public class Api_MonitorView
    {
        /// <summary>
		/// MonitorView.
		/// </summary>
        public MonitorView MonitorView { get; set; }

        public Api_MonitorView(MonitorView value)
        {
            MonitorView = value;
        }
    }
}
