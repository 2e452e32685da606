using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace IBSS.Libraries.Common.Assemblies
{
    /// <summary>
    /// Loads plugins: every public, concrete type implementing T in the assemblies of a directory.
    /// </summary>
    public static class Plugins
    {
        public static List<T> GetPlugins<T>(string directory, string searchPattern)
        {
            var plugins = new List<T>();

            if (!Directory.Exists(directory))
                return plugins;

            foreach (string file in Directory.GetFiles(directory, searchPattern))
            {
                foreach (Type type in Assembly.LoadFrom(file).GetExportedTypes().Where(t => typeof(T).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract))
                    plugins.Add((T)Activator.CreateInstance(type));
            }

            return plugins;
        }
    }
}
