namespace Gallerel.WebClient.Helpers
{
	using Flurl;
	using IBSS.Libraries.Models.Generic.Api.Collection_Json;
	using Newtonsoft.Json;
	using Gallerel.WebClient.Common;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Net;
	using System.Net.Http;
	using System.Security.Principal;
	using System.Text;
	using System.Threading.Tasks;
	using NullValueHandling = Flurl.NullValueHandling;

	/// <summary>
	/// Fluent builder for back-end API URLs. Instances keep URL state, so use a new one, or go
	/// through Api, for each request.
	/// </summary>
	internal class NAgent
	{
		internal NAgent Api
		{
			// Every access resets Url to base plus "api", dropping any path or query from an
			// earlier chain. Start each chain with Api.
			get
			{
				Url = new Url(this._controller.WebApiBaseAddress);
				Url.AppendPathSegment("api");

				return this;
			}
		}

		internal IApiCallController _controller;

		internal NAgent(IApiCallController controller)
		{
			this._controller = controller;
		}

		/// <summary>
		/// Status, ETag and header outputs are discarded; only the deserialized body is returned.
		/// </summary>
		internal T Get<T>()
		{
			HttpStatusCode statusCode;
			String eTag;

			Dictionary<String, String> headers;
			return this.To<T>(ApiData(HttpMethod.Get, null, out statusCode, out eTag, out headers));
		}

		/// <summary>
		/// Converts the specified stream to the requested type.
		/// </summary>
		/// <typeparam name="T">The object type.</typeparam>
		/// <param name="stream">The stream.</param>
		/// <returns>The converted message response.</returns>
		private T To<T>(Stream stream)
		{
			// ApiData returns null for an empty body, and the StreamReader
			// constructor then throws ArgumentNullException.
			using (StreamReader sr = new StreamReader(stream))
			using (JsonReader reader = new JsonTextReader(sr))
			{
				JsonSerializer serializer = new JsonSerializer()
				{
					DateParseHandling = DateParseHandling.DateTimeOffset,
					DateFormatHandling = DateFormatHandling.IsoDateFormat,
					DateTimeZoneHandling = DateTimeZoneHandling.Utc,
					ReferenceLoopHandling = ReferenceLoopHandling.Ignore
				};
				// The payload is expected to be a collection+json envelope, which is unwrapped
				// into T.
				ApiCollection apiCollection = serializer.Deserialize<ApiCollection>(reader);
				return apiCollection.ToObject<T>();
			}
		}

		// Query parameter
		internal NAgent Q(String name,
						Object value)
		{
			// Booleans are lowercased, for example true instead of True, so the query string
			// matches what the API expects.
			if (value is Boolean)
			{
				this.Url.SetQueryParam(name, value.ToString().ToLower(), nullValueHandling: NullValueHandling.Remove);
			}
			else
			{
				// A null value removes the parameter instead of sending it empty.
				this.Url.SetQueryParam(name, value, nullValueHandling: NullValueHandling.Remove);
			}

			return this;
		}

		// Filter parameter
		internal NAgent Filter(String filter)
		{
			this.Url.SetQueryParam("filter", filter, nullValueHandling: NullValueHandling.Remove);

			return this;
		}

		// Pagination parameters
		// includeDeleted, numberOfItems, page
		internal NAgent Pagination(Boolean includeDeleted,
								   Int32 numberOfItems,
								   Int32 page)
		{
			// All three parameters are always set; page and count are sent even when zero.
			this.Url.SetQueryParam("includeDeleted", includeDeleted.ToString().ToLower(), nullValueHandling: NullValueHandling.Remove);
			this.Url.SetQueryParam("numberOfItems", numberOfItems, nullValueHandling: NullValueHandling.Remove);
			this.Url.SetQueryParam("page", page, nullValueHandling: NullValueHandling.Remove);

			return this;
		}

		internal NAgent LogViews(Int32? logViewId = null)
		{
			this.Url.AppendPathSegment("LogViews");

			// Conditional concatenation of ID
			this.AddIdIfSet(logViewId);

			return this;
		}

		private void AddIdIfSet(Int32? id)
		{
			if (id.HasValue)
			{
				// Only set ids are added, so LogViews(5) gives api/LogViews/5 and LogViews() gives
				// api/LogViews.
				this.Url.AppendPathSegment(id.Value);
			}
		}

		internal async Task<T> GetAsync<T>()
		{
			// In order to preserve Identy, we need to access this inside the threaded call.
			WindowsIdentity impersonatedUser = WindowsIdentity.GetCurrent();
			// The identity is captured on the calling thread, because a thread-pool thread would
			// run under the process identity, not the caller's.
			return await Task.Factory.StartNew<T>(() =>
			{
				// Impersonating inside the task makes UseDefaultCredentials send the caller's
				// Windows credentials.
				using (impersonatedUser)
				using (impersonatedUser.Impersonate())
				{
					return this.Get<T>();
				}
			});
		}

		// For URL: /api/Settings/
		// Settings object is located in the config.db
		public NAgent Settings()
		{
			this.Url.AppendPathSegment("Settings");

			return this;
		}

		// /api/ActiveParts/ [GET]
		internal NAgent ActiveParts()
		{
			this.Url.AppendPathSegment("ActiveParts");

			return this;
		}

		// Resources [GET]
		internal NAgent Resources(Int32? resourceid = null)
		{
			this.Url.AppendPathSegment("Resources");

			// Conditional concatenation of ID
			this.AddIdIfSet(resourceid);

			return this;
		}

		// /api/MonitorEvents/ [GET]
		internal NAgent MonitorEvents()
		{
			this.Url.AppendPathSegment("MonitorEvents");

			return this;
		}

		// /api/MonitorViews/ [GET]
		// api/MonitorViews/1
		internal NAgent MonitorViews(Int32? monitorViewId = null)
		{
			this.Url.AppendPathSegment("MonitorViews");

			// Conditional concatenation of ID
			this.AddIdIfSet(monitorViewId);

			return this;
		}

		/// <summary>
		/// Sends a HTTP request to the specified URL.<br />
		/// Returns the contents requested in the form of a <see cref="System.IO.Stream" />
		/// </summary>
		/// <param name="method">The HTTP method to use in the <see cref="System.Net.HttpWebRequest" />.</param>
		/// <param name="statusCode">The status code of the <see cref="System.Net.HttpWebResponse" />.</param>
		/// <param name="data">The data to send. Optional</param>
		/// <param name="eTag">The optional ETag of the response, if available.</param>
		/// <returns>The response from the server.</returns>
		private Stream ApiData(HttpMethod method, String data, out HttpStatusCode statusCode, out String eTag, out Dictionary<String, String> outHeaders)
		{
			MemoryStream stream = null;
			HttpWebResponse response;

			// The out parameters are assigned on every path before the method returns.
			outHeaders = new Dictionary<string, string>();

			try
			{
				response = this.WebRequest(this.Url, method, data);

				eTag = response.Headers.Get("ETag");

				// Copy xheaders
				foreach (String key in response.Headers.AllKeys)
				{
					// Only headers whose names start with an uppercase X are copied. Headers with
					// empty values are skipped, and a duplicate key would make Add throw.
					if (key[0] == 'X')
					{
						String value = response.Headers.Get(key);
						if (!String.IsNullOrWhiteSpace(value))
						{
							outHeaders.Add(key, value);
						}
					}
				}

				statusCode = response.StatusCode;
			}
			catch (WebException web)
			{
				// On an HTTP error the status and body still come from the error response. Without
				// a response, as on a connect failure, the error is passed on.
				if (web.Response == null)
					throw;
				response = (HttpWebResponse)web.Response;
				eTag = response.Headers.Get("ETag");
				statusCode = response.StatusCode;
			}

			// A Content-Length of 0 returns null. Bodies with a declared positive length or an
			// unknown length (-1), as a chunked response, are read.
			if (response.ContentLength != 0)
			{
				try
				{
					// The body is copied into memory so the response can be closed before the
					// caller reads it.
					stream = new MemoryStream();

					// Read text
					IBSS.Libraries.Common.Generic.Streams.CopyTo(response.GetResponseStream(), stream);
				}
				catch (Exception)
				{
					response.Close();
					throw;
				}
			}

			// The response is closed on every path; the returned stream does not depend on it.
			response.Close();

			return stream;
		}

		/// <summary>
		/// Creates and sends a HTTP request to the specified URL, with the specified method and data.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <param name="method">The HTTP method to use in the <see cref="System.Net.HttpWebRequest" />.</param>
		/// <param name="data">The data to send. Optional</param>
		/// <returns>The response from the server.</returns>
		private HttpWebResponse WebRequest(Url url, HttpMethod method, String data)
		{
			HttpWebRequest webRequest = (HttpWebRequest)System.Net.WebRequest.Create(url.ToUri());

			// The controller can add headers or settings before the method, credential and content
			// fields below are set. Any of these it sets can be overwritten.
			this._controller.PrepareRequest(webRequest);

			webRequest.AllowAutoRedirect = true;
			webRequest.Method = method.Method;
			webRequest.UseDefaultCredentials = true;
			webRequest.Accept = "application/json";

			// Non-GET requests always get a JSON content type and an explicit Content-Length, zero
			// when there is no data.
			if (!IBSS.Libraries.Common.Generic.Strings.Compare(method.Method, "GET"))
			{
				webRequest.ContentType = "application/json;charset=UTF-8";

				// POST and PUT requests. Add data.
				if (data != null && data.Length > 0)
				{
					// The length is in UTF-8 bytes, not characters, so non-ASCII data is sized
					// correctly.
					Byte[] byteArray = Encoding.UTF8.GetBytes(data);

					webRequest.ContentLength = byteArray.Length;
					Stream dataStream = webRequest.GetRequestStream();
					// Write the data to the request stream
					dataStream.Write(byteArray, 0, byteArray.Length);
					//Close the Stream object
					dataStream.Close();
				}
				else
				{
					// POST and PUT requests. No data.
					webRequest.ContentLength = 0;
				}
			}

			// Non-success statuses throw WebException here, and ApiData catches it.
			return (HttpWebResponse)webRequest.GetResponse();
		}

		/// <summary>
		/// TimeIntervalConfigurations [GET]
		/// </summary>
		/// <param name="timeIntervalConfigId">TimeIntervalConfigurationId to filter on.</param>
		/// <returns>NAgent.</returns>
		internal NAgent TimeIntervalConfigurations(Int32? timeIntervalConfigId = null)
		{
			this.Url.AppendPathSegment("TimeIntervalConfigurations");

			// Conditional concatenation of ID
			this.AddIdIfSet(timeIntervalConfigId);

			return this;
		}

		/// <summary>
		/// TimeIntervals [GET]
		/// </summary>
		/// <param name="timeIntervalId">TimeIntervalId to filter on.</param>
		/// <returns>NAgent.</returns>
		internal NAgent TimeIntervals(Int32? timeIntervalId = null)
		{
			this.Url.AppendPathSegment("TimeIntervals");

			// Conditional concatenation of ID
			this.AddIdIfSet(timeIntervalId);

			return this;
		}

		/// <summary>
		/// Integrations [GET]
		/// </summary>
		/// <param name="integrationId"></param>
		/// <returns></returns>
		internal NAgent Integrations(Int32? integrationId = null)
		{
			this.Url.AppendPathSegment("Integrations");

			// Conditional concatenation of ID
			this.AddIdIfSet(integrationId);

			return this;
		}

		/// <summary>
		/// Contracts [GET]
		/// </summary>
		/// <param name="contractId"></param>
		/// <returns></returns>
		internal NAgent Contracts(Int32? contractId = null)
		{
			this.Url.AppendPathSegment("Contracts");

			// Conditional concatenation of ID
			this.AddIdIfSet(contractId);

			return this;
		}

		/// <summary>
		/// Systems [GET]
		/// </summary>
		/// <param name="systemId"></param>
		/// <returns></returns>
		internal NAgent Systems(Int32? systemId = null)
		{
			this.Url.AppendPathSegment("Systems");

			// Conditional concatenation of ID
			this.AddIdIfSet(systemId);

			return this;
		}

		/// <summary>
		/// Services [GET]
		/// </summary>
		/// <param name="serviceId"></param>
		/// <returns></returns>
		internal NAgent Services(Int32? serviceId = null)
		{
			this.Url.AppendPathSegment("Services");

			// Conditional concatenation of ID
			this.AddIdIfSet(serviceId);

			return this;
		}

		/// <summary>
		/// Appends the given path segments.
		/// </summary>
		/// <param name="paths">Part1/Part2/Part3 etc.</param>
		/// <returns></returns>
		internal NAgent Append(params String[] paths)
		{
			// Each segment is appended in order; for example Append("a","b") after Api gives
			// api/a/b.
			this.Url.AppendPathSegments(paths);

			return this;
		}

		internal Url Url { get; private set; }
	}
}
