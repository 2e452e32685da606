/*
 * Produces credentials for outgoing calls, either an OAuth2 client-credentials access token or a
 * Basic auth value. GetAccessTokenAsync first fetches the OpenID Connect discovery document to
 * learn the token endpoint. It then posts the client id and secret there and returns the access
 * token parsed into MessageController.TokenResponse.
 */
using Gallerel.Model.Config.SystemParameters;
using Newtonsoft.Json;
using Gallerel.WebApi.ApiControllers;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Gallerel.WebApi.Helper
{
    public static class TokenServiceHelper
    {
        /// <summary>
        /// One HttpClient is shared by all calls and reused for its connections, so headers go on
        /// each HttpRequestMessage instead of on the client.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        public static async Task<string> GetAccessTokenAsync(ClientCredentialsAuth authentication)

        {
            var openIdRequest = new HttpRequestMessage(HttpMethod.Get, authentication.OpenIdEndpointConfiguration);
            openIdRequest.Headers.Add("Accept", "application/json");
            var responseOpenId = await client.SendAsync(openIdRequest);
            // A non-success status throws HttpRequestException here, before any parsing.
            responseOpenId.EnsureSuccessStatusCode();
            var openIdConfigurationJson = await responseOpenId.Content.ReadAsStringAsync();
            var openIdResponse = JsonConvert.DeserializeObject<OpenIdConnectConfiguration>(openIdConfigurationJson);
            var tokenEndpoint = openIdResponse.TokenEndpoint;

            // This covers a discovery document with no token_endpoint field. The endpoint is not
            // cached, so discovery repeats on every call.
            if (string.IsNullOrEmpty(tokenEndpoint))
            {
                throw new Exception("Token endpoint not found");
            }

            var requestContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("grant_type", "client_credentials"),
                new KeyValuePair<string, string>("client_id", authentication.ClientId),
                new KeyValuePair<string, string>("client_secret", authentication.ClientSecret)
            });

            var tokenRequest = new HttpRequestMessage(HttpMethod.Post, tokenEndpoint) { Content = requestContent };
            tokenRequest.Headers.Add("Accept", "application/json");
            var response = await client.SendAsync(tokenRequest);

            response.EnsureSuccessStatusCode();

            var tokenResponse = JsonConvert.DeserializeObject<MessageController.TokenResponse>(await response.Content.ReadAsStringAsync());

            return tokenResponse.AccessToken;
        }

        public static string GetABasicAuthToken(BasicAuth authentication)
        {
            // For example, user "a" with password "b" encodes "a:b" to "YTpi", and no "Basic "
            // prefix is added here. ASCII encoding turns non-ASCII characters into '?'.
            return Convert.ToBase64String(Encoding.ASCII.GetBytes($"{authentication.Username}:{authentication.Password}"));
        }

        private class OpenIdConnectConfiguration
        {
            [JsonProperty("token_endpoint")]
            public string TokenEndpoint { get; set; }
        }

    }
}
