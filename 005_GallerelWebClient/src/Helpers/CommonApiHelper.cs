namespace Gallerel.WebClient.Helpers
{
	using IBSS.Libraries.Api;
	using IBSS.Libraries.Api.Extensions;
	using Gallerel.Model.Config;
	using IBSS.Libraries.Models.Generic.Api.Collection_Json;
	using Newtonsoft.Json;
	using System.Collections.Generic;
	using System.Configuration;

	/// <summary>
	/// Class CommonApiHelper.
	/// </summary>
	public static class CommonApiHelper
	{
		/// <summary>
		/// Read once when the type is first used; a missing WebApiBaseAddress setting makes
		/// ToString throw and breaks the whole class.
		/// </summary>
		private static readonly string _webApiBaseAddress = ConfigurationManager.AppSettings["WebApiBaseAddress"].ToString();

		/// <summary>
		/// Gets the mathematical operators.
		/// </summary>
		/// <returns>List&lt;MathematicalOperator&gt;.</returns>
		public static List<MathematicalOperator> GetMathematicalOperators()
		{
			var cacheKey = $"api/MathematicalOperators";

			Cache cache = new Cache();

			// Fetch from cache, or save execution time by caching.
			var items = (List<MathematicalOperator>)cache.Get(cacheKey);
			// On a cache miss the list is fetched and cached for 3600 seconds, so operator changes
			// on the server can take up to an hour to show up.
			if (items == null)
			{
				// Setup connection manager
				var apiConnectionManager = new ApiConnectionManager(_webApiBaseAddress, "")
				{
					UseDefaultCredentials = true
				};

				// Consume API
				var collection = apiConnectionManager.GetRequest("api/MathematicalOperators");

				// Cache HTTP Response in application memory
				ApiCollection apiCollection = JsonConvert.DeserializeObject<ApiCollection>(collection.Body);
				// If the response body does not deserialize, this line throws and nothing is
				// cached, so the next call tries again.
				items = apiCollection.ToObject<List<MathematicalOperator>>();

				cache.Add(cacheKey, items, CachePriority.Normal, 3600);
			}

			return items;
		}

		/// <summary>
		/// Gets the logical-operators.
		/// </summary>
		/// <returns>List&lt;LogicalOperator&gt;.</returns>
		public static List<LogicalOperator> GetLogicalOperators()
		{
			var cacheKey = $"api/LogicalOperators";

			Cache cache = new Cache();

			// Fetch from cache, or save execution time by caching.
			var items = (List<LogicalOperator>)cache.Get(cacheKey);
			// Same pattern as the mathematical operators: one API call per miss, then cached for
			// an hour.
			if (items == null)
			{
				// Setup connection manager
				var apiConnectionManager = new ApiConnectionManager(_webApiBaseAddress, "")
				{
					UseDefaultCredentials = true
				};

				// Consume API
				var collection = apiConnectionManager.GetRequest("api/LogicalOperators");

				// Cache HTTP Response in application memory
				ApiCollection apiCollection = JsonConvert.DeserializeObject<ApiCollection>(collection.Body);
				items = apiCollection.ToObject<List<LogicalOperator>>();

				cache.Add(cacheKey, items, CachePriority.Normal, 3600);
			}

			return items;
		}

		/// <summary>
		/// Boolean if LogAgent Type is BizTalk.
		/// </summary>
		/// <param name="logAgentValueId">The log agent value.</param>
		/// <returns><c>true</c> if the log agent is a BizTalk log agent.</returns>
		public static bool IsLogAgentBizTalkLogAgent(long logAgentValueId)
		{
			// Keyed per value id, so each log agent has its own cache entry.
			var cacheKey = $"IsLogAgentBizTalkLogAgent_{logAgentValueId}";
			bool isLogAgentBizTalkLogAgent = false;

			Cache cache = new Cache();

			// Fetch from cache, or save execution time by caching.
			var logAgent = cache.Get(cacheKey);
			if (logAgent == null)
			{
				// Setup connection manager
				var apiConnectionManager = new ApiConnectionManager(_webApiBaseAddress, "")
				{
					UseDefaultCredentials = true
				};

				// Consume API
				var collection = apiConnectionManager.GetRequest($"api/LogAgents/GetByValueId?logAgentValueId={logAgentValueId}");

				// Cache HTTP Response in application memory
				ApiCollection apiCollection = JsonConvert.DeserializeObject<ApiCollection>(collection.Body);
				logAgent = apiCollection.ToObject<LogAgent>();

				// Only a found agent is cached, and only for 120 seconds. A miss is not cached, so
				// unknown ids hit the API on every call.
				if (logAgent != null)
				{
					cache.Add(cacheKey, logAgent, CachePriority.Normal, 120);
				}
				else
				{
					// A plain object placeholder makes the type check below fail, so an unknown
					// agent yields false.
					logAgent = new object();
				}
			}

			// An exact type match; a subclass of LogAgent would also yield false.
			if (logAgent != null && logAgent.GetType() == typeof(LogAgent))
			{
				if (((LogAgent)logAgent).BizTalkLogAgent != null)
				{
					isLogAgentBizTalkLogAgent = true;
				}
				else
				{
					isLogAgentBizTalkLogAgent = false;
				}
			}

			return isLogAgentBizTalkLogAgent;
		}

	}
}
