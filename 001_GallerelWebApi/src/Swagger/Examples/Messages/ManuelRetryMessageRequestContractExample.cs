/*
 * Builds the sample ManuelRetryMessageRequestContract that Swagger.Net shows for manual retry
 * requests: pending status, not removed.
 */
using IBSS.Libraries.Contracts.Log.Requests;
using Gallerel.Model.Enums;

using Swagger.Net.Examples;
using Gallerel.Model.Generic;
using IBSS.Libraries.Utils.Extensions;


namespace Gallerel.WebApi.SwaggerExamples.Messages
{
    [ExcludeGeneration]
	public class ManuelRetryMessageRequestContractExample : IExampleProvider<ManuelRetryMessageRequestContract>
    {
        public ManuelRetryMessageRequestContract GetExample()
        {
            // StatusID holds an int, so the enum value is cast; Removed is nullable but set
            // explicitly to false.
            var example = new ManuelRetryMessageRequestContract()
            {
				StatusID = (int)Gallerel.Model.Enums.ReceivedMessageRetryStatus.Pending, /* int */
				Removed = false, /* bool? */

            };
            return example;
        }
    }
}
