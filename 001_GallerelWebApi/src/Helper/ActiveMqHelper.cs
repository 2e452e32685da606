/*
 * Reads settings out of a semicolon-separated key=value connection string. Each getter passes a
 * list of accepted key spellings to GetValue, which matches keys ignoring case and returns the
 * first alias found, or an empty string when none is present.
 */
using System;
using System.Linq;

namespace Gallerel.WebApi.Helper
{
    internal class ActiveMqHelper
    {
        /// <summary>
        /// The order of each alias array sets priority: GetValue tries the aliases left to right
        /// and stops at the first key present.
        /// </summary>
        private static readonly string[] serverAliases = new[]
{
            "server", "host", "uri", "address", "addr", "network address", "broker"
        };

        private static readonly string[] queueAliases = new[] { "queue" };

        private static readonly string[] topicAliases = new[] { "topic" };

        private static readonly string[] usernameAliases = new[]
{
            "user id", "uid", "username", "user name", "user"
        };

        private static readonly string[] passwordAliases = new[]
{
            "password", "pwd"
        };

        internal static string GetPassword(string endPointUri)
        {
            return GetValue(endPointUri, passwordAliases);
        }

        internal static string GetUsername(string endPointUri)
        {
            return GetValue(endPointUri, usernameAliases);
        }

        internal static string GetQueueName(string endPointUri)
        {
            return GetValue(endPointUri, queueAliases);
        }

        internal static string GetServer(string endPointUri)
        {
            return GetValue(endPointUri, serverAliases);
        }

        private static string GetValue(string connectionString, params string[] keyAliases)
        {
            // Segments without '=' are dropped, and each pair splits only at the first '=', so a
            // value like "a=b" stays whole. Two keys that differ only in case make ToDictionary
            // throw ArgumentException.
            var keyValuePairs = connectionString
            .Split(';')
            .Where(kvp => kvp.Contains('='))
            .Select(kvp => kvp.Split(new char[] { '=' }, 2))
            .ToDictionary(kvp => kvp[0].Trim(),
                          kvp => kvp[1].Trim(),
                          StringComparer.InvariantCultureIgnoreCase);

            // For example, "uid=a;user=b" gives GetUsername "a", because "uid" comes before "user"
            // in usernameAliases.
            foreach (var alias in keyAliases)
            {
                if (keyValuePairs.TryGetValue(alias, out var value))
                {
                    return value;
                }
            }
            return string.Empty;
        }
    }
}
