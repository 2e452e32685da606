/*
 * Serves Web API endpoints that read, create, edit, duplicate, delete and restore System records.
 * It also lists, page by page, the Integrations, Services and Contracts tied to one System. Every
 * action hands storage to the static managers and wraps results in collection responses built by
 * inherited helpers, and most turn exceptions into Response_Exception. The listing actions follow
 * one pattern: count the filtered set, work out an unfiltered count for a header, fetch a page
 * only when ValidPaginationGetAll accepts the counts, then answer with an ETag. Single-System
 * responses pass through UpdateItemValues, which attaches custom fields and metadata and clears
 * Services before the System is returned.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Api.v1_0;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Types;
using Gallerel.Model.Queries;
using Gallerel.Model.Queries.Interfaces;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebApi.Attributes;
using Gallerel.WebApi.Extensions;
using Gallerel.WebApi.Models;
using Newtonsoft.Json;
using Swagger.Net.Annotations;
using Libraries = IBSS.Libraries;

namespace Gallerel.WebApi.ApiControllers
{
  /// <summary>
  /// Manage Systems.
  /// </summary>
  [RoutePrefix("api/Systems")]
  [GallerelAuthorization(Attributes.ProtectionLevels.Administrator | Attributes.ProtectionLevels.Access | Attributes.ProtectionLevels.Repository, Gallerel.Model.Config.Permissions.PermissionObjectTypes.Repository_Systems, "id")]
  public class SystemsController : BaseRepositoryApiController<Gallerel.Model.Config.System>
  {
    /// <summary>
    /// Hides the inherited static RoutePrefix with this controller's own segment, the same text as
    /// in the RoutePrefix attribute above.
    /// </summary>
    internal static new string RoutePrefix = "Systems";

    #region Read

    /// <summary>
    /// Lists of all Systems.
    /// </summary>
    [Route("")]
    [HttpGet]
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Gallerel.Model.Config.System>))]
    [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    public HttpResponseMessage List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "",
      bool includeCustomFields = false, string orderBy = null, string customMetaDataFiltersJson = null, bool matchNameOnly = false)
    {
      try
      {
        // Parses the optional JSON query value into metadata filters. A null or empty result
        // counts as no filters, both in UnfilteredCount and in the custom-metadata choice further
        // down.
        List<CustomMetaDataFilter> customMetaDataFilters = this.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

        // Starts empty so that a page outside the valid range still returns an empty collection
        // while both counts are reported.
        IList<Gallerel.Model.Config.System> systems = new List<Gallerel.Model.Config.System>();

        int totalNumberOfSystems = 0;
        int unfilteredTotalNumberOfItems = 0;

        // A null includeDeleted is treated like false, so only active Systems are counted and
        // listed unless the caller passes true.
        if (includeDeleted.HasValue && includeDeleted.Value)
        {
          // The count comes before the fetch because ValidPaginationGetAll needs the filtered
          // total, which also feeds the paging values in the collection.
          totalNumberOfSystems = SystemManager.CountAll(filter, customMetaDataFilters, matchNameOnly);
          // For example, a filter "pay" that matches 3 of 40 Systems gives totalNumberOfSystems 3
          // and unfilteredTotalNumberOfItems 40.
          unfilteredTotalNumberOfItems = this.UnfilteredCount(true, filter, customMetaDataFilters, totalNumberOfSystems);

          if (this.ValidPaginationGetAll(totalNumberOfSystems, numberOfItems, page))
            systems = SystemManager.GetAll(numberOfItems, page, filter, orderBy, customMetaDataFilters, matchNameOnly);
        }
        else
        {
          // The active-only branch mirrors the one above with the CountAllActive and GetAllActive
          // pair, so the total and the page describe the same set.
          totalNumberOfSystems = SystemManager.CountAllActive(filter, customMetaDataFilters, matchNameOnly);
          unfilteredTotalNumberOfItems = this.UnfilteredCount(false, filter, customMetaDataFilters, totalNumberOfSystems);

          if (this.ValidPaginationGetAll(totalNumberOfSystems, numberOfItems, page))
            systems = SystemManager.GetAllActive(numberOfItems, page, filter, orderBy, customMetaDataFilters, matchNameOnly);
        }

        // Custom values are loaded only on request, with manager calls for each System on the
        // page.
        if (includeCustomFields)
        {
          foreach (Gallerel.Model.Config.System system in systems)
          {
            // Custom metadata is attached only when no custom-metadata filters were given. With
            // filters present, each System keeps whatever CustomMetaDatas the manager returned
            // with it.
            this.UpdateItemValues(system, customMetaDataFilters == null || customMetaDataFilters.Count == 0);
          }
        }

        // The body carries the filtered total and the paging values. The unfiltered total travels
        // separately in the header built by CreateHeaderUnfilteredNumberOfItems.
        return this.Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(systems, totalNumberOfSystems, page, numberOfItems), CreateHeaderUnfilteredNumberOfItems(unfilteredTotalNumberOfItems));
      }
      catch (Exception ex)
      {
        // A failure in parsing, counting or loading ends here with one generic message for the
        // list.
        return this.Response_Exception(ex, "There is a problem to List the Systems.");
      }
    }

    /// <summary>
    /// Returns the count without the text filter, for the unfiltered-items header. With an empty
    /// filter and no custom-metadata filters, the filtered count already equals it, so no second
    /// query runs. The unfiltered count also drops the custom-metadata filters and name-only matching.
    /// </summary>
    private int UnfilteredCount(bool includeDeleted, string filter, List<CustomMetaDataFilter> customMetaDataFilters, int totalNumberOfItems)
    {
      // Example: with filter "", no metadata filters and 12 active Systems, 12 comes back with no
      // query. With filter "x", a second count runs over the whole active set, or over all Systems
      // when includeDeleted is true.
      return string.IsNullOrEmpty(filter) && (customMetaDataFilters == null || customMetaDataFilters.Count == 0)
        ? totalNumberOfItems
        : includeDeleted
          ? SystemManager.CountAll(null, null, false)
          : SystemManager.CountAllActive(null, null, false);
    }

    /// <summary>
    /// Gets a System by its Id.
    /// </summary>
    /// <param name="id">The Id of the requested System</param>
    [HttpGet]
    [Route("{id:int}")]
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Gallerel.Model.Config.System))]
    [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    public HttpResponseMessage Get(int id)
    {
      try
      {
        // A null result is the not-found signal checked next, so an unknown id gives a 404 instead
        // of reaching the catch.
        Gallerel.Model.Config.System system = SystemManager.GetById(id);

        if (system == null)
          return this.Response_NotFound("404",
            "Not Found",
            string.Format("The provided System id '{0}' does not match with any of the existing Systems.", id));

        // Attaches custom fields and metadata and nulls Services, so the single-item response
        // never carries the related Services list.
        this.UpdateItemValues(system);

        return Response_Ok_WithEtag(CreateCollection_SingleOk(system));
      }
      catch (Exception ex)
      {
        return Response_Exception(ex, string.Format("Could not get System by id: {0}", id));
      }
    }

    /// <summary>
    /// Gets a System by its Name.
    /// </summary>
    /// <param name="name">The Name of the requested System</param>
    [HttpGet]
    [Route("GetByName")]
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Gallerel.Model.Config.System))]
    [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    public HttpResponseMessage GetByName(string name)
    {
      // Unlike Get, this action has no try/catch, so a failure in the lookup or in
      // UpdateItemValues goes to the framework's own error handling.
      Gallerel.Model.Config.System system = SystemManager.GetByName(name);

      if (system == null)
        return this.Response_NotFound("404",
          "Not Found",
          string.Format("The provided system name '{0}' does not match with any of the existing systems.", name));

      this.UpdateItemValues(system);

      return Response_Ok_WithEtag(CreateCollection_SingleOk(system));
    }

    /// <summary>
    /// Gets a System by its Service Ids.
    /// </summary>
    [HttpGet]
    [Route("GetByServiceIds")]
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Gallerel.Model.Config.System))]
    [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    public HttpResponseMessage GetByServiceIds([FromUri]int[] serviceIds)
    {
      // Results keep the order of serviceIds. Ids with no matching System are skipped, and a
      // System is added once for each id that maps to it, so the same System can appear more than
      // once.
      List<Gallerel.Model.Config.System> systems = new List<Gallerel.Model.Config.System>();

      for (int i = 0; i < serviceIds.Length; i++)
      {
        Gallerel.Model.Config.System system = SystemManager.GetSystemByServiceId(serviceIds[i]);
        if (system != null)
          systems.Add(system);
      }

      // Passes -1 for total, page and page size instead of paging values, and uses Response_Ok
      // without an ETag. These Systems do not go through UpdateItemValues, so their Services are
      // left as loaded.
      return this.Response_Ok(CreateCollection_MultiOk(systems, -1, -1, -1));
    }

    /// <summary>
    /// Delete a System.
    /// </summary>
    /// <param name="id">The Id of the Deleted System</param>
    [HttpDelete]
    [Route("{id:int}")]
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
    [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    public HttpResponseMessage Delete(int id)
    {
      // A fresh sequential Guid tags this change and is passed to SystemManager.Delete together
      // with the System.
      Guid changeId = (Guid)SequentialGuid.NewSequentialGuid();

      // GetById returns null for an unknown id, which gets a not-found response. This
      // action has no try/catch, so any exception escapes to the framework.
      Gallerel.Model.Config.System system = SystemManager.GetById(id);

      if (system == null)
        return this.Response_NotFound("404",
          "Not Found",
          string.Format("The provided System id '{0}' does not match with any of the existing Systems.", id));

      // The manager receives the System loaded above, not just the id.
      SystemManager.Delete(system, changeId);

      // The reply is a one-item collection whose Data holds the ActionStatus name as text, not the
      // deleted System.
      Collection collection = new Collection
      {
        Href = this.Request.RequestUri,
        Items = new List<Item>
        {
          new Item
          {
            Data = ActionStatus.OK.ToString()
          }
        }
      };

      return this.Response_Ok(collection);
    }

    /// <summary>
    /// Fills in the System's custom fields and, when includeCustomMetaDatas is true, its custom
    /// metadata, then sets Services to null. It reads SystemId.Value, so the System must already
    /// have an id; each caller passes a System obtained from SystemManager or a copy of one.
    /// </summary>
    private void UpdateItemValues(Gallerel.Model.Config.System system, bool includeCustomMetaDatas = true)
    {
      system.CustomFields = CustomFieldManager.GetCustomFieldsBySystemId(system.SystemId.Value);

      if (includeCustomMetaDatas)
      {
        system.CustomMetaDatas = CustomMetaDataManager.GetCustomMetaDatasBySystemId(system.SystemId.Value);
      }

      // Clearing Services keeps related Services out of the returned System; they are listed
      // through the Services route of this controller instead.
      system.Services = null;
    }
    #endregion

    #region Write
    /// <summary>
    /// Restores a previously Deleted System.
    /// </summary>
    /// <param name="id">Id of the deleted System</param>
    [HttpPut]
    [Route("{id:int}/Restore")]
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
    [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    public HttpResponseMessage Restore(int id)
    {
      try
      {
        // Each write action creates its own change Guid and passes it to the manager call it
        // makes.
        Guid changeId = (Guid)SequentialGuid.NewSequentialGuid();

        // Only the id is set on the System handed to Restore. No lookup happens first, so an
        // unknown id is left to the manager, and any exception it throws lands in the catch.
        SystemManager.Restore(new Gallerel.Model.Config.System { SystemId = id }, changeId);

        Collection collection = new Collection
        {
          Href = this.Request.RequestUri,
          Items = new List<Item>
          {
            new Item
            {
              // Restore reports CREATED as its status text, while Delete reports OK.
              Data = ActionStatus.CREATED.ToString()
            }
          }
        };

        return this.Response_Ok(collection);
      }
      catch (Exception ex)
      {
        return Response_Exception(ex, string.Format("Could not restore System with Id: {0}", id));
      }
    }
    /// <summary>
    /// Updates a System.
    /// </summary>
    /// <param name="id">Id of the updated System</param>
    /// <param name="data">The updated System model</param>
    [HttpPut]
    [Route("{id:int}")]
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Gallerel.Model.Config.System))]
    [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    public HttpResponseMessage Edit(int id, Gallerel.Model.Config.System data)
    {
      try
      {
        // The stored System is loaded first, both to return 404 for an unknown id and to compare
        // its current name with the requested one.
        Gallerel.Model.Config.System system = SystemManager.GetById(id);

        if (system == null)
          return this.Response_NotFound("404",
            "Not Found",
            string.Format("The provided system id '{0}' does not match with any of the existing systems.", id));

        // The route id overrides any SystemId in the body, so validation and Save work on the
        // System named in the URL.
        data.SystemId = id;

        // Model validation errors are gathered first. The name check appends to the same list, so
        // the caller sees every problem in one 400 response.
        List<Error> errors = this.ValidateItem<Gallerel.Model.Config.System>(data);

        // Validate the new name, if its available
        if ((string.Compare(system.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) == 0) || SystemManager.IsNameAvailable(data.Name))
        {
          // Ok same name
        }
        else
        {
          // Reached only when the new name differs from the current one (ignoring case, current
          // culture) and the manager reports it taken. For example, renaming "Billing" to
          // "billing" skips the availability query, while "Payroll" must be free.
          errors.Add(new Error { Title = "System name", Message = "System name already in use on another System" });
        }

        // Any error stops the action before a change Guid is made or anything is saved.
        if (errors.Count > 0)
          return this.Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

        Guid changeId = (Guid)SequentialGuid.NewSequentialGuid();

        // Save the udpated system
        system = SystemManager.Save(data, changeId);

        // The System returned by Save, not the request body, gets its custom values attached and
        // is sent back.
        this.UpdateItemValues(system);

        return this.Response_Ok(CreateCollection_SingleOk(system));
      }
      catch (Exception ex)
      {
        return Response_Exception(ex, "Could not save the System");
      }
    }

    /// <summary>
    /// Adds a new System.
    /// </summary>
    /// <param name="data">The new System model</param>
    [Route("")]
    [ActionName("Add")]
    [HttpPost]
    [SwaggerResponse(HttpStatusCode.Created, Type = typeof(Gallerel.Model.Config.System))]
    [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    public HttpResponseMessage Add(Gallerel.Model.Config.System data)
    {
      try
      {
        // Validation and the name check both run before saving. Unlike Edit, any existing holder
        // of the name blocks the add, because there is no current name to keep.
        List<Error> errors = this.ValidateItem(data);

        // Validate the new name, if its available
        if (!SystemManager.IsNameAvailable(data.Name))
        {
          errors.Add(new Error { Title = "System name", Message = "System name already in use on another System" });
        }

        if (errors.Count > 0)
          return this.Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

        Guid changeId = (Guid)SequentialGuid.NewSequentialGuid();
        // Save the new system
        Gallerel.Model.Config.System system = SystemManager.Save(data, changeId);

        this.UpdateItemValues(system);

        // Returns the System that Save produced, with its custom data, under a Created status.
        return this.Response_Created(CreateCollection_SingleOk(system));
      }
      catch (Exception ex)
      {
        return Response_Exception(ex, "Could not add the System");
      }
    }

    /// <summary>
    /// Duplicate a System.
    /// </summary>
    /// <param name="id">Id of the System to Duplicate</param>
    /// <param name="data">The updated System name</param>
    [HttpPost]
    [Route("{id:int}/Duplicate")]
    [SwaggerResponse(HttpStatusCode.Created, Type = typeof(Gallerel.Model.Config.System))]
    [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    public HttpResponseMessage Duplicate(int id, ItemName data)
    {

      try
      {
        // Only the new name is checked here, and the source System is not loaded until the name
        // passes, so a bad name returns 400 without reading the source.
        List<Error> errors = this.ValidateItem(data);

        // Validate the new name, if its available
        if (!SystemManager.IsNameAvailable(data.Name))
        {
          errors.Add(new Error { Title = "System name", Message = "The System name is already in use" });
        }

        if (errors.Count > 0)
          return this.Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

        Gallerel.Model.Config.System system = SystemManager.GetById(id);

        // A JSON serialize and deserialize round trip produces a separate object graph, so the
        // edits below change the copy and not the loaded System.
        system = JsonConvert.DeserializeObject<Gallerel.Model.Config.System>(JsonConvert.SerializeObject(system));

        // Loads the source's custom fields and metadata onto the copy while it still holds the
        // source id, so they are carried into the saved copy.
        this.UpdateItemValues(system);

        system.Name = data.Name;
        // The id is cleared only after the custom data is loaded, since UpdateItemValues reads
        // SystemId.Value and would throw on null.
        system.SystemId = null;

        // Runs after the name and id change and before Save, on a copy that now holds the source's
        // custom values.
        system.UpdateCustomValueBeforeDuplicate();

        Guid changeId = (Guid)SequentialGuid.NewSequentialGuid();

        system = SystemManager.Save(system, changeId);

        // Loads custom values again using the id on the System that Save returned, so the response
        // shows the saved System's own data.
        this.UpdateItemValues(system);

        return this.Response_Created(CreateCollection_SingleOk(system));
      }
      catch (Exception ex)
      {
        return Response_Exception(ex, "Duplicate System");
      }
    }
    #endregion

    #region Utility
    /// <summary>
    /// Checks if a System name is available.
    /// </summary>
    /// <param name="name">The System name to check</param>
    /// <param name="id">Optional Id of the System to Edit</param>
    [HttpGet]
    [Route("IsNameAvailable")]
    [Route("{id:int}/IsNameAvailable")]
    [ActionName("IsNameAvailable")]
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
    [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    public HttpResponseMessage IsNameAvailable(string name, int? id = null)
    {
      try
      {
        // A null or empty name is rejected before any lookup.
        if (name == null || name.Length == 0)
          return Response_BadRequest("400", "Bad Request", "name must be set");

        bool isNameAvailable = false;

        // Check if Edit
        if (id.HasValue)
        {
          // With an id, the call is an edit check: the System must exist, and its own current name
          // counts as available.
          Gallerel.Model.Config.System system = SystemManager.GetById(id.Value);

          if (system == null)
            return this.Response_NotFound("404",
              "Not Found",
              string.Format("The provided System id '{0}' does not match with any of the existing System.", id));

          // Example: when System 7 is named "Billing", asking about "billing" returns true without
          // the manager, while "Payroll" falls through to IsNameAvailable.
          if (string.Compare(system.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
            isNameAvailable = true;
        }

        // Without an id, or when the name differs from the current one, the manager alone decides.
        if (!isNameAvailable)
          isNameAvailable = SystemManager.IsNameAvailable(name);

        // The boolean is wrapped as a single-item collection.
        return Response_Ok(CreateCollection_SingleOk(isNameAvailable));
      }
      catch (Exception ex)
      {
        return Response_Exception(ex, "Could not check name for the Systems");
      }
    }
    #endregion

    #region Relations

    /// <summary>
    /// Lists of Integrations belonging to a System.
    /// </summary>
    [HttpGet]
    [Route("{id:int}/Integrations")]
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Gallerel.Model.Config.Integration>))]
    [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    public HttpResponseMessage Integrations(int id, bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
    {
      try
      {
        // Starts empty so that an out-of-range page returns no items while the counts are still
        // reported.
        List<Gallerel.Model.Config.Integration> integrations = new List<Gallerel.Model.Config.Integration>();

        int totalNumberOfIntegrations = 0;
        int unfilteredTotalNumberOfItems = 0;

        // Same count-then-page pattern as List, with a null includeDeleted treated as false; the
        // GetLight methods supply the page.
        if (includeDeleted.HasValue && includeDeleted.Value)
        {
          totalNumberOfIntegrations = IntegrationManager.CountAllBySystemId(id, filter);
          // Here the unfiltered count depends only on the text filter, since this endpoint has no
          // metadata or name-only options.
          unfilteredTotalNumberOfItems = this.UnfilteredIntegrationCount(id, true, filter, totalNumberOfIntegrations);

          if (this.ValidPaginationGetAll(totalNumberOfIntegrations, numberOfItems, page))
            integrations = IntegrationManager.GetLightBySystemId(id, numberOfItems, page, filter, orderBy);
        }
        else
        {
          totalNumberOfIntegrations = IntegrationManager.CountActiveBySystemId(id, filter);
          unfilteredTotalNumberOfItems = this.UnfilteredIntegrationCount(id, false, filter, totalNumberOfIntegrations);

          if (this.ValidPaginationGetAll(totalNumberOfIntegrations, numberOfItems, page))
            integrations = IntegrationManager.GetActiveLightBySystemId(id, numberOfItems, page, filter, orderBy);
        }

        // Uses CreateCollection_MultiOk rather than the link-building variant that List uses.
        return this.Response_Ok_WithEtag(CreateCollection_MultiOk(integrations, totalNumberOfIntegrations, page, numberOfItems), CreateHeaderUnfilteredNumberOfItems(unfilteredTotalNumberOfItems));
      }
      catch (Exception ex)
      {
        return Response_Exception(ex, "Could not get Integrations");
      }
    }

    /// <summary>
    /// Returns totalNumberOfItems for a null or empty filter. Otherwise it counts the System's
    /// Integrations again with a null filter, keeping includeDeleted. For example, filter "sync"
    /// matching 2 of 9 active Integrations gives 9.
    /// </summary>
    private int UnfilteredIntegrationCount(int systemId, bool includeDeleted, string filter, int totalNumberOfItems)
    {
      return string.IsNullOrEmpty(filter)
        ? totalNumberOfItems
        : includeDeleted
          ? IntegrationManager.CountAllBySystemId(systemId, null)
          : IntegrationManager.CountActiveBySystemId(systemId, null);
    }

    /// <summary>
    /// Gets Services belonging to a System.
    /// </summary>
    /// <param name="id">The Id of the System</param>
    /// <param name="includeDeleted">Optionally include deleted Services</param>
    /// <param name="numberOfItems">Number of Services to retrieve</param>
    /// <param name="filter">Filter on Name or Description</param>
    /// <param name="page">Page starting at 1</param>
    /// <param name="directions">Filter on Direction</param>
    /// <param name="orderBy">Order Services by Field and Sort Order. Sample: CreatedDate=ASC,ModifiedDate=DESC</param>
    [HttpGet]
    [Route("{id:int}/Services")]
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Gallerel.Model.Config.Service>))]
    [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    [SwaggerExample("directions", "[1]")]
    public HttpResponseMessage Services(int id, bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string directions = null, string orderBy = null)
    {
      try
      {
        List<Gallerel.Model.Config.Service> services = new List<Gallerel.Model.Config.Service>();

        int totalNumberOfServices = 0;
        int unfilteredTotalNumberOfItems = 0;

        // The query is built from where clauses. The select names Services as the returned type,
        // and orderPagedResult carries page size, page and orderBy for the fetch.
        ItemSelect itemSelect = new ItemSelect(ConfigItemTypes.Service);
        OrderedPagedResult orderPagedResult = new OrderedPagedResult(numberOfItems, page, orderBy);

        // The same includeDeletedWhere instance goes into both the filtered query and the
        // unfiltered count, so both apply one deleted-item rule.
        IncludeDeletedWhere includeDeletedWhere = new IncludeDeletedWhere(ConfigItemTypes.Service, includeDeleted);

        // The base clauses limit results to this System's Services plus the deleted rule. Text and
        // direction clauses are appended only when they are given.
        List<IQueryWhere> queryWhere = new List<IQueryWhere>() {
          new ItemWhere(ConfigItemTypes.System, id),
          includeDeletedWhere
        };

        // A null or whitespace-only filter adds no clause; a real filter is matched against both
        // Name and Description.
        if (!string.IsNullOrWhiteSpace(filter))
        {
          queryWhere.Add(new ItemWhere
          {
            Type = ConfigItemTypes.Service,
            Name = filter,
            Description = filter
          });
        }

        List<int> serviceDirections = null;
        if (directions != null)
        {
          // directions is a JSON array of ints, such as the "[1]" in the Swagger example, and each
          // value adds one Direction property clause. Malformed JSON throws, and the catch turns
          // it into an error response.
          serviceDirections = JsonConvert.DeserializeObject<List<int>>(directions);
          foreach (int direction in serviceDirections)
          {
            queryWhere.Add(new IntItemPropertyWhere
            {
              Type = ConfigItemTypes.Service,
              PropertyName = "Direction",
              Value = direction
            });
          }
        }

        // The total is counted with every clause, so it matches the set the page is drawn from.
        totalNumberOfServices = ServiceManager.Count(queryWhere);

        // The unfiltered clause list is rebuilt with only the System and deleted clauses, leaving
        // out the text and direction clauses.
        unfilteredTotalNumberOfItems = this.UnfilteredServiceCount(
          filter, serviceDirections, new List<IQueryWhere>()
        {
          new ItemWhere(ConfigItemTypes.System, id),
          includeDeletedWhere
        }, totalNumberOfServices);

        // The fetch happens only after ValidPaginationGetAll accepts the total, page size and
        // page.
        if (this.ValidPaginationGetAll(totalNumberOfServices, numberOfItems, page))
          services = ServiceManager.Get(itemSelect, queryWhere, orderPagedResult);

        return this.Response_Ok_WithEtag(CreateCollection_MultiOk(services, totalNumberOfServices, page, numberOfItems), CreateHeaderUnfilteredNumberOfItems(unfilteredTotalNumberOfItems));
      }
      catch (Exception ex)
      {
        return Response_Exception(ex, "Could not get Services");
      }
    }

    /// <summary>
    /// Returns the filtered total when there is no text filter and no direction list. Otherwise it
    /// counts with only the System and deleted clauses; for example, directions "[1]" matching 4 of
    /// 10 Services gives 10.
    /// </summary>
    private int UnfilteredServiceCount(string filter, List<int> directions, List<IQueryWhere> unfilteredQueryWhere, int totalNumberOfServices)
    {
      return string.IsNullOrEmpty(filter)
        && (directions == null || directions.Count == 0)
          ? totalNumberOfServices
          : ServiceManager.Count(unfilteredQueryWhere);
    }

    /// <summary>
    /// Gets Contracts belonging to a System.
    /// </summary>
    /// <param name="id">The Id of the System</param>
    /// <param name="includeDeleted">Optionally include deleted Contracts</param>
    /// <param name="numberOfItems">Number of Contracts to retrieve</param>
    /// <param name="filter">Filter on Name or Description</param>
    /// <param name="page">Page starting at 1</param>
    /// <param name="orderBy">Order Contracts by Field and Sort Order. Sample: CreatedDate=ASC,ModifiedDate=DESC</param>
    [HttpGet]
    [Route("{id:int}/Contracts")]
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Gallerel.Model.Config.Contract>))]
    [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    public HttpResponseMessage Contracts(int id, bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
    {
      try
      {
        List<Gallerel.Model.Config.Contract> contracts = new List<Gallerel.Model.Config.Contract>();

        int totalNumberOfContracts = 0;
        int unfilteredTotalNumberOfItems = 0;

        // Contracts are selected with their Services included.
        ItemSelect itemSelect = new ItemSelect(ConfigItemTypes.Contract).Include(ConfigItemTypes.Service);
        OrderedPagedResult orderPagedResult = new OrderedPagedResult(numberOfItems, page, orderBy);

        IncludeDeletedWhere includeDeletedWhere = new IncludeDeletedWhere(ConfigItemTypes.Contract, includeDeleted);

        // The base clauses limit results to this System's Contracts plus the deleted rule; a text
        // filter adds one Name and Description clause.
        List<IQueryWhere> queryWhere = new List<IQueryWhere>() {
          new ItemWhere
          {
            Type = ConfigItemTypes.System,
            Id = id
          },
          includeDeletedWhere
        };

        if (!string.IsNullOrWhiteSpace(filter))
        {
          queryWhere.Add(new ItemWhere
          {
            Type = ConfigItemTypes.Contract,
            Name = filter,
            Description = filter
          });
        }

        totalNumberOfContracts = ContractManager.Count(queryWhere);

        // null is passed for services, so only the text filter decides whether the second count
        // runs.
        unfilteredTotalNumberOfItems = this.UnfilteredContractCount(
          filter, null, new List<IQueryWhere>()
        {
          new ItemWhere
          {
            Type = ConfigItemTypes.System,
            Id = id
          },
          includeDeletedWhere
        }, totalNumberOfContracts);

        if (this.ValidPaginationGetAll(totalNumberOfContracts, numberOfItems, page))
          contracts = ContractManager.Get(itemSelect, queryWhere, orderPagedResult);

        return this.Response_Ok_WithEtag(CreateCollection_MultiOk(contracts, totalNumberOfContracts, page, numberOfItems), CreateHeaderUnfilteredNumberOfItems(unfilteredTotalNumberOfItems));
      }
      catch (Exception ex)
      {
        return Response_Exception(ex, "Could not get Contracts");
      }
    }

    /// <summary>
    /// Uses IsNullOrWhiteSpace, so a whitespace-only filter, which added no clause above, also
    /// reuses the filtered total. Otherwise the count runs with only the System and deleted
    /// clauses.
    /// </summary>
    private int UnfilteredContractCount(string filter, List<int> services, List<IQueryWhere> unfilteredQueryWhere, int totalNumberOfContracts)
    {
      return string.IsNullOrWhiteSpace(filter)
        && (services == null || services.Count == 0)
          ? totalNumberOfContracts
          : ContractManager.Count(unfilteredQueryWhere);
    }

    #endregion
  }
}
