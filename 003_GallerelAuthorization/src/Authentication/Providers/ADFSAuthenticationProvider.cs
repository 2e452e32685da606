using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Net.Http.Headers;
using Gallerel.Authorization.Authentication.Abstractions;
using Gallerel.Authorization.Authentication.Handlers.HttpHandlers;
using Gallerel.Model.Authentication;
using System.Net.Http;
using System.Text;


namespace Gallerel.Authorization.Authentication.Providers
{
    /// <summary>
    /// ADFS Authentication provider
    /// </summary>
    public class ADFSAuthenticationProvider : IAuthenticationProvider
    {
        /// <summary>
        /// Setup ADFS IDp for Web Client
        /// </summary>
        /// <param name="services"></param>
        /// <param name="configuration"></param>
        /// <param name="authenticationConfiguration"></param>
        /// <returns></returns>
        public IServiceCollection RegisterWebClientIDP(IServiceCollection services, IConfiguration configuration, AuthenticationConfiguration authenticationConfiguration)
        {
            services.AddAuthentication(options =>
            {
                // Cookies keep the signed-in session, while OpenID Connect is used only for
                // challenges when no cookie is present.
                options.DefaultScheme = "Cookies";
                options.DefaultChallengeScheme = "OpenIdConnect";
            })
            .AddCookie(options =>
            {
                //login: /account/signin
                //logut: /account/signout

                //Where the user is redirected when their request cannot be granted due to their login status. Default /account/accessdenied
                options.AccessDeniedPath = "/";

            })
            .AddOpenIdConnect(options =>
            {
                //--------------
                // Common part
                //---------------

                options.MetadataAddress = authenticationConfiguration.ADFS.MetadataAddress;
                options.ClientId = authenticationConfiguration.ADFS.ClientId;
                options.ClientSecret = authenticationConfiguration.ADFS.ClientSecret;
                // Must match the cookie scheme name above, or the sign-in result would have no
                // handler to store it.
                options.SignInScheme = "Cookies";
                options.RequireHttpsMetadata = true;
                options.ResponseType = "code";
                options.UsePkce = true;
                options.ResponseMode = "form_post";
                // Clears the default scopes so that only openid is requested, and the API is
                // selected through Resource instead.
                options.Scope.Clear();
                // This value must equal the audience the API accepts, because tokens are issued
                // for this resource.
                options.Resource = authenticationConfiguration.WebAPI.WebAPIBaseAddressADFS;
                options.Scope.Add("openid");
                // Saved tokens are stored in the cookie, where the handler below can read them for
                // outgoing API calls.
                options.SaveTokens = true;
                options.SignedOutRedirectUri = "https://localhost:7189/";

            });

            //----------------------------------
            // HttpClients for WebClientProject
            //----------------------------------

            services.AddTransient<BearerTokenHandler>();

            // We inject this into Web.Client Project

            services.AddHttpClient("WebApiClient", client =>
            {
                // The API base address is used both as the client base URI and as the ADFS
                // resource id, so changing it affects token audience too.
                client.BaseAddress = new Uri(authenticationConfiguration.WebAPI.WebAPIBaseAddressADFS);
                // Clearing first leaves Accept as the only default header on this client.
                client.DefaultRequestHeaders.Clear();
                client.DefaultRequestHeaders.Add(HeaderNames.Accept, "application/json");

            })
            .AddHttpMessageHandler<BearerTokenHandler>();

            return services;
        }

        /// <summary>
        /// Setup ADFS IDp for WebAPI
        /// </summary>
        /// <param name="services"></param>
        /// <param name="configuration"></param>
        /// <param name="authenticationConfiguration"></param>
        /// <returns></returns>
        public IServiceCollection RegisterWebAPIIDP(IServiceCollection services, IConfiguration configuration, AuthenticationConfiguration authenticationConfiguration)
        {

            // Bearer is the default scheme, so API requests authenticate from the Authorization
            // header, not the cookie.
            services.AddAuthentication("Bearer")
                .AddJwtBearer("Bearer", options =>
                {
                    options.MetadataAddress = authenticationConfiguration.ADFS.MetadataAddress;

                    options.Authority = authenticationConfiguration.ADFS.Authority;

                    // Tokens must be signed with the identity provider's published keys, have the
                    // listed issuer, and be for the API base address as audience.
                    options.TokenValidationParameters = new TokenValidationParameters
                    {
                        ValidIssuer = authenticationConfiguration.ADFS.ValidIssuer,
                        ValidAudiences = new List<string>() { authenticationConfiguration.WebAPI.WebAPIBaseAddressADFS }, // WebAPI Base address used as Resource-parameter
                        RequireSignedTokens = true,
                        ValidateAudience = true,
                        ValidateIssuerSigningKey = true
                    };

                    // This handler currently reads the context and changes nothing, so validated
                    // tokens pass through unchanged.
                    options.Events = new JwtBearerEvents()
                    {
                        //https://stackoverflow.com/questions/36448543/jwtbearerauthentication-with-roles/47079288

                        OnTokenValidated = context =>
                        {

                            var httpContext = context.HttpContext;
                            var principal = context.Principal;

                            return Task.CompletedTask;
                        }
                    };

                })
                .AddCookie("Cookies", options =>
                {
                    //login: /account/signin
                    //logut: /account/signout

                    //Where the user is redirected when their request cannot be granted due to their login status. Default /account/accessdenied
                    options.AccessDeniedPath = "/";

                });


            return services;
        }
    }
}
