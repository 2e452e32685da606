/*
 * Re-serializes a controller action's JSON object content using a per-response copy of the JSON
 * formatter adjusted by one or more contract resolvers. Each constructor instantiates every given
 * type once, when the attribute is created, and casts it to IContractResolver. OnActionExecuted
 * then hands each resolver, in array order, to IMCustomeFormatterApplier against the copied
 * formatter, and replaces the response content with a new ObjectContent bound to that copy. A
 * missing response, non-object content or a non-JSON formatter leaves the response unchanged.
 */
using Gallerel.WebApi.Attributes.Formatting.Formatters;
using Newtonsoft.Json.Serialization;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Filters;

namespace Gallerel.WebApi.Attributes
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    internal class GallerelReformattingJsonAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Built once per attribute instance and reused for every response this attribute filters.
        /// </summary>
        private readonly IContractResolver[] _formatterTypes;

        public GallerelReformattingJsonAttribute(Type formatterType)
        {
            // Activator needs a public parameterless constructor, and a type that is not an
            // IContractResolver fails the cast here, when the attribute is built.
            _formatterTypes = new[] { (IContractResolver)Activator.CreateInstance(formatterType) };
        }

        public GallerelReformattingJsonAttribute(Type[] formatterTypes)
        {
            // A null or empty array is rejected, so at least one resolver is applied.
            if (formatterTypes == null || !formatterTypes.Any())
            {
                throw new ArgumentException("At least one formatter type must be provided");
            }
            _formatterTypes = new IContractResolver[formatterTypes.Length];

            for (int i = 0; i < formatterTypes.Count(); i++)
            {
                _formatterTypes[i] = (IContractResolver)Activator.CreateInstance(formatterTypes[i]);
            }
        }
       
        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            if (actionExecutedContext?.Response == null)
                return;

            var content = actionExecutedContext.Response.Content as System.Net.Http.ObjectContent;
            if (content != null && content.Formatter is System.Net.Http.Formatting.JsonMediaTypeFormatter)
            {
                // A copy of the negotiated formatter, so the shared global formatter keeps its settings.
                var formatter = new System.Net.Http.Formatting.JsonMediaTypeFormatter { SerializerSettings = new Newtonsoft.Json.JsonSerializerSettings(((System.Net.Http.Formatting.JsonMediaTypeFormatter)content.Formatter).SerializerSettings) };
                // Each applier works on the same formatter copy, in the order the types were
                // given.
                foreach (IContractResolver formatterType in _formatterTypes)
                {
                    IMCustomeFormatterApplier applier = new IMCustomeFormatterApplier(formatterType);
                    applier.Apply(formatter);
                }

                // The content is rebuilt so the response is serialized with the copy as changed
                // above.
                actionExecutedContext.Response.Content = new System.Net.Http.ObjectContent(content.ObjectType, content.Value, formatter);
            }
            
        }

        public override Task OnActionExecutedAsync(HttpActionExecutedContext actionExecutedContext, CancellationToken cancellationToken)
        {
            return base.OnActionExecutedAsync(actionExecutedContext, cancellationToken);
        }
    }
}
