/*
 * Serves administrator-only HTTP endpoints that read display fields: a paged, filtered listing, a
 * lookup by id, and a default set merged with stored fields. GetDisplayFieldTypes turns a
 * view-type flag value into a list of display field types. That list scopes every
 * DisplayFieldManager query made by List and UnfilteredCount. List returns the filtered total with
 * the page, and sends a total that ignores the filter as a response header. Default builds a
 * fixed, ordered list for the view, swaps in stored fields of the same type and name, and every
 * action turns exceptions into an error response.
 */
using Gallerel.Model.Config;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebApi.Attributes;
using Swagger.Net.Annotations;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace Gallerel.WebApi.ApiControllers
{
	/// <summary>Controller responsible for Display Fields.</summary>
	[RoutePrefix("api/DisplayFields")]
	[GallerelAuthorization(ProtectionLevels.Administrator)]
	public class DisplayFieldsController : BaseApiController
	{
		/// <summary>
		/// Holds the route segment used after "api/" in the RoutePrefix attribute.
		/// </summary>
		internal static string RoutePrefix = "DisplayFields";

        /// <summary>
        /// Maps view flags to display field types, testing each flag separately so that a combined
        /// value collects the types of both. LogView alone yields Repository, EventDetail,
        /// SearchField and EventComment. MonitorView alone yields ResourceDetail and
        /// ResourceDynamicValue, and both flags together yield all six. With neither flag set the
        /// list is empty, and callers treat an empty list as an invalid view type.
        /// </summary>
        private List<DisplayFieldType> GetDisplayFieldTypes(DisplayFieldViewType viewType)
        {
            List<DisplayFieldType> ViewTypes = new List<DisplayFieldType>();
            if (viewType.HasFlag(DisplayFieldViewType.LogView))
            {
                ViewTypes.Add(DisplayFieldType.Repository);
            }

            if (viewType.HasFlag(DisplayFieldViewType.LogView) || viewType.HasFlag(DisplayFieldViewType.LogView))
            {
                ViewTypes.Add(DisplayFieldType.EventDetail);
                ViewTypes.Add(DisplayFieldType.SearchField);
                ViewTypes.Add(DisplayFieldType.EventComment);
            }

            if (viewType.HasFlag(DisplayFieldViewType.MonitorView))
            {
                ViewTypes.Add(DisplayFieldType.ResourceDetail);
                ViewTypes.Add(DisplayFieldType.ResourceDynamicValue);
            }

            return ViewTypes;
        }

		/// <summary>
		/// Get all Display Fields for the specified Display Field View Type.
		/// </summary>
		/// <param name="viewType">The view type.</param>
		/// <param name="includeDeleted">Should Deleted Display Fields be included.</param>
		/// <param name="numberOfItems">Number of items to-be returned, used for Pagination.</param>
		/// <param name="page">Page to return, used for Pagination.</param>
		/// <param name="filter">Specifying how you would like to filter result set..</param>
        /// <param name="displayFieldType">Specify the Display Field Type.</param>
        /// <param name="orderBy">Specify how you would like to order the results.</param>
		/// <returns>Returns all Display Fields.</returns>
		[Route("")]
		[HttpGet]
		[SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<DisplayField>))]
		[SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
		[SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
		public HttpResponseMessage List(DisplayFieldViewType viewType, bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", DisplayFieldType? displayFieldType = null, string orderBy = null)
		{
			try
			{
                // An explicit displayFieldType narrows the query to that single type and skips the
                // view-type validation below.
                List<DisplayFieldType> viewTypes = new List<DisplayFieldType>();
                if (displayFieldType.HasValue)
                {
                    viewTypes.Add(displayFieldType.Value);
                }
                else
                {
                    viewTypes = GetDisplayFieldTypes(viewType);

                    if (viewTypes.Count == 0)
                    {
                        return Response_BadRequest("", "ViewType", "Not a valid View Type");
                    }
                }
				// items stays empty when the pagination check rejects the request, but the totals
				// are still sent, so the caller gets an empty collection together with the real
				// count.
				List<DisplayField> items = new List<DisplayField>();
				int totalNumberOfItems = 0;
				int unFiltered = 0;
				//Get items from the Database (DAL)

				if (includeDeleted.HasValue && includeDeleted.Value)
				{
                    // Deleted fields are counted only when includeDeleted is explicitly true; null
                    // and false both take the active-only branch.
                    totalNumberOfItems = DisplayFieldManager.CountAll(filter, viewTypes);
                    // The filtered total is computed first because UnfilteredCount reuses it when
                    // neither a filter nor a type narrows the query.
                    unFiltered = UnfilteredCount(viewType, true, filter, displayFieldType, totalNumberOfItems);
					if (ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
					{
                        items = DisplayFieldManager.GetAll(numberOfItems, page, filter, viewTypes, orderBy);
					}
                    
				}
				else
				{
                    totalNumberOfItems = DisplayFieldManager.CountAllActive(filter, viewTypes);
                    unFiltered = UnfilteredCount(viewType, false, filter, displayFieldType, totalNumberOfItems);
					if (ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
					{
                        items = DisplayFieldManager.GetAllActive(numberOfItems, page, filter, viewTypes, orderBy);
					}
				}

				// Paging links are built from the filtered total, while the unfiltered count
				// travels separately as a header.
				return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(items, totalNumberOfItems, page, numberOfItems), CreateHeaderUnfilteredNumberOfItems(unFiltered));
			}
			catch (Exception ex)
			{
				// Any failure, including the exception thrown by UnfilteredCount, ends here as an
				// error response rather than a bad request.
				return Response_Exception(ex, "Could not get Display Fields");
			}
		}

        /// <summary>
        /// Counts the fields the whole view holds with no text filter and no single-type
        /// restriction, keeping the same deleted/active choice as the caller. Example: filter "abc"
        /// matches 3 of 40 active LogView fields, so the total is 3, and this method recounts with
        /// a null filter over all four LogView types to give 40. It derives the types from
        /// viewType, not displayFieldType, so a view value that maps to no types throws here even
        /// when List accepted an explicit type.
        /// </summary>
        private int UnfilteredCount(DisplayFieldViewType viewType, bool includeDeleted, string filter, DisplayFieldType? displayFieldType, int totalNumberOfItems)
        {
            List<DisplayFieldType> viewTypes = GetDisplayFieldTypes(viewType);
            if (viewTypes.Count == 0)
            {
                throw new Exception("Not a valid View Type");
            }
            int unFiltered;
            // Without a filter or a type restriction, the caller's query already covered the whole
            // view, so the extra database count is skipped.
            if (string.IsNullOrEmpty(filter) && !displayFieldType.HasValue)
            {
                unFiltered = totalNumberOfItems;
            }
            else
            {
                if (includeDeleted)
                {
                    unFiltered = DisplayFieldManager.CountAll(null, viewTypes);
                }
                else
                {
                    unFiltered = DisplayFieldManager.CountAllActive(null, viewTypes);
                }
            }

            return unFiltered;
        }

		/// <summary>Get a Display Field based on a specific Id.</summary>
		/// <param name="id">The Display Field Identity.</param>
		/// <returns>Returns a specific Display Field.</returns>
		[Route("{id:int}")]
		[HttpGet]
		[SwaggerResponse(HttpStatusCode.OK, Type = typeof(DisplayField))]
		[SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
		[SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
		[SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
		public HttpResponseMessage Get(int id)
		{
			try
			{
				DisplayField item = DisplayFieldManager.GetById(id);

				// A missing id yields 404 with the id echoed in the message.
				if (item == null)
				{
					return Response_NotFound("404", "Not Found", $"The provided Display Field id '{id}' does not match with any of the existing Display Fields.");
				}

				// A single item needs no unfiltered-count header, so null is passed.
				return Response_Ok_WithEtag(CreateCollection_SingleOk(item), null);
			}
			catch (Exception ex)
			{
				return Response_Exception(ex, "Could not get Display Field");
			}
		}

		/// <summary>Get Default Display Fields for the specified Display Field View Type.</summary>
		/// <param name="viewType">The view type.</param>
		/// <returns>Returns all Default Display Fields.</returns>
		/// <remarks>Returns a unified list of Default Display Fields and User created Display Fields. If a User created Display Field exists of a specific Type, it is prioritized over the Default Display Field.</remarks>
		[Route("Default")]
		[HttpGet]
		[SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<DisplayField>))]
		[SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
		[SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
		public HttpResponseMessage Default(DisplayFieldViewType viewType)
		{
			try
			{
				// These types limit the stored-field query below to the kinds that appear in the
				// chosen default list.
				List<DisplayFieldType> viewTypes = new List<DisplayFieldType>();
                List<DisplayField> DefaultItems;

                // Any value carrying the LogView flag gets the log defaults, including one that
                // also carries MonitorView. The monitor branch below is reached only when the
                // value equals MonitorView exactly.
                if (viewType.HasFlag(DisplayFieldViewType.LogView) || viewType.HasFlag(DisplayFieldViewType.LogView))
                {
                    viewTypes.Add(DisplayFieldType.EventDetail);
                    // Only EventDetail and Repository are queried, because those are the only
                    // types among the log defaults.
                    viewTypes.Add(DisplayFieldType.Repository);
                    DefaultItems = new List<DisplayField>()
                    {
                        new DisplayField(){ Order=0, DisplayFieldType=DisplayFieldType.EventDetail, EventDetail=new EventDetail(){ Name = "LogDateTime", DisplayName = "Log Date Time"}},
                        new DisplayField(){ Order=1, DisplayFieldType=DisplayFieldType.EventDetail, EventDetail=new EventDetail(){ Name = "ProcessingState", DisplayName = "State"}},
                        new DisplayField(){ Order=2, DisplayFieldType=DisplayFieldType.Repository, Repository=new Repository(){ Name = "MessageType", DisplayName = "Message Type"}},
                        new DisplayField(){ Order=3, DisplayFieldType=DisplayFieldType.Repository, Repository=new Repository(){ Name = "EndPoint", DisplayName = "End Point"}},
                        new DisplayField(){ Order=4, DisplayFieldType=DisplayFieldType.EventDetail, EventDetail=new EventDetail(){ Name = "EndPointDirection", DisplayName = "Direction"}},
                        new DisplayField(){ Order=5, DisplayFieldType=DisplayFieldType.EventDetail, EventDetail=new EventDetail(){ Name = "LogText", DisplayName = "Log Text"}},

                    };

                }
                else if (viewType == DisplayFieldViewType.MonitorView)
                {
                    viewTypes.Add(DisplayFieldType.ResourceDetail);
                    DefaultItems = new List<DisplayField>()
                    {
                        new DisplayField(){ Order=0, DisplayFieldType=DisplayFieldType.ResourceDetail, ResourceDetail=new ResourceDetail(){ Name = "StatusCode", DisplayName = ""}},
                        new DisplayField(){ Order=1, DisplayFieldType=DisplayFieldType.ResourceDetail, ResourceDetail=new ResourceDetail(){ Name = "Name", DisplayName = "Name"}},
                        new DisplayField(){ Order=2, DisplayFieldType=DisplayFieldType.ResourceDetail, ResourceDetail=new ResourceDetail(){ Name = "MonitorAgent", DisplayName = "Monitoring Agent"}},
                        new DisplayField(){ Order=3, DisplayFieldType=DisplayFieldType.ResourceDetail, ResourceDetail=new ResourceDetail(){ Name = "Category", DisplayName = "Category"}},
                        new DisplayField(){ Order=4, DisplayFieldType=DisplayFieldType.ResourceDetail, ResourceDetail=new ResourceDetail(){ Name = "Application", DisplayName = "Application"}},
                        new DisplayField(){ Order=5, DisplayFieldType=DisplayFieldType.ResourceDetail, ResourceDetail=new ResourceDetail(){ Name = "LogText", DisplayName = "Log Text"}}
                    };
                }
                else
                {
                    // Values matching neither branch are rejected before any database access.
                    return Response_BadRequest("", "ViewType", "Not a valid View Type");
                }

			
				List<DisplayField> userCreatedItems = new List<DisplayField>();

				// Stored fields of the chosen types are loaded once, with no filter or ordering,
				// and scanned again for each default entry.
				List<DisplayField> userItems = DisplayFieldManager.GetAll(-1, -1, null, viewTypes, null);
				// Match the order of display fields
				foreach (DisplayField defaultItem in DefaultItems)
				{
					// Tracks whether any stored field replaced this default, so that the default
					// itself is added only when none did.
					bool anyMatched = false;
					foreach (DisplayField userCreatedItem in userItems)
					{
						bool matched = false;
						// A match needs the same type and an equal name in that type's detail
						// object; the types compared here are the only ones that can match.
						if (userCreatedItem.DisplayFieldType == defaultItem.DisplayFieldType)
						{
							if (userCreatedItem.DisplayFieldType == DisplayFieldType.EventDetail)
							{
								matched = IBSS.Libraries.Common.Generic.Strings.Compare(userCreatedItem.EventDetail.Name, defaultItem.EventDetail.Name);
							}
							else if (userCreatedItem.DisplayFieldType == DisplayFieldType.Repository)
							{
								matched = IBSS.Libraries.Common.Generic.Strings.Compare(userCreatedItem.Repository.Name, defaultItem.Repository.Name);

							}
							else if (userCreatedItem.DisplayFieldType == DisplayFieldType.ResourceDetail)
							{
								matched = IBSS.Libraries.Common.Generic.Strings.Compare(userCreatedItem.ResourceDetail.Name, defaultItem.ResourceDetail.Name);
							}
						}
						if (matched)
						{
                            // For 'ProcessingState', always use 'State'
                            if (userCreatedItem.DisplayFieldType == DisplayFieldType.EventDetail && IBSS.Libraries.Common.Generic.Strings.Compare(userCreatedItem.EventDetail.Name, "ProcessingState"))
                            {
                                // The stored object is changed in place, so the forced renaming
                                // and the new Order below are part of what is returned.
                                userCreatedItem.ArtifactRenaming = "State";
                            }
                            // Taking the default's Order makes the output follow the default
                            // list's sequence whatever order the fields were stored in. A stored
                            // field whose name matches no default is left out of the result.
                            userCreatedItem.Order = defaultItem.Order;
							userCreatedItems.Add(userCreatedItem);
							anyMatched = true;

						}
					}
					if (!anyMatched)
					{
						// The hard-coded default fills the slot only when no stored field of the
						// same type and name exists.
						userCreatedItems.Add(defaultItem);
					}
				}
                // The count is one per unmatched default plus every match, and can be higher
                // than the six defaults.
                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(userCreatedItems, userCreatedItems.Count, -1, -1), null);
			}
			catch (Exception ex)
			{
				// Errors in the lookup or the merge are reported with this message instead of a
				// partial list.
				return Response_Exception(ex, "Could not get Default Display Fields");
			}
		}
    }
}
