/*
 * Configures Swagger document generation for the API: one "v1" document, an OAuth2
 * authorization-code security scheme built from the "IDP:Authentication" configuration section, a
 * global requirement for that scheme, example filters and XML documentation comments.
 * ConfigureSwaggerGen drives the setup and calls ConfigureSwaggerSecurityDefinition, which picks
 * the identity provider from the bound settings and passes its URLs and scopes to
 * AddSecurityDefenitionforGallerelSwaggerWebApi. The requirement refers to the scheme by the id
 * "oauth2", so the definition and the requirement must keep the same id.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Swashbuckle.AspNetCore.SwaggerGen;
using Microsoft.OpenApi.Models;
using Gallerel.Model.Authentication;
using Gallerel.Model.Config;
using System.Collections.Generic;
using Swashbuckle.AspNetCore.Filters;

namespace Gallerel.WebAPI.DependencyInjection
{
    public static class SwaggerGenCollectionExtenstions
    {
        public static void ConfigureSwaggerGen(this IServiceCollection services, WebApplicationBuilder builder)
        {
            services.AddSwaggerGen(swaggerGenOptions =>
            {
                swaggerGenOptions.SwaggerDoc("v1", new OpenApiInfo
                {
                    Version = "v1",
                    Title = "Gallerel WebAPI",
                });

                swaggerGenOptions.ConfigureSwaggerSecurityDefinition(builder);

                // Make it possible to add a token i swagger UI
                swaggerGenOptions.AddSecurityRequirement(new OpenApiSecurityRequirement {
                    {
                        new OpenApiSecurityScheme {
                            // The empty scope list attached to this reference means the
                            // requirement asks for no particular scopes.
                            Reference = new OpenApiReference {
                                Id   = "oauth2",
                                Type = ReferenceType.SecurityScheme
                            }
                        },
                        new List<string>()
                    }
                });

                // https://github.com/mattfrear/Swashbuckle.AspNetCore.Filters
                swaggerGenOptions.ExampleFilters();

                // To be able to use description generated from the xml comments
                var xmlFileName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".xml";
                // The XML file is named after the executing assembly and is read from the
                // application's base directory, so it must exist there; controller-level XML
                // comments are left out.
                swaggerGenOptions.IncludeXmlComments(
                    Path.Combine(AppContext.BaseDirectory, xmlFileName), includeControllerXmlComments: false
                );
            });
        }

        private static SwaggerGenOptions ConfigureSwaggerSecurityDefinition(
            this SwaggerGenOptions swaggerGenOptions,
            WebApplicationBuilder builder
            )
        {
            var authConfig = new AuthenticationConfiguration();
            builder.Configuration.Bind(
                "IDP:Authentication",
                authConfig);

            // Azure AD wins when both flags are set, and it is the only branch that offers scopes,
            // one read and one write scope; when neither flag is set, no security definition is
            // added.
            if (authConfig.AuthenticationType.UseAzureAd)
            {
                AddSecurityDefenitionforGallerelSwaggerWebApi(swaggerGenOptions, authConfig.AzureAd.AuthorizationUrl, authConfig.AzureAd.TokenUrl, new Dictionary<string, string> {
                    {"api://00000000-0000-0000-0000-000000000000/read", ""},
                    {"api://00000000-0000-0000-0000-000000000000/write", ""},
                });
            }
            else if (authConfig.AuthenticationType.UseADFS)
            {
                // ADFS gets an empty scope dictionary, so the Swagger UI offers no scopes to
                // choose.
                AddSecurityDefenitionforGallerelSwaggerWebApi(swaggerGenOptions, authConfig.ADFS.AuthorizationUrl, authConfig.ADFS.TokenUrl, new Dictionary<string, string>());
            }

            return swaggerGenOptions;
        }

        private static void AddSecurityDefenitionforGallerelSwaggerWebApi(SwaggerGenOptions swaggerGenOptions, string AuthorizationUrl, string TokenUrl, Dictionary<string, string> scopes)
        {
            // new Uri throws if either configured URL is null or is not a valid absolute URI.
            swaggerGenOptions.AddSecurityDefinition("oauth2", new OpenApiSecurityScheme
            {
                Type = SecuritySchemeType.OAuth2,
                Flows = new OpenApiOAuthFlows
                {
                    AuthorizationCode = new OpenApiOAuthFlow
                    {
                        AuthorizationUrl = new Uri(AuthorizationUrl),
                        TokenUrl = new Uri(TokenUrl),
                        Scopes = scopes
                    }
                }
            });
        }
    }
}
