/*
 * Supplies a Json.NET contract resolver that attaches a dedicated simple converter to each of nine
 * config model types. Serializing a LogView, and the listed objects it references, therefore goes
 * through those converters. Every other type keeps its default contract.
 */
using Gallerel.Model.Config;
using Newtonsoft.Json.Serialization;
using Gallerel.WebClient.JsonConverters;

namespace Gallerel.WebClient.ContractResolvers
{
	/// <summary>
	///     Contract resolver for certain LogViews properties to be serialized. To be used together with
	///     LogViewSimpleJsonConverter
	/// </summary>
	public class LogViewSimpleContractResolver : DefaultContractResolver
	{
		/// <summary>
		///     Used to create instance on class.
		/// </summary>
		public static readonly LogViewSimpleContractResolver Instance = new LogViewSimpleContractResolver();

		/// <summary>
		/// DefaultContractResolver caches the contracts it creates per resolver instance, so
		/// reusing the shared Instance means this runs once per type rather than on every
		/// serialization.
		/// </summary>
		protected override JsonContract CreateContract(System.Type objectType)
		{
			var contract = base.CreateContract(objectType);

			// The model's System type is written fully qualified because the bare name would
			// resolve to the System namespace; the file has no using System directive, so Type is
			// qualified as well.
			if (objectType == typeof(LogView))
				contract.Converter = new LogViewSimpleJsonConverter();
			else if (objectType == typeof(Integration))
				contract.Converter = new IntegrationSimpleJsonConverter();
			else if (objectType == typeof(Service))
				contract.Converter = new ServiceSimpleJsonConverter();
			else if (objectType == typeof(Contract))
				contract.Converter = new ContractSimpleJsonConverter();
			else if (objectType == typeof(MessageType))
				contract.Converter = new MessageTypeSimpleJsonConverter();
			else if (objectType == typeof(EndPoint))
				contract.Converter = new EndPointSimpleJsonConverter();
			else if (objectType == typeof(Gallerel.Model.Config.System))
				contract.Converter = new SystemSimpleJsonConverter();
			else if (objectType == typeof(LogAgent))
				contract.Converter = new LogAgentSimpleJsonConverter();
			else if (objectType == typeof(EndPointType))
				contract.Converter = new EndPointTypeSimpleJsonConverter();

			// A type that matches no branch returns the base contract unchanged.
			return contract;
		}
	}
}
