// Stand-in for IIS configuration (Microsoft.Web.Administration), which can't be had here: there is
// no IIS, so every section is empty and reading an attribute gives null.
using System;
using System.Collections.Generic;

namespace Microsoft.Web.Administration
{
    public class ServerManager : IDisposable
    {
        public Configuration GetApplicationHostConfiguration() => new Configuration();

        public void Dispose()
        {
        }
    }

    public class Configuration
    {
        public ConfigurationSection GetSection(string sectionPath, string locationPath) => new ConfigurationSection();
    }

    public class ConfigurationSection
    {
        private readonly Dictionary<string, object> _attributes = new Dictionary<string, object>();

        public object this[string attributeName] => _attributes.TryGetValue(attributeName, out var value) ? value : null;
    }
}
