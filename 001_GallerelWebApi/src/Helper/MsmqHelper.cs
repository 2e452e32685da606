using System;
using System.Linq;

namespace Gallerel.WebApi.Helper
{
    internal class MsmqHelper
    {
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

        internal static string GetDestination(string endPointUri)
        {
            if (endPointUri.ToLower().StartsWith("net.msmq://"))
            {
                return endPointUri.Substring("net.msmq://".Length).Replace("/", "\\");
            }

            // Without the scheme prefix, only the slashes are converted to backslashes.
            return endPointUri.Replace("/", "\\");
        }

        internal static string GetServer(string endPointUri)
        {
            if (endPointUri.ToLower().StartsWith("net.msmq://"))
            {
                return endPointUri.Substring("net.msmq://".Length);
            }

            return endPointUri;
        }

        /// <summary>
        /// Returns an empty string when none of the aliases is present as a key.
        /// </summary>
        private static string GetValue(string connectionString, params string[] keyAliases)
        {
            var keyValuePairs = connectionString
            .Split(';')
            .Where(kvp => kvp.Contains('='))
            .Select(kvp => kvp.Split(new char[] { '=' }, 2))
            .ToDictionary(kvp => kvp[0].Trim(),
                          kvp => kvp[1].Trim(),
                          StringComparer.InvariantCultureIgnoreCase);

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
