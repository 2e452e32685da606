using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Api.v1_0;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Permissions;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Newtonsoft.Json;
using Gallerel.WebApi.Attributes;
using Gallerel.WebApi.Models;
using Swagger.Net.Annotations;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace Gallerel.WebApi.ApiControllers
{
	/// <summary>
	/// BPM
	/// <remarks>
	/// Handles all the operations of the BPMs. Supports CRUD and basic querying.
	/// </remarks>
	/// </summary>
	[RoutePrefix("api/BPMs")]
	[GallerelAuthorization(
		protectionLevel: ProtectionLevels.Administrator |
				ProtectionLevels.Repository |
				ProtectionLevels.Access,
		permissionObjectType: PermissionObjectTypes.BPM,
		idParameter: "id"
	)]
	public class BPMsController : BaseApiController
	{
		internal static string RoutePrefix = "BPMs";

		#region CRUD
		/// <summary>
		/// List BPMs.
		/// <para>
		/// <i>supports paging and filtering using Collection+JSON syntax.</i>
		/// </para>
		/// </summary>
		/// <param name="includeDeleted">Whether to include deleted BPMs.</param>
		/// <param name="numberOfItems">Number of BPMs per page.</param>
		/// <param name="page">Current result page.</param>
		/// <param name="filter">Filter on specific fields.</param>
		/// <param name="includeCustomFields">Ignored for BPMs.</param>
		/// <param name="includeFiles">Ignored for BPMs.</param>
		/// <param name="orderBy">Order returned BPMs properties. Uses a comma-separated list of properties to sort the BPMs BY.
		/// A "-" followed by the property name casues descending order, otherwise ascending order.
		/// <br/>
		/// <b>Example</b> <code>Name,-Description</code>
		/// </param>
		[SwaggerResponse(System.Net.HttpStatusCode.OK, Type = typeof(IEnumerable<BPM>))]
		[SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
		[SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, Type = typeof(Error))]
		[Route("")]
		[HttpGet]
		public HttpResponseMessage List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", bool includeCustomFields = false, bool includeFiles = false, string orderBy = null)
		{
			try
			{
				// Every query parameter is part of the key, so two requests share a cached page
				// only when all of them match, including the two flags ignored for BPMs; a null
				// includeDeleted and false render differently and get separate entries.
				string cacheKey = $"BPMs_List_{includeDeleted}_{numberOfItems}_{page}_{filter}_{includeCustomFields}_{includeFiles}_{orderBy}";

				// The whole response is cached for 10 seconds, so an add, edit, delete or restore
				// can be missing from List for up to that long afterwards.
				return _cache.GetOrAdd(
								cacheKey,
								() =>
								{
									IEnumerable<BPM> bpms = new List<BPM>();
									var itemsCount = 0;
									var unfilteredCount = 0;

									// A null includeDeleted is treated as false, so deleted BPMs
									// are returned only when the caller passes true.
									itemsCount = BPMManager.CountAll(includeDeleted == true, filter);
									unfilteredCount = this.UnfilteredCount(
												includeDeleted == true,
												filter: filter,
												totalNumberOfBPMs: itemsCount);

									// When the page lies outside the filtered count the list stays
									// empty, but the count and header are still returned so the
									// client can tell the page is out of range.
									if (ValidPaginationGetAll(itemsCount, numberOfItems, page))
									{
										bpms = BPMManager.GetAll(includeDeleted == true, numberOfItems, page, filter, orderBy);
									}

									// The collection and its headers are built inside the factory,
									// so a cache hit returns the same paging metadata as the first
									// request.
									return new CachedResult()
									{
										Collection = CreateCollection_MultiOk(bpms
																																			, itemsCount
																																			, page
																																			, numberOfItems),
										Headers = CreateHeaderUnfilteredNumberOfItems(unfilteredCount)
									};
								},
								absoluteExpiration: DateTimeOffset.UtcNow.AddSeconds(10)
						)
						.Response(this);
			}
			catch (Exception ex)
			{
				return this.Response_Exception(ex, "Could not get BPMs");
			}
		}

		/// <summary>
		/// Reports the total before filtering, for the unfiltered-count header. With no filter the
		/// filtered count is the same number, so a second count query is avoided.
		/// </summary>
		private int UnfilteredCount(bool includeDeleted, string filter, int totalNumberOfBPMs)
		{
			if (string.IsNullOrEmpty(filter))
			{
				return totalNumberOfBPMs;
			}

			// An empty filter counts every BPM that the includeDeleted setting admits, ignoring
			// the caller's filter.
			var allBPMs = BPMManager.CountAll(includeDeleted, "");
			return allBPMs;
		}

		/// <summary>
		/// Get BPM.
		/// </summary>
		/// <param name="id">Specifies the BPM ID.</param>
		/// <returns>Returns with a <see cref="BPM">BPM</see>.</returns>
		[SwaggerResponse(System.Net.HttpStatusCode.OK, Type = typeof(BPM))]
		[SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
		[SwaggerResponse(System.Net.HttpStatusCode.NotFound, Type = typeof(Error))]
		[SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, Type = typeof(Error))]
		[Route("{id:int}")]
		[ActionName("GetById")]
		[HttpGet]
		public HttpResponseMessage Get(int id)
		{
			try
			{
				BPM bpm = BPMManager.GetById(id);

				if (bpm == null)
				{
					return this.Response_NotFound("404", "Not Found", string.Format("The provided BPM id '{0}' does not match with any of the existing BPMs.", id));
				}

				return this.Response_Ok_WithEtag(CreateCollection_SingleOk(bpm));
			}
			catch (Exception ex)
			{
				return this.Response_Exception(ex, "Could not get BPM by id");
			}
		}

		/// <summary>
		/// Get BPM.
		/// </summary>
		/// <param name="name">Specifies the BPM Name.</param>
		/// <returns>Returns with a <see cref="BPM">BPM</see>.</returns>
		[SwaggerResponse(System.Net.HttpStatusCode.OK, Type = typeof(BPM))]
		[SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
		[SwaggerResponse(System.Net.HttpStatusCode.NotFound, Type = typeof(Error))]
		[SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, Type = typeof(Error))]
		[Route("GetByName")]
		[ActionName("GetByName")]
		public HttpResponseMessage GetByName(string name)
		{
			try
			{
				BPM bpm = BPMManager.GetByName(name);

				if (bpm == null)
				{
					return this.Response_NotFound("404", "Not Found", $"The provided BPM name '{ name }' does not match with any of the existing BPMs.");
				}

				return this.Response_Ok_WithEtag(CreateCollection_SingleOk(bpm));
			}
			catch (Exception ex)
			{
				return this.Response_Exception(ex, "Could not get BPMs by Name");
			}
		}

		/// <summary>
		/// Add a BPM.
		/// </summary>
		/// <param name="data">Specifies the values. </param>
		/// <returns>Returns with a <see cref="BPM">BPM</see>.</returns>
		[SwaggerResponse(System.Net.HttpStatusCode.Created, Type = typeof(BPM))]
		[SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
		[SwaggerResponse(System.Net.HttpStatusCode.BadRequest, Type = typeof(Error), Description = "The input data is invalid")]
		[SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, Type = typeof(Error))]
		[Route("")]
		[ActionName("Add")]
		[HttpPost]
		public HttpResponseMessage Add(BPM data)
		{
			try
			{
				// Validate input
				var validationResults = this.ValidateItem(data);

				// Custom validation 
				if (!BPMManager.IsNameAvailable(data.Name))
				{
					validationResults.Add(new Error() { Title = "BPM name", Message = "The BPM name is already in use" });
				}

				if (validationResults.Count > 0)
				{
					return this.Response_BadRequest("400", "Bad Request", "Input error(s)", validationResults);
				}

				// Save BPM
				Guid correlationId = SequentialGuid.NewSequentialGuid();
				// The correlation id is new for each call and is passed to the manager together
				// with the data.
				var newBPM = BPMManager.Save(data, correlationId);

				return this.Response_Created(CreateCollection_SingleOk(newBPM));
			}
			catch (Exception ex)
			{
				return this.Response_Exception(ex, "Could not add the BPM");
			}
		}

		/// <summary>
		/// Duplicate a BPMs settings.
		/// </summary>
		/// <param name="id">Specifies the existing BPM id of the BPM to duplicate.</param>
		/// <param name="data">Specifies the name of the new BPM instance. </param>
		/// <returns></returns>
		[SwaggerResponse(System.Net.HttpStatusCode.Created, Type = typeof(BPM))]
		[SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
		[SwaggerResponse(System.Net.HttpStatusCode.BadRequest, Type = typeof(Error), Description = "The input data is invalid")]
		[SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, Type = typeof(Error))]
		[Route("{id:int}/Duplicate")]
		[HttpPost]
		public HttpResponseMessage Duplicate(int id, ItemName data)
		{
			try
			{
				// Validate input
				var validationResults = this.ValidateItem(data);

				// Custom validation 
				if (!BPMManager.IsNameAvailable(data.Name))
				{
					validationResults.Add(new Error() { Title = "BPM name", Message = "The BPM name is already in use" });
				}
				if (validationResults.Count > 0)
				{
					return this.Response_BadRequest("400", "Bad Request", "Input error(s)", validationResults);
				}

				// Round-tripping through JSON gives a separate object, so changing its name and id
				// does not touch the instance the manager returned.
				BPM bpm = JsonConvert.DeserializeObject<BPM>(JsonConvert.SerializeObject(BPMManager.GetById(id)));

				if (bpm == null)
				{
					return this.Response_NotFound("404", "Not Found", $"The provided BPM id '{id}' does not match with any of the existing BPMs.");
				}

				bpm.Name = data.Name;
				// Clearing the id makes Save treat the copy as a new BPM instead of overwriting
				// the source.
				bpm.BPMId = null;

				// Save BPM
				Guid correlationId = SequentialGuid.NewSequentialGuid();
				bpm = BPMManager.Save(bpm, correlationId);

				return this.Response_Created(CreateCollection_SingleOk(bpm));
			}
			catch (Exception ex)
			{
				return this.Response_Exception(ex, "Duplicate BPM");
			}
		}

		/// <summary>
		/// Edit a BPM.
		/// </summary>
		/// <param name="id">Specifies the existing id of the BPM to edit.</param>
		/// <param name="data">Specifies the values. </param>
		/// <returns>Returns with a <see cref="BPM">BPM</see>.</returns>
		[SwaggerResponse(System.Net.HttpStatusCode.OK, Type = typeof(BPM))]
		[SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
		[SwaggerResponse(System.Net.HttpStatusCode.BadRequest, Type = typeof(Error), Description = "The input data is invalid")]
		[SwaggerResponse(System.Net.HttpStatusCode.NotFound, Type = typeof(Error))]
		[SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, Type = typeof(Error))]
		[Route("{id:int}")]
		[HttpPut]
		public HttpResponseMessage Edit(int id, BPM data)
		{
			try
			{
				var existingBPM = BPMManager.GetById(id);

				if (existingBPM == null)
				{
					return this.Response_NotFound("404", "Not Found", $"The provided BPM id '{id}' does not match with any of the existing BPMs.");
				}

				// The route id overrides any id in the body, so the record that was looked up is
				// the one saved.
				data.BPMId = id;

				// Validate input
				var validationResults = this.ValidateItem(data);

				// Custom validation 
				if (Strings.Compare(existingBPM.Name, data.Name, true) == false && BPMManager.IsNameAvailable(data.Name) == false)
				{
					validationResults.Add(new Error() { Title = "BPM name", Message = "The BPM name is already in use" });
				}
				if (validationResults.Count > 0)
				{
					return this.Response_BadRequest("400", "Bad Request", "Input error(s)", validationResults);
				}

				// Save BPM
				Guid correlationId = SequentialGuid.NewSequentialGuid();
				existingBPM = BPMManager.Save(data, correlationId);

				return this.Response_Ok(CreateCollection_SingleOk(existingBPM));
			}
			catch (Exception ex)
			{
				return this.Response_Exception(ex, "Could not edit BPM");
			}
		}

		/// <summary>
		/// Restores a deleted BPM. 
		/// <para><i>Restores a soft deleted BPM.</i></para>
		/// </summary>
		/// <param name="id">The BPM id specifying what BPM to restore.</param>
		/// <returns>Returns with <see cref="ActionStatus"/>  Success (1)/0 Fail</returns>
		[SwaggerResponse(System.Net.HttpStatusCode.OK, Type = typeof(bool))]
		[SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
		[SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, Type = typeof(Error))]
		[Route("{id:int}/Restore")]
		[HttpPut]
		public HttpResponseMessage Restore(int id)
		{
			try
			{
				Guid correlationId = SequentialGuid.NewSequentialGuid();

				BPMManager.Restore(id, correlationId);

				var resultCollection = new Collection()
				{
					Href = this.Request.RequestUri,
					Items = new List<Item>
					{
							new Item()
							{
								// This reports Success once Restore returns without throwing.
								Data = ActionStatus.Success.ToString(),
							}
					}
				};

				return this.Response_Ok_WithEtag(resultCollection);
			}
			catch (Exception ex)
			{
				return this.Response_Exception(ex, $"Could not restore BPM {id}");
			}
		}


		/// <summary>
		/// Deletes a BPM. 
		/// </summary>
		/// <remarks><i>Deletes a BPM and all references to it.</i></remarks>
		/// <param name="id">Specifies the id of the BPM to delete.</param>
		/// <returns><see cref="ActionStatus.Success"/>  Success (1)/0 Fail</returns>
		[SwaggerResponse(System.Net.HttpStatusCode.OK, Type = typeof(bool))]
		[SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
		[SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, Type = typeof(Error))]
		[Route("{id:int}")]
		[HttpDelete]
		public HttpResponseMessage Delete(int id)
		{
			// Unlike the other actions this one has no try/catch, so a failure in Delete goes to
			// the pipeline's default error handling instead of Response_Exception.
			Guid correlationId = SequentialGuid.NewSequentialGuid();

			BPMManager.Delete(id, correlationId);

			var resultCollection = new Collection()
			{
				Href = this.Request.RequestUri,
				Items = new List<Item>
					{
							new Item()
							{
								Data = ActionStatus.Success.ToString(),
							}
					}
			};

			return this.Response_Ok_WithEtag(resultCollection);
		}

		/// <summary>
		/// Check to see if name is already in use.
		/// </summary>
		/// <param name="name">Specifies the BPM name.</param>
		/// <param name="id">Optional. Specifies the BPM id and the name that owns it.</param>
		/// <returns>Collection+Json Items with boolean in Data</returns>
		[HttpGet]
		[SwaggerResponse(System.Net.HttpStatusCode.OK, Type = typeof(bool))]
		[SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
		[SwaggerResponse(System.Net.HttpStatusCode.BadRequest, Type = typeof(Error), Description = "The input data is invalid")]
		[SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, Type = typeof(Error))]
		[Route("IsNameAvailable")]
		[Route("{id:int}/IsNameAvailable")]
		[ActionName("IsNameAvailable")]
		public HttpResponseMessage IsNameAvailable(string name, int? id = null)
		{
			try
			{
				// An empty name is rejected just like a missing one, before any lookup.
				if (name == null || name.Length == 0)
				{
					return this.Response_BadRequest("400", "Bad Request", "Missing parameter 'name'");
				}

				bool available;

				// With an id, the name counts as available when it already belongs to that BPM,
				// case-insensitively, so an edit form can keep its current name.
				if (id != null && id.HasValue)
				{
					var BPM = BPMManager.GetById(id.Value);

					// If no BPM has this id, only the general availability check applies.
					available = (BPM != null && Strings.Compare(BPM.Name, name, true)) || BPMManager.IsNameAvailable(name);
				}
				else
				{
					available = BPMManager.IsNameAvailable(name);
				}

				var resultCollection = new Collection();

				var resultItems = new List<Item>{
						new Item()
						{
							// The result is returned as a single item whose data holds the
							// boolean.
							Data = available,
						}
				};

				resultCollection.Items = resultItems;
				resultCollection.Href = this.Request.RequestUri;

				return this.Response_Ok_WithEtag(resultCollection);
			}
			catch (Exception ex)
			{
				return this.Response_Exception(ex, "Could not perform the unique check by BPM name");
			}
		}
		#endregion
	}
}
