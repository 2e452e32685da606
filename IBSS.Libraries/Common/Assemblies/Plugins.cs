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
            var plugins = GetPluginsSafe<T>(directory, out var errors, searchPattern);

            if (errors.Count > 0)
                throw errors[0].Exception;

            return plugins;
        }

        /// <summary>
        /// As GetPlugins, but a file or type that fails to load is reported in loadingErrors and the
        /// others are still loaded.
        /// </summary>
        public static List<T> GetPluginsSafe<T>(string directory, out List<PluginLoadingError> loadingErrors, string searchPattern)
        {
            var plugins = new List<T>();
            loadingErrors = new List<PluginLoadingError>();

            if (!Directory.Exists(directory))
                return plugins;

            foreach (string file in Directory.GetFiles(directory, searchPattern))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetExportedTypes().Where(t => typeof(T).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract).ToArray();
                }
                catch (Exception e)
                {
                    loadingErrors.Add(new PluginLoadingError { Filename = file, Exception = e });
                    continue;
                }

                foreach (Type type in types)
                {
                    try
                    {
                        plugins.Add((T)Activator.CreateInstance(type));
                    }
                    catch (Exception e)
                    {
                        loadingErrors.Add(new PluginLoadingError { Filename = file, Instance = type.FullName, Exception = e });
                    }
                }
            }

            return plugins;
        }
    }
}
