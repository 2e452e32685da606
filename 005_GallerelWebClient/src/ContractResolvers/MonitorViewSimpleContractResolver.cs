/*
 * Supplies a Json.NET contract resolver for monitor views. MonitorView and five related types
 * (live resources, categories, applications, monitor agents and integrations) are each bound to a
 * simple converter. All other types are serialized with their default contract.
 */
using Gallerel.Model.Api.v4.LiveMonitor;
using Gallerel.Model.Config;
using Newtonsoft.Json.Serialization;
using Gallerel.WebClient.JsonConverters;

namespace Gallerel.WebClient.ContractResolvers
{
	/// <summary>
	///     Contract resolver for certain MonitorViews properties to be serialized. To be used together with
	///     MonitorViewSimpleJsonConverter
	/// </summary>
	public class MonitorViewSimpleContractResolver : DefaultContractResolver
	{
		/// <summary>
		///     Used to create instance on class.
		/// </summary>
		public static readonly MonitorViewSimpleContractResolver Instance = new MonitorViewSimpleContractResolver();

		protected override JsonContract CreateContract(System.Type objectType)
		{
			var contract = base.CreateContract(objectType);

			// LiveResource, from the live-monitor API models, is the one type here whose converter
			// name differs from its type name.
			if (objectType == typeof(MonitorView))
				contract.Converter = new MonitorViewSimpleJsonConverter();
			else if (objectType == typeof(LiveResource))
				contract.Converter = new ResourceSimpleJsonConverter();
			else if (objectType == typeof(Category))
				contract.Converter = new CategorySimpleJsonConverter();
			else if (objectType == typeof(Application))
				contract.Converter = new ApplicationSimpleJsonConverter();
			else if (objectType == typeof(MonitorAgent))
				contract.Converter = new MonitorAgentSimpleJsonConverter();
			else if (objectType == typeof(Integration))
				contract.Converter = new IntegrationSimpleJsonConverter();

			// Unmatched types fall through with the base contract.
			return contract;
		}
	}
}
