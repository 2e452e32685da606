// Stand-in for Swagger.Net (not served): only the attribute types the compiled files use, no
// generator. They document the API and change nothing at run time.
using System;
using System.Net;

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
