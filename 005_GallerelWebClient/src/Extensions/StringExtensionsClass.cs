/*
 * Appends a query parameter to a URI string only when there is a value. A blank string or a null
 * int leaves the URI unchanged. The separator is '?' until the URI contains one and '&' after
 * that: "/logs" with page 2 gives "/logs?page=2", and adding q "x" then gives "/logs?page=2&q=x".
 * Only the value is URL-encoded, not the name.
 */
using System;
using System.Linq;
using Flurl;

namespace Gallerel.WebClient.Extensions
{
    public static class StringExtensionsClass
    {
        public static string addToUriIfNotNullOrEmpty(this string uri, string name, string value)
        {
            if (!uri.Contains('?'))
            {
                if (!string.IsNullOrWhiteSpace(value))
                    uri = $"{uri}?{name}={Url.Encode(value)}";
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(value))
                    uri = $"{uri}&{name}={Url.Encode(value)}";
            }

            return uri;
        }

        public static string addToUriIfNotNullOrEmpty(this string uri, string name, int? value)
        {
            if (!uri.Contains('?'))
            {
                if (value.HasValue)
                    uri = $"{uri}?{name}={Url.Encode(value.Value.ToString())}";
            }
            else
            {
                if (value.HasValue)
                    uri = $"{uri}&{name}={Url.Encode(value.Value.ToString())}";
            }

            return uri;
        }
    }
}
