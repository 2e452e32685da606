/*
 * Reads the "IDP:Authentication" configuration section and hands service registration to either
 * the Azure AD or the ADFS provider, for a web client or for a web API. Both public registration
 * methods share GetAuthenticationProvider. It binds a fresh configuration object on each call and
 * returns null when neither provider is enabled, which leaves the service collection untouched.
 * ConfigureAuthenticationProviderUseSwaggerUI binds the same section again on the built
 * application and sets up the Swagger UI OAuth login with PKCE. It adds the ADFS resource
 * parameter when Azure AD is off.
 */
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features.Authentication;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Net.Http.Headers;
using Gallerel.Authorization.Authentication.Abstractions;
using Gallerel.Authorization.Authentication.Handlers.HttpHandlers;
using Gallerel.Authorization.Authentication.Providers;
using Gallerel.Model.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace Gallerel.Authorization.Authentication
{
    /// <summary>
    /// Static configuration class 
    /// </summary>
    public static class AuthenticationExtenstions
    {
        /// <summary>
        /// Registers web client Idp
        /// </summary>
        /// <param name="services"></param>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public static IServiceCollection ConfigureAuthenticationProviderWebClient(this IServiceCollection services, IConfiguration configuration)
        {
            // A null result means authentication is switched off in configuration. Otherwise the
            // chosen provider does all registration, and the collection it returns is passed back
            // for chaining.
            var result = GetAuthenticationProvider(configuration);
            if (result != null)
            {
                var authProvider = result.Value.authProvider;
                var authenticationConfigurarion = result.Value.authenticationConfiguration;

                return authProvider.RegisterWebClientIDP(services, configuration, authenticationConfigurarion);

            }

            return services;
        }

        /// <summary>
        /// Registers webapi Idp
        /// </summary>
        /// <param name="services"></param>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public static IServiceCollection ConfigureAuthenticationProviderWebAPI(this IServiceCollection services, IConfiguration configuration)
        {
            // Uses the same provider selection as the web client path, but the provider registers
            // bearer-token validation for the API instead of interactive sign-in.
            var result = GetAuthenticationProvider(configuration);
            if (result != null)
            {
                var authProvider = result.Value.authProvider;
                var authenticationConfigurarion = result.Value.authenticationConfiguration;

                return authProvider.RegisterWebAPIIDP(services, configuration, authenticationConfigurarion);

            }

            return services;
        }

        /// <summary>
        /// Returns the Authentication provider for each specific idp
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        static (AuthenticationConfiguration authenticationConfiguration, IAuthenticationProvider authProvider)? GetAuthenticationProvider(IConfiguration configuration)
        {
            var authenticationConfiguration = new AuthenticationConfiguration();
            // Binding happens on every call, so values are read from configuration at registration
            // time, and keys missing from the section keep the defaults of
            // AuthenticationConfiguration.
            configuration.Bind("IDP:Authentication", authenticationConfiguration);

            if (authenticationConfiguration.AuthenticationType.UseAzureAd || authenticationConfiguration.AuthenticationType.UseADFS)
            {
                // Azure AD takes precedence. With UseAzureAd=true and UseADFS=true the ternary
                // picks AzureAdAuthenticationProvider, and ADFS is chosen only when UseAzureAd is
                // false and UseADFS is true.
                var authProvider = !authenticationConfiguration.AuthenticationType.UseAzureAd
                   ?
                   (IAuthenticationProvider)new ADFSAuthenticationProvider()
                   :
                   (IAuthenticationProvider)new AzureAdAuthenticationProvider();

                return (authenticationConfiguration, authProvider);
            }

            // Neither flag is set, and callers treat null as "register nothing".
            return null;
        }

        /// <summary>
        /// Configure Authentication setup, either Azure Active Directory or ADFS
        /// 
        /// ADFS uses Resource-parameter only (not added as a scope for OAuth)!
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        public static WebApplication ConfigureAuthenticationProviderUseSwaggerUI(this WebApplication app)
        {
            //--------------------------------------------
            // Enabling swagger for development purposes
            //--------------------------------------------

            IConfiguration configuration = app.Configuration;
            AuthenticationConfiguration authConfiguration = new AuthenticationConfiguration();
            // The section is bound again here because this runs on the built application after
            // service registration and reads app.Configuration directly.
            configuration.Bind("IDP:Authentication", authConfiguration);

            // https://developer.okta.com/blog/2020/03/23/swagger-ui-okta-auth-code-pkce
            app.UseSwaggerUI(config =>
            {
                // Keeps the obtained authorization across browser reloads of the UI.
                config.EnablePersistAuthorization();

                config.SwaggerEndpoint("/swagger/v1/swagger.json", "Version 1.0");

                // An empty prefix serves the Swagger UI at the application root instead of under
                // /swagger.
                config.RoutePrefix = string.Empty;

                //----------
                // OAuth2.0
                //----------

                config.OAuthClientId(authConfiguration.AuthenticationType.UseAzureAd ? authConfiguration.AzureAd.SwaggerClientId : authConfiguration.ADFS.SwaggerClientId);

                // Only UseAzureAd is checked here and for the client id above, so any
                // configuration with it false uses the ADFS values. ADFS takes the API base
                // address as a resource query parameter rather than a scope, which matches the
                // audience that the ADFS bearer setup validates against.
                if (!authConfiguration.AuthenticationType.UseAzureAd)
                {
                    config.OAuthAdditionalQueryStringParams(new Dictionary<string, string>
                                                            {
                                                                { "resource", authConfiguration.WebAPI.WebAPIBaseAddressADFS }
                                                            });
                }


                config.OAuthUsePkce();
                // No scopes are requested, so for ADFS the resource parameter above determines the
                // token's audience.
                config.OAuthScopes(Array.Empty<string>());
                config.OAuthScopeSeparator(" "); // Separate scopes by space(no other options specified) 
                config.ConfigObject.AdditionalItems.Add("syntaxHighlight", false); // Turns off syntax highlighting
                config.ConfigObject.AdditionalItems.Add("theme", "agate"); // Changes syntax highlighting theme (there are only a few to choose from: agate,arta,monokai,nord,obsidian,tomorrow-night)

            });

            return app;
        }
    }
}
