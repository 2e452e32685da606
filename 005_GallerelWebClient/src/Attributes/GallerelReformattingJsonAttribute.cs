/*
 * Web API action filter that re-serializes a JSON action result with contract resolvers named at
 * the attribute site. Resolver instances are built once from the given types when the attribute is
 * constructed. After the action runs, the negotiated JSON formatter's settings are copied, each
 * resolver is applied to the copy through IMCustomeFormatterApplier, and the response content is
 * rebuilt around that copy.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using Gallerel.WebClient.Attributes.Formatting.Formatters;

using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Filters;

namespace Gallerel.WebClient.Attributes
{
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Method)]
    public class GallerelReformattingJsonAttribute : ActionFilterAttribute
    {
        private readonly IContractResolver[] _formatterTypes;

        public GallerelReformattingJsonAttribute(System.Type formatterType)   
        {
            // Activator needs a public parameterless constructor, and the cast throws if the type
            // is not an IContractResolver; this one instance then serves every request the
            // attribute handles.
            _formatterTypes = new IContractResolver[] { (IContractResolver)System.Activator.CreateInstance(formatterType) };
        }

        public GallerelReformattingJsonAttribute(System.Type[] formatterTypes)
        {
            // Unlike the single-type constructor, a null or empty array is rejected up front.
            if (formatterTypes == null || !formatterTypes.Any())
                throw new System.ArgumentException("At least one formatter type must be provided");

            _formatterTypes = new IContractResolver[formatterTypes.Length];
            for (int i = 0; i < formatterTypes.Count(); i++)
            {
                _formatterTypes[i] = (IContractResolver)System.Activator.CreateInstance(formatterTypes[i]);
            }
        }

        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            // Without a response there is nothing to reformat, so the context is left as it is.
            if (actionExecutedContext == null || actionExecutedContext.Response == null)
                return;
            var content = actionExecutedContext.Response.Content as ObjectContent;

            if (content != null && content.Formatter is JsonMediaTypeFormatter)
            {
                var formatter = CopyFormatter((JsonMediaTypeFormatter)content.Formatter);
                //all the attributes to apply
                foreach (var type in _formatterTypes)
                {
                    // Each applier overwrites ContractResolver, so with types {A, B} the copy ends
                    // up using B.
                    var settings = new IMCustomeFormatterApplier(type);
                    settings.Apply(formatter);
                }
                // Rebuilding the content with the same type and value makes serialization go
                // through the copied formatter.
                actionExecutedContext.Response.Content = new ObjectContent(content.ObjectType, content.Value, formatter);
            }
        }

        // A copy of the negotiated formatter, so the shared global formatter keeps its settings.
        private static JsonMediaTypeFormatter CopyFormatter(JsonMediaTypeFormatter source)
        {
            return new JsonMediaTypeFormatter { SerializerSettings = new JsonSerializerSettings(source.SerializerSettings) };
        }

        public override Task OnActionExecutedAsync(HttpActionExecutedContext actionExecutedContext, CancellationToken cancellationToken)
        {
            return base.OnActionExecutedAsync(actionExecutedContext, cancellationToken);
        }

    }
}
