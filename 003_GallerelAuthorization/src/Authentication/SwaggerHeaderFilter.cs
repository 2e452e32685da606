/*
 * Adds a required Origin header parameter to each operation in the generated OpenAPI document, so
 * Swagger UI asks for it on every request.
 */
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Gallerel.Authorization.Authentication
{
    ///<inheritdoc/>
    public class SwaggerHeaderFilter : IOperationFilter
    {
        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            // Operations without parameters can have a null list, so one is created before adding.
            if (operation.Parameters == null)
            {
                operation.Parameters = new List<OpenApiParameter>();
            }

            operation.Parameters.Add(new OpenApiParameter
            {
                Name = "Origin",
                In = ParameterLocation.Header,
                Required = true
            });
        }
    }
}
