using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// Log events: where their messages came from, as file paths in their context and end points.
    /// Paths may be Windows paths, so both '\' and '/' separate their parts.
    /// </summary>
    public class LogEventsController : BaseApiController
    {
        private static readonly char[] PathSeparators = { '\\', '/' };

        /// <summary>
        /// The context keys (the part after '#' of a namespaced key) that hold a message's file name with its path.
        /// </summary>
        private static readonly string[] FileNameContextKeys = { "FileName", "ReceivedFileName" };

        /// <summary>
        /// The file name part of a path, e.g. "order.xml" of "C:\In\order.xml"; empty for none.
        /// </summary>
        public static string GetPhysicalIdFromPath(string path)
        {
            path = path ?? string.Empty;
            return path.Substring(path.LastIndexOfAny(PathSeparators) + 1);
        }

        /// <summary>
        /// The folder part of a path, e.g. "C:\In" of "C:\In\order.xml"; throws when the path has none.
        /// </summary>
        public static string GetPathFromFullPathFile(string path)
        {
            int separator = path.LastIndexOfAny(PathSeparators);
            if (separator < 0)
                throw new ArgumentException($"'{path}' holds no folder", nameof(path));

            return path.Substring(0, separator);
        }

        /// <summary>
        /// The first file name with its path that the context holds, or null.
        /// </summary>
        public static string GetPathFilenameFromContext(Dictionary<string, object> context)
        {
            return context
                .Where(pair => FileNameContextKeys.Contains(pair.Key.Substring(pair.Key.LastIndexOf('#') + 1), StringComparer.OrdinalIgnoreCase))
                .Select(pair => $"{pair.Value}")
                .FirstOrDefault(value => !string.IsNullOrWhiteSpace(value));
        }
    }
}
