/*
 * Marker attribute plus Swagger operation filter. For actions carrying the attribute, the filter
 * documents an If-None-Match request header, ensures a 304 Not Modified response exists, and adds
 * an ETag header to the 304 response and, if present, to the 200 response.
 */
using System;
using System.Linq;
using Swagger.Net;

namespace Gallerel.WebApi.Filters
{
	public class SwaggerResponseHeaderEtagAttribute : Attribute
	{
	}

	public class SwaggerResponseHeaderEtagFilter : IOperationFilter
	{
		void IOperationFilter.Apply(Operation operation, SchemaRegistry schemaRegistry, System.Web.Http.Description.ApiDescription apiDescription)
		{
			var attributes = apiDescription.ActionDescriptor.GetCustomAttributes<SwaggerResponseHeaderEtagAttribute>();
			// Only the presence of the attribute matters; it carries no settings.
			var filter = attributes.FirstOrDefault();
			if (filter != null)
			{
				if (operation.parameters == null)
				{
					operation.parameters = new System.Collections.Generic.List<Swagger.Net.Parameter>();
				}

				operation.parameters.Add(new Swagger.Net.Parameter { name = "If-None-Match", @in = "header", type = "string", description = "HTTP ETag" });

				// An existing 304 entry is reused rather than replaced.
				if (!operation.responses.ContainsKey("304"))
				{
					operation.responses.Add("304", new Response { description = "Not Modified" });
				}

                if(operation.responses["304"].headers == null)
                {
                    operation.responses["304"].headers = new System.Collections.Generic.Dictionary<string, Swagger.Net.Header>();
                }

				// Dictionary.Add throws if an ETag header is already documented on this response.
				operation.responses["304"].headers.Add("ETag", new Header{ description = "HTTP ETag"});

                // The 200 response is not created when it is missing; it only gets the header if
                // it already exists.
                if (operation.responses.ContainsKey("200"))
                {
                    if (operation.responses["200"].headers == null)
                    {
                        operation.responses["200"].headers = new System.Collections.Generic.Dictionary<string, Swagger.Net.Header>();
                    }

                    operation.responses["200"].headers.Add("ETag", new Header { description = "HTTP ETag" });
                }
			}
		}
	}
}
