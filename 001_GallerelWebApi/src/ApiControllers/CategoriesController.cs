/*
 * Exposes category administration over HTTP: each action hands data access to CategoryManager and
 * builds its reply with the base controller's collection and response helpers. List checks the
 * agent id list, counts matching categories with or without deleted ones, fetches a page only when
 * that page is valid, and adds a header with the unfiltered count. Edit and IsNameAvailable both
 * load the stored category first, so keeping its own name in any letter case is not treated as a
 * clash. GetByServiceIdsOrContractIds keeps each distinct query in the shared _cache for ten
 * seconds. Write actions pass a correlation id on to the manager and create a sequential GUID when
 * the caller sends none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using LazyCache;
using Swagger.Net.Annotations;
using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Api.v1_0;
using Gallerel.Model.Config;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebApi.Attributes;
using Gallerel.WebApi.Models;
using Error = IBSS.Libraries.Models.Generic.Api.Collection_Json.Error;

namespace Gallerel.WebApi.ApiControllers
{
  /// <summary>
  /// Every action needs the Administrator level from this attribute; List also carries its own
  /// attribute with the Repository flag added.
  /// </summary>
  [RoutePrefix("api/Categories")]
  [GallerelAuthorization(ProtectionLevels.Administrator)]
  public class CategoriesController : BaseApiController
  {
    /// <summary>
    /// Holds the resource segment without the "api/" part that the route attribute adds.
    /// </summary>
    internal static string RoutePrefix = "Categories";

    #region CRUD

    /// <summary>Get * Categories
    ///     <para>Required Gallerel security role: Administrator or Repository.</para>
    ///     <para>Security: RequiredHttpVerb-Head</para>
    ///     <para>DatasourceId: Repository</para>
    /// </summary>
    /// <param name="includeDeleted">If true books containing deleted items are fetched, if false only the none deleted items will be fetched. If the parameter isn't sent only non deleted items will be fetched.
    ///     <para>Default value: false.</para>
    /// </param>
    /// <param name="numberOfItems">Optional limitation of the maximum number of items to be returned in the collection.
    ///     <para>Default value: 25 (Gallerel.WebApi.Common.Defaults.DefaultNumberOfItemsPerPage) - Max: 100 (Gallerel.WebApi.Common.Defaults.MaxNumberOfItemsPerPage)</para>
    /// </param>
    /// <param name="page">Optional, number indicates which set of numberOfItems Categoriess should be returned in the collection.
    ///     <para>Default value: 1</para>
    /// </param>
    /// <param name="filter">Optional limitation to which items that should be included based on filter.
    ///     <para>Fiterable data: Name, Description</para>
    ///     <para>Default value: '' (Gallerel.WebApi.Common.Defaults.Filter)</para>
    /// </param>
    /// <param name="monitorAgentIds">Optional limitation to filter based on environments the user has access to.</param>
    /// <param name="orderBy">Optional limitation to sortable data which is Name <br /> (Example: "Name asc").</param>
    /// <returns></returns>
    [GallerelAuthorization(ProtectionLevels.Administrator | ProtectionLevels.Repository)]
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Category>))]
    [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    [Route("")]
    [HttpGet]
    public HttpResponseMessage List(bool? includeDeleted = default,
      int numberOfItems = 25,
      int page = 1,
      string filter = "",
      string monitorAgentIds = "",
      string orderBy = null)
    {
      // Exceptions from input checks, counting or fetching all end in the Response_Exception reply
      // at the bottom.
      try
      {
        var errors = new List<Error>();

        if (string.IsNullOrWhiteSpace(monitorAgentIds) == false)
        {
          try
          {
            // Each comma-separated entry must parse as an int: "3,7" passes, while "3,x" or "3,,7"
            // makes int.Parse throw on the bad or empty entry. The parsed numbers are thrown away,
            // and the raw string is what goes on to CategoryManager.
            foreach (var monitorAgentIdString in monitorAgentIds.Split(','))
            {
              int.Parse(monitorAgentIdString);
            }
          }
          catch
          {
            // The first bad entry ends the loop, so the reply holds one error however many entries
            // are wrong.
            errors.Add(
              new Error
              {
                Title = "monitorAgentIds",
                Message = "monitorAgentIds should be a comma separated list containing only available monitorAgentIds"
              }
            );
          }
        }

        // Returns before any database call is made.
        if (errors.Count > 0)
          return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

        IList<Category> items = new List<Category>();

        var totalNumberOfCategories = 0;
        var unfilteredNumberOfCategories = 0;

        // includeDeleted is nullable, so both null and false take the active-only branch.
        if (includeDeleted == true)
        {
          // All - Including deleted
          totalNumberOfCategories = CategoryManager.CountAll(filter, monitorAgentIds);
          unfilteredNumberOfCategories = UnfilteredCount(true, filter, monitorAgentIds, totalNumberOfCategories);

          // When the page check fails, items stays the empty list made above. The reply is still
          // 200 with the real total, so callers get an empty page rather than an error.
          if (ValidPaginationGetAll(totalNumberOfCategories, numberOfItems, page))
            items = CategoryManager.GetAll(numberOfItems, page, filter, monitorAgentIds, orderBy); // page as current page
        }
        else
        {
          // Only active items
          totalNumberOfCategories = CategoryManager.CountAllActive(filter, monitorAgentIds);
          unfilteredNumberOfCategories = UnfilteredCount(false, filter, monitorAgentIds, totalNumberOfCategories);

          if (ValidPaginationGetAll(totalNumberOfCategories, numberOfItems, page))
            items = CategoryManager.GetAllActive(numberOfItems, page, filter, monitorAgentIds, orderBy); // page as current page
        }

        // The filtered total drives the paging links, and the unfiltered count travels separately
        // as a header.
        return Response_Ok_WithEtag(
          CreateCollection_MultiOk_WithLinks(items, totalNumberOfCategories, page,
            numberOfItems), CreateHeaderUnfilteredNumberOfItems(unfilteredNumberOfCategories));
      }
      catch (Exception ex)
      {
        return Response_Exception(ex, "Could not get Categories");
      }
    }

    /// <summary>
    /// Reuses the filtered total when no filter text was given, which saves a second query.
    /// Otherwise it counts again with a null filter and the same agent ids. Example: filter "abc"
    /// matching 4 of the agents' 30 active categories gives a total of 4 and an unfiltered count of 30.
    /// </summary>
    private int UnfilteredCount(bool includeDeleted, string filter, string monitorAgentIds, int totalNumberOfCategories)
    {
      int unfilteredNumberOfCategories;
      // IsNullOrEmpty treats a filter of only spaces as a real filter, so that case triggers the
      // recount.
      if (string.IsNullOrEmpty(filter))
      {
        unfilteredNumberOfCategories = totalNumberOfCategories;
      }
      else if (includeDeleted)
      {
        unfilteredNumberOfCategories = CategoryManager.CountAll(null, monitorAgentIds);
      }
      else
      {
        unfilteredNumberOfCategories = CategoryManager.CountAllActive(null, monitorAgentIds);
      }
      return unfilteredNumberOfCategories;
    }

    /// <summary>
    ///     Get Category
    /// </summary>
    /// <param name="id">Equals Category.CategoryId</param>
    /// <returns></returns>
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Category>))]
    [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    [Route("{id:int}")]
    [HttpGet]
    public HttpResponseMessage Get(int id)
    {
      try
      {
        // A null result means the id is unknown and leads to the 404 below.
        var item = CategoryManager.GetById(id);

        if (item == null)
          return Response_NotFound("404", "Not Found", $"The provided Category id \'{id}\' does not match with any of the existing Categories.");

        return Response_Ok_WithEtag(CreateCollection_SingleOk(item));
      }
      catch (Exception ex)
      {
        return Response_Exception(ex, "Could not get Category");
      }
    }

    /// <summary>
    ///     Edit
    /// </summary>
    /// <param name="id">Equals Category.CategoryId</param>
    /// <param name="data">Category</param>
    /// <param name="correlationId">Use correlation Id to track transactions...</param>
    /// <returns></returns>
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Category))]
    [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    [Route("{id:int}")]
    [HttpPut]
    public HttpResponseMessage Edit(int id, Category data, Guid? correlationId = default)
    {
      try
      {
        // The stored category is needed both to prove the id exists and to compare its current
        // name with the new one.
        Category result = CategoryManager.GetById(id); // For log

        if (result == null)
          return Response_NotFound("404", "Not Found", $"The provided Category id \'{id}\' does not match with any of the existing Categories.");

        // The id from the URL overwrites any id in the body, so the route decides which category
        // is saved.
        data.CategoryId = id;

        var errors = ValidateItem(data);

        bool nameOk;

        // A case-insensitive match with the stored name skips the availability query. This lets a
        // category keep its name or change only its letter case, for example "Orders" to "orders".
        if (string.Compare(result.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
          nameOk = true;
        else
          nameOk = CategoryManager.IsNameAvailable(data.Name);

        // The name clash joins the ValidateItem errors, so one 400 reply reports every problem at
        // once.
        if (nameOk == false)
          errors.Add(new Error { Title = "Category name", Message = "Category name already in use on another Category" });

        if (errors.Count > 0)
          return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

        // result is replaced by the category the manager returns from the save, and that is what
        // goes back to the caller.
        result = CategoryManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid());

        return Response_Ok_WithEtag(CreateCollection_SingleOk(result));
      }
      catch (Exception ex)
      {
        return Response_Exception(ex, "Could not edit Category");
      }
    }


    /// <summary>
    /// Restore deleted Category
    /// </summary>
    /// <param name="id">Id of to be restored Category</param>
    /// <param name="correlationId">Use correlation Id to track transactions...</param>
    /// <returns>HttpOk if successful</returns>
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
    [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    [Route("{id:int}/Restore")]
    [HttpPut]
    public HttpResponseMessage Restore(int id, Guid? correlationId = default)
    {
      try
      {
        // Restores by id alone, with no lookup first; a failure from the manager reaches the catch
        // below.
        CategoryManager.Restore(id, correlationId ?? SequentialGuid.NewSequentialGuid());

        var collection = new Collection
        {
          Href = Request.RequestUri,
          Items = new List<Item> { new Item { Data = ActionStatus.Successful.ToString() } }
        };
        return Response_Ok_WithEtag(collection);
      }
      catch (Exception ex)
      {
        return Response_Exception(ex, $"There is a problem to restore Category with Id: {id}");
      }
    }

    /// <summary>
    ///     Delete Category
    /// </summary>
    /// <param name="id">Equals Category.CategoryId</param>
    /// <param name="correlationId">Use correlation Id to track transactions...</param>
    /// <returns>Success or fail.</returns>
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
    [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    [Route("{id:int}")]
    [HttpDelete]
    public HttpResponseMessage Delete(int id, Guid? correlationId = default)
    {
      // Only CategoryId is set on the category passed to the manager; no other fields are sent.
      CategoryManager.Delete(new Category { CategoryId = id }, correlationId ?? SequentialGuid.NewSequentialGuid());

      var collection = new Collection
      {
        Href = Request.RequestUri,
        Items = new List<Item> { new Item { Data = ActionStatus.Successful.ToString() } }
      };
      return Response_Ok_WithEtag(collection);
    }

    #endregion

    #region Is Available

    /// <summary>
    /// If Name exist but not associated with the Category Id or Name doesn't exist it's available.
    /// </summary>
    /// <param name="id">Name is surveyed to see if <see cref="id"/> has same name</param>
    /// <param name="name">Name should not be part of another existing Name.</param>
    /// <returns ><code>true</code> if Name is available else <code>false</code>.</returns>
    [HttpGet]
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
    [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    [Route("IsNameAvailable")]
    [Route("{id:int}/IsNameAvailable")]
    [ActionName("IsNameAvailable")]
    public HttpResponseMessage IsNameAvailable(string name, int? id = default)
    {
      try
      {
        // Rejects null and empty names only; a name made of spaces goes on to the checks below.
        if (name == null || name.Length == 0)
          return Response_BadRequest("400", "Bad Request", "name must be set");

        var available = false;

        // Without an id, from the route with no id segment, the answer comes from the manager's
        // check alone.
        if (id != null)
        {
          var result = CategoryManager.GetById(id.Value);

          if (result == null)
            return Response_NotFound("404", "Not Found", $"The provided Category id \'{id}\' does not match with any of the existing Category.");

          // Same rule as in Edit: the category's own name, in any letter case, counts as available
          // for that category.
          if (string.Compare(result.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
            available = true;
        }

        if (available == false)
          available = CategoryManager.IsNameAvailable(name);

        // Answers with Response_Ok rather than Response_Ok_WithEtag, so this reply carries no
        // ETag.
        return Response_Ok(CreateCollection_SingleOk(available));
      }
      catch (Exception ex)
      {
        return Response_Exception(ex, "Could not check if name for Category is available");
      }
    }

    #endregion

    /// <summary>
    ///     Get list of Categories based on Service and Contract Id:s.
    /// </summary>
    /// <returns>List{Category}</returns>
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(List<Category>))]
    [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    [Route("GetByServiceIdsOrContractIds")]
    [ActionName("GetByServiceIdsOrContractIds")]
    [HttpGet]
    public HttpResponseMessage GetByServiceIdsOrContractIds(string serviceIds = "", string contractIds = "",
      int numberOfItems = -1,
      int page = -1,
      string filter = "")
    {
      try
      {
        // Every query parameter goes into the key, so each distinct query has its own cache entry.
        // Example: serviceIds "1,2", contractIds "" and the defaults give "1,2__-1_-1_". A null
        // string joins as empty text.
        var key = string.Join("_", new[]
        {
          serviceIds?.ToString(), contractIds?.ToString(), numberOfItems.ToString(), page.ToString(), filter
        });

        // The factory runs only on a cache miss, and the entry expires ten seconds after it is
        // added. Within that window, identical requests get the stored result even if categories
        // change.
        return _cache.GetOrAdd($"Categories_GetByServiceIdsOrContractIds_{key}", () =>
        {
          var items = CategoryManager.GetAllByServiceIdsOrContractIds(
            GetIntListFromString(serviceIds), GetIntListFromString(contractIds),
            numberOfItems: numberOfItems, page: page, filter: filter);

          // totalItems is the count of items returned, not of all matches. With numberOfItems 10
          // and page 2, the total can be at most 10.
          return new CachedResult
          {
            Collection = CreateCollection_MultiOk(
              items: items,
              totalItems: items.Count,
              currentPage: page, numberOfItemsPerPage: numberOfItems)
          };
        }, DateTimeOffset.UtcNow.AddSeconds(10)).Response(this);
      }
      catch (Exception ex)
      {
        return Response_Exception(ex, $"Failed to get monitor agents by service or contract ids: {serviceIds}; {contractIds} ");
      }
    }
  }
}
