using Newtonsoft.Json.Serialization;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Filters;
using Gallerel.WebClient.Attributes.Formatting.Formatters;

namespace Gallerel.WebClient.Attributes {
	/// <summary>
	/// Custom attribute which replaces the json content resolver at the response formatter.
	/// By default, calling DefaultContractResolver determines the way properties will be serialized.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
	public class IMReformattingJsonAttribute : ActionFilterAttribute {

		private readonly IContractResolver[] _formatterTypes;
		/// <summary>
		/// Creates a new instance using the given formatter type.
		/// </summary>
		/// <param name="formatterType"></param>
		public IMReformattingJsonAttribute(Type formatterType) {
			_formatterTypes = new[] {(IContractResolver) Activator.CreateInstance(formatterType)};
		}

		/// <summary>
		/// Creates a new instance using the given formatter types.
		/// </summary>
		/// <param name="formatterTypes"></param>
		public IMReformattingJsonAttribute(Type[] formatterTypes) {
			if (formatterTypes==null || !formatterTypes.Any()) {
				throw new ArgumentException("At least one formatter type must be provided");
			}
			_formatterTypes = new IContractResolver[formatterTypes.Length];
			for (int i = 0; i < formatterTypes.Count(); i++) {
				_formatterTypes[i] = (IContractResolver) Activator.CreateInstance(formatterTypes[i]);
			}
		}
		///<summary>
		///Called by the ASP.NET Web API framework after the action method executes.
		///</summary>
		///<param name="actionExecutedContext">The action executed context.</param>
		public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext) {
			if (actionExecutedContext == null || actionExecutedContext.Response == null)
				return;

			var original = actionExecutedContext.Response.Content as ObjectContent;
			if (original != null && (original.Formatter is JsonMediaTypeFormatter)) {
				var jsonFormatter = new JsonMediaTypeFormatter { SerializerSettings = new Newtonsoft.Json.JsonSerializerSettings(((JsonMediaTypeFormatter)original.Formatter).SerializerSettings) };
				foreach (var formatter in _formatterTypes) {
					// Apply the given formatter using the IMCustomeFormatterApplier
					var resultFormatter = new IMCustomeFormatterApplier(formatter);
					resultFormatter.Apply(jsonFormatter);
				}
				actionExecutedContext.Response.Content = new ObjectContent(original.ObjectType, original.Value, jsonFormatter);
			}
		}

		///<summary>
		///Called by the ASP.NET Web API framework after the action method executes.
		///</summary>
		///<param name="actionExecutedContext">The action executed context.</param>
		///<param name="cancellationToken">Cancellation token.</param>
		///<returns>A <see cref="T:System.Threading.Tasks.Task" /> representing the asynchronous operation.</returns>
		public override Task OnActionExecutedAsync(HttpActionExecutedContext actionExecutedContext, CancellationToken cancellationToken) {
			return base.OnActionExecutedAsync(actionExecutedContext, cancellationToken);
		}
	}
}
