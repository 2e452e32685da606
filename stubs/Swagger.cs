// Stand-in for Swagger.Net (not served): the attribute types, the configuration that SwaggerConfig
// calls, the document filter, operation filter and schema filter interfaces and the members of the
// document model that the project's filters touch. It generates nothing: no document, no UI; the
// configuration calls are accepted and change nothing at run time.
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.Description;

namespace Swagger.Net.Annotations
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class SwaggerResponseAttribute : Attribute
    {
        public SwaggerResponseAttribute(HttpStatusCode statusCode, string description = null, Type type = null)
        {
            StatusCode = (int)statusCode;
            Description = description;
            Type = type;
        }

        public int StatusCode { get; }

        public string Description { get; set; }

        public Type Type { get; set; }
    }

    /// <summary>
    /// An example value of a parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class SwaggerExampleAttribute : Attribute
    {
        public SwaggerExampleAttribute(string parameterName, string example)
        {
            ParameterName = parameterName;
            Example = example;
        }

        public string ParameterName { get; }

        public string Example { get; }
    }
}

namespace Swagger.Net.Examples
{
    /// <summary>
    /// Gives an example of a request body.
    /// </summary>
    public interface IExamplesProvider
    {
        object GetExamples();
    }
}

namespace Swagger.Net.Annotations
{
    /// <summary>
    /// The example of a request type, given by an IExamplesProvider type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class SwaggerRequestExampleAttribute : Attribute
    {
        public SwaggerRequestExampleAttribute(Type requestType, Type examplesProviderType)
        {
            RequestType = requestType;
            ExamplesProviderType = examplesProviderType;
        }

        public Type RequestType { get; }

        public Type ExamplesProviderType { get; }
    }
}

namespace Swagger.Net
{
    public class SwaggerDocument
    {
        public IDictionary<string, PathItem> paths;
    }

    public class PathItem
    {
    }

    public class Operation
    {
        public IList<Parameter> parameters;

        public IDictionary<string, Response> responses;

        public IList<IDictionary<string, IEnumerable<string>>> security;
    }

    public class Parameter
    {
        public string name;

        public string @in;

        public string type;

        public string description;
    }

    public class Response
    {
        public string description;

        public IDictionary<string, Header> headers;
    }

    public class Header
    {
        public string description;
    }

    public class Schema
    {
        public IDictionary<string, Schema> properties;

        public string format;

        public object example;
    }

    public class SchemaRegistry
    {
    }

    public interface IDocumentFilter
    {
        void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, IApiExplorer apiExplorer);
    }

    public interface IOperationFilter
    {
        void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription);
    }

    public interface ISchemaFilter
    {
        void Apply(Schema schema, SchemaRegistry schemaRegistry, Type type);
    }
}

namespace Swagger.Net.Application
{
    public static class HttpConfigurationExtensions
    {
        /// <summary>
        /// Runs the configuration; no document is generated.
        /// </summary>
        public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration httpConfig, Action<SwaggerDocsConfig> configure)
        {
            configure(new SwaggerDocsConfig());
            return new SwaggerEnabledConfiguration();
        }
    }

    public class SwaggerEnabledConfiguration
    {
        /// <summary>
        /// Runs the configuration; no UI is served.
        /// </summary>
        public void EnableSwaggerUi(Action<SwaggerUiConfig> configure) => configure(new SwaggerUiConfig());
    }

    public class SwaggerDocsConfig
    {
        public void SingleApiVersion(string version, string title) { }

        public void IgnoreObsoleteActions() { }

        public void IncludeXmlComments(string xmlCommentsPath) { }

        public void IgnoreIsSpecifiedMembers() { }

        public void SchemaFilter<TFilter>() where TFilter : ISchemaFilter, new() { }

        public void DocumentFilter<TFilter>() where TFilter : IDocumentFilter, new() { }

        public void OperationFilter<TFilter>() where TFilter : IOperationFilter, new() { }
    }

    public enum DefaultModelRender
    {
        Example
    }

    public class SwaggerUiConfig
    {
        public void InjectStylesheet(Assembly resourceAssembly, string resourceName, string media, bool isExternal) { }

        public void ShowExtensions(bool value) { }

        public void DisableValidator() { }

        public void DefaultModelRendering(DefaultModelRender modelRendering) { }

        public void DefaultModelExpandDepth(int depth) { }

        public void DefaultModelsExpandDepth(int depth) { }

        public void UImaxDisplayedTags(int count) { }

        public void UIfilter(string filter) { }
    }
}

namespace Swagger.Net.Examples
{
    /// <summary>
    /// Would add the request and response examples of [SwaggerRequestExample] to an operation.
    /// </summary>
    public class ExamplesOperationFilter : IOperationFilter
    {
        public void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription) { }
    }

    /// <summary>
    /// Would add descriptions of the request and response types to an operation.
    /// </summary>
    public class DescriptionOperationFilter : IOperationFilter
    {
        public void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription) { }
    }

    /// <summary>
    /// Would add the response headers of [SwaggerResponseHeader] to an operation.
    /// </summary>
    public class AddResponseHeadersFilter : IOperationFilter
    {
        public void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription) { }
    }
}
