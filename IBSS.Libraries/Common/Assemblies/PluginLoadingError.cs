using System;

namespace IBSS.Libraries.Common.Assemblies
{
    /// <summary>
    /// A plugin file, or a plugin type in it, that could not be loaded.
    /// </summary>
    public class PluginLoadingError
    {
        public string Filename { get; set; }

        /// <summary>
        /// The plugin type, when the file loaded but the type could not be created.
        /// </summary>
        public string Instance { get; set; }

        public Exception Exception { get; set; }
    }
}
