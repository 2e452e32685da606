/*
 * Configures Swagger generation and the Swagger UI on the global Web API configuration, and holds
 * a comparer and filters built on Swagger.Net's extension interfaces. Register builds a single v1
 * document that skips obsolete actions, reads XML comments from App_Data, and runs one schema
 * filter, one document filter and four operation filters. The UI gets an embedded stylesheet, no
 * online validator, example-first model rendering and collapsed models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Swagger.Net;
using Swagger.Net.Application;
using System.Web.Http;
using System.Web.Http.Description;
using static Gallerel.WebApi.App_Start.SwaggerGallerelStyle;
using Gallerel.WebApi.Filters;

namespace Gallerel.WebApi
{
    public class SwaggerConfig
    {
        public static void Register()
        {
            var thisAssembly = typeof(SwaggerConfig).Assembly;

            GlobalConfiguration.Configuration
                .EnableSwagger(c =>
                {
                    // Set API version.
                    c.SingleApiVersion("v1", "Gallerel WebAPI");
                    c.IgnoreObsoleteActions();

                    // XML comments path from SolutionDir is set in .Net project properties Build output

                    c.IncludeXmlComments(GetXmlCommentsPath());

                    // Custom settings.
                    c.SchemaFilter<ApplySkipCreatedChangedTimestapSchemaFilters>();
                    c.IgnoreIsSpecifiedMembers();
                    c.DocumentFilter<LowercaseDocumentFilter>();
                    c.OperationFilter<Swagger.Net.Examples.ExamplesOperationFilter>();
                    c.OperationFilter<Swagger.Net.Examples.DescriptionOperationFilter>();
                    c.OperationFilter<Swagger.Net.Examples.AddResponseHeadersFilter>();
                    c.OperationFilter<SwaggerResponseHeaderEtagFilter>();
        }).EnableSwaggerUi(c =>
                {
                    // The stylesheet is an embedded resource looked up by its full resource name,
                    // so the CSS file must be compiled into this assembly under exactly that name.
                    c.InjectStylesheet(thisAssembly, "Gallerel.WebApi.Content.swagger-im.css", "screen", false);

                    c.ShowExtensions(true);

                    // Stops the UI from sending the spec to the external validator and showing its
                    // badge.
                    c.DisableValidator();

                    c.DefaultModelRendering(DefaultModelRender.Example);
                    // Expand depths of 0 keep each model and the models section collapsed until
                    // the reader opens them.
                    c.DefaultModelExpandDepth(0);
                    c.DefaultModelsExpandDepth(0);
                    c.UImaxDisplayedTags(100);
                    c.UIfilter("''");
                });
        }

        protected static string GetXmlCommentsPath()
        {
            // BaseDirectory is the application root; the XML documentation file must be built to
            // App_Data under this name for IncludeXmlComments to read it.
            return AppDomain.CurrentDomain.BaseDirectory + @"\App_Data\WebApiDocumentation.xml";
        }

        public static bool ResolveVersionSupportByRouteConstraint(ApiDescription apiDesc, string targetApiVersion)
        {
            // Case-insensitive substring test on the route template: template api/V1/items with
            // version v1 returns true, and a template without the version text returns false.
            return apiDesc.Route.RouteTemplate.ToLower().Contains(targetApiVersion.ToLower());
        }

        public class CustomStringComparer : IComparer<string>
        {
            /// <summary>
            /// Sorts the two bare id routes ahead of everything else, /{id} first and /{id}/
            /// second; all other strings follow string.Compare, which is culture-sensitive.
            /// </summary>
            int IComparer<string>.Compare(string x, string y)
            {              
                if (x == y)
                {
                    return 0;
                }

                string[] routes = new string[] { "/{id}", "/{id}/" };

                if (routes.Any(a => a == x) &&
                    routes.Any(a => a == y))
                {

                    // Both are id routes here, ordered by position in the array: Compare(/{id},
                    // /{id}/) gives indexes 0 and 1 and returns -1, and swapped arguments return
                    // 1.
                    if (Array.IndexOf(routes, x) < Array.IndexOf(routes, y))
                    {
                        return -1;
                    }

                    return 1;
                }

                // Exactly one side is an id route at this point, and it sorts first:
                // Compare(/{id}/, /items) returns -1.
                if (routes.Any(a => a == x))
                {
                    return -1;
                }

                if (routes.Any(a => a == y))
                {
                    return 1;
                }

                return string.Compare(x, y);
            }
        }

        private class ApplyDocumentVendorExtensions : IDocumentFilter
        {
            public void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, IApiExplorer apiExplorer)
            {
            }
        }

        public class AssignOAuth2SecurityRequirements : IOperationFilter
        {
            /// <summary>
            /// Applies the specified operation.
            /// </summary>
            /// <param name="operation">The operation.</param>
            /// <param name="schemaRegistry">The schema registry.</param>
            /// <param name="apiDescription">The api description.</param>
            public void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription)
            {
                // Collects Roles from every AuthorizeAttribute in the action's filter pipeline,
                // including global and controller filters, splits them on commas without trimming
                // and removes duplicates: Roles Admin,User plus Admin yield Admin and User.
                var oauthAttributes = apiDescription.ActionDescriptor.GetFilterPipeline()
                    .Select(filterInfo => filterInfo.Instance)
                    .OfType<AuthorizeAttribute>()
                    .SelectMany(attr => attr.Roles.Split(','))
                    .Distinct();

                // Operations with no such attribute get no security entry; otherwise one oauth2
                // requirement listing those roles as scopes is appended, creating the list on
                // first use.
                if (oauthAttributes.Any())
                {
                    if (operation.security == null)
                        operation.security = new List<IDictionary<string, IEnumerable<string>>>();

                    var oAuthRequirements = new Dictionary<string, IEnumerable<string>>
                    {
                        {"oauth2", oauthAttributes}
                    };

                    operation.security.Add(oAuthRequirements);
                }
            }
        }

        private class ApplySchemaVendorExtensions : ISchemaFilter
        {
            /// <summary>
            /// Applies the specified schema.
            /// </summary>
            /// <param name="schema">The schema.</param>
            /// <param name="schemaRegistry">The schema registry.</param>
            /// <param name="type">The type.</param>
            public void Apply(Schema schema, SchemaRegistry schemaRegistry, Type type)
            {
                if (schema.properties != null)
                {
                    foreach (var prop in schema.properties)
                    {
                        // Example values are chosen by format alone: every int32 property shows
                        // 123 and every double shows 9858.216, while other formats keep whatever
                        // example they had.
                        switch (prop.Value.format)
                        {
                            case "int32":
                                prop.Value.example = 123;
                                break;
                            case "double":
                                prop.Value.example = 9858.216;
                                break;
                        }
                    }
                }
            }
        }
    }
}
