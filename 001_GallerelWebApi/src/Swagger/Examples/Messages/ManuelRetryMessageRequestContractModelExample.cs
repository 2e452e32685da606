/*
 * Supplies the Swagger.Net sample for ManuelRetryMessageRequestContractModel by wrapping the
 * contract sample with the current API version and an empty user message.
 */
using IBSS.Libraries.Contracts.Log.Requests;

using Swagger.Net.Examples;
using Gallerel.Model.Generic;
using IBSS.Libraries.Utils.Extensions;


namespace Gallerel.WebApi.SwaggerExamples.Messages
{
    [ExcludeGeneration]
	public class ManuelRetryMessageRequestContractModelExample : IExampleProvider<ManuelRetryMessageRequestContractModel>
    {
        public ManuelRetryMessageRequestContractModel GetExample()
        {
            // Reusing the contract example keeps both samples identical in their inner object.
            var manuelRetryMessageRequestContract = new ManuelRetryMessageRequestContractExample().GetExample();
            var example = new ManuelRetryMessageRequestContractModel()
            {
				Object = manuelRetryMessageRequestContract, 
				Version = Versioning.ApiVersion,
				UserMessage = string.Empty,

            };
            return example;
        }
    }
}
