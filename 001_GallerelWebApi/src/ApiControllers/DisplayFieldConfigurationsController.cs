#region using

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Api.v1_0;
using Gallerel.Model.Config;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using log4net;
using Newtonsoft.Json;
using Gallerel.WebApi.Attributes;
using Gallerel.WebApi.Models;
using Swagger.Net.Annotations;

#endregion

namespace Gallerel.WebApi.ApiControllers
{
	/// <summary>
	/// REST Service for Display Field Configurations
	/// Protection: Gallerel Administrators
	///
	/// To use first authenticate by calling Login and then attach the token in any request header: 
	/// 	Authorization: Bearer add_token_here
	/// </summary>
	[RoutePrefix( "api/DisplayFieldConfigurations" )]
	[GallerelAuthorization( ProtectionLevels.Administrator )]
	public class DisplayFieldConfigurationsController : BaseApiController
{
	/// <summary>
	/// List Display Field Configurations
	/// </summary>
	/// <param name="includeDeleted">Default:null - All, True - Include deleted, False - Non-deleted</param>
	/// <param name="numberOfItems">Default: 25 - Max number of items to return</param>
	/// <param name="page">Which page to return (pagination)</param>
	/// <param name="filter">Optional: Filter on List of Display Field Configurations</param>
	/// <param name="viewType">Optional: Display Field view type</param>
	/// <param name="orderBy">Optional: Order list by Name or LogViewId</param>
	/// <returns>
	/// 200 OK - Everything Worked - Return List of Display Field Configurations
	/// 401 Unauthorized - Input user hasn't sufficient rights to call API
	/// 500 Internal Server Error - Something went wrong serverside.
	/// </returns>
	[RouteAttribute( "" )]
	[HttpGet]
	[SwaggerResponse( HttpStatusCode.OK, Type = typeof( IEnumerable<DisplayFieldConfiguration> ) )]
	[SwaggerResponse( HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof( Error ) )]
	[SwaggerResponse( HttpStatusCode.InternalServerError, Type = typeof( Error ) )]
	public HttpResponseMessage List( bool? includeDeleted = null,
		int numberOfItems = 25,
		int page = 1,
		string filter = "",
		DisplayFieldViewType viewType = DisplayFieldViewType.All,
		string orderBy = null )
	{
		try
		{
			//Get all
			IList<DisplayFieldConfiguration> displayFieldConfigurationList = new List<DisplayFieldConfiguration>();

			var totalItems = 0;
			// Only an explicit true reads deleted rows; both null (the default) and false take the
			// active-only branch, so "null - All" in the summary does not hold.
			if ( includeDeleted.HasValue &&
				includeDeleted.Value )
			{
				// The count is taken with the same filter and view type as the page query, so the
				// paging links built from totalItems match the rows returned.
				totalItems = DisplayFieldConfigurationManager.CountAll( filter, viewType );

				// When the page is out of range for totalItems, the list stays empty and the
				// response is still 200 with the count, not an error.
				if ( ValidPaginationGetAll( totalItems, numberOfItems, page ) )
				{
					displayFieldConfigurationList = DisplayFieldConfigurationManager.GetAll( numberOfItems, page, filter, viewType, orderBy );
				}
			}
			else
			{
				//Get all active only.
				totalItems = DisplayFieldConfigurationManager.CountAllActive( filter, viewType );

				if ( ValidPaginationGetAll( totalItems, numberOfItems, page ) )
				{
					displayFieldConfigurationList = DisplayFieldConfigurationManager.GetAllActive( numberOfItems, page, filter, viewType, orderBy );
				}
			}

			// The collection carries totalItems, page and numberOfItems so the client can build
			// next and previous links; an empty list still goes through this path.
			return Response_Ok_WithEtag( CreateCollection_MultiOk_WithLinks( displayFieldConfigurationList, totalItems, page, numberOfItems ) );

		}
		catch ( Exception ex )
		{
			return Response_Exception( ex, "Could not get Display Field Configurations" );
		}
	}

	/// <summary>
	/// Get Display Field Configuration by Id
	/// </summary>
	/// <param name="id">Display Field Configuration Id</param>
	/// <returns>200 OK - Everything Worked - Return matching Display Field Configuration</returns>
	[RouteAttribute( "{id:int}" )]
	[HttpGet]
	[SwaggerResponse( HttpStatusCode.OK, Type = typeof( DisplayFieldConfiguration ) )]
	[SwaggerResponse( HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof( Error ) )]
	[SwaggerResponse( HttpStatusCode.NotFound, Type = typeof( Error ) )]
	[SwaggerResponse( HttpStatusCode.InternalServerError, Type = typeof( Error ) )]
	public HttpResponseMessage Get( int id )
	{
		try
		{
			var displayFieldConfiguration = DisplayFieldConfigurationManager.GetById( id );

			// The manager returns null for an unknown id, which is mapped to 404 here rather than
			// left to surface as a 500 from the catch.
			if ( displayFieldConfiguration == null )
			{
				return Response_NotFound( "404", "Not Found", $"The provided Display Field Configuration id '{id}' does not match with any of the existing Display Field Configurations." );
			}

			return Response_Ok_WithEtag( CreateCollection_SingleOk( displayFieldConfiguration ) );
		}
		catch ( Exception ex )
		{
			return Response_Exception( ex, "Could not get Display Field Configuration" );
		}
	}

	/// <summary>
	/// Get Display Field Configuration by Name (Exact match)
	/// </summary>
	/// <param name="name">Display Field Configuration Name</param>
	/// <returns>200 OK - Everything Worked - Return matching Display Field Configuration</returns>
	[Route( "GetByName" )]
	[ActionName( "GetByName" )]
	[HttpGet]
	[SwaggerResponse( HttpStatusCode.OK, Type = typeof( IEnumerable<DisplayFieldConfiguration> ) )]
	[SwaggerResponse( HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof( Error ) )]
	[SwaggerResponse( HttpStatusCode.NotFound, Type = typeof( Error ) )]
	[SwaggerResponse( HttpStatusCode.InternalServerError, Type = typeof( Error ) )]
	public HttpResponseMessage GetByName( string name )
	{
		try
		{
			var displayFieldConfiguration = DisplayFieldConfigurationManager.GetByName( name );

			// The lookup is by exact name; a null result is answered with 404 and the name echoed
			// back in the message.
			if ( displayFieldConfiguration == null )
			{
				return Response_NotFound( "404", "Not Found", $"The provided Display Field Configuration name '{name}' does not match with any of the existing Display Field Configurations." );
			}

			return Response_Ok_WithEtag( CreateCollection_SingleOk( displayFieldConfiguration ) );
		}
		catch ( Exception ex )
		{
			return Response_Exception( ex, "Could not get Display Field Configuration by Name" );
		}
	}

	/// <summary>
	/// Add a new Display Field Configurations
	/// </summary>
	/// <param name="data">Display Field Configuration Data</param>
	/// <returns>
	/// 201 OK - Display Field Configuration was created.
	/// 400 Bad Request - The input is invalid.
	/// 404 Not Found - The provided Display Field Configuration id could not be found.
	/// 500 Internal Error - An unhandled error occurred.
	/// </returns>
	[RouteAttribute( "" )]
	[ActionName( "Add" )]
	[HttpPost]
	[SwaggerResponse( HttpStatusCode.Created, Type = typeof( DisplayFieldConfiguration ) )]
	[SwaggerResponse( HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof( Error ) )]
	[SwaggerResponse( HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof( Error ) )]
	[SwaggerResponse( HttpStatusCode.InternalServerError, Type = typeof( Error ) )]
	public HttpResponseMessage Add( [FromBody]DisplayFieldConfiguration data )
	{
		try
		{
			// Validation errors and the name clash are gathered into one list so the client
			// receives every input error in a single 400.
			var validationResult = ValidateItem( data );

			//Verify Name is available.
			if ( !DisplayFieldConfigurationManager.IsNameAvailable( data.Name ) )
			{
				validationResult.Add( new Error { Title = "Display Field Configuration name", Message = "Display Field Configuration name already in use on another Display Field Configuration" } );
			}

			if ( validationResult.Count > 0 )
			{
				return Response_BadRequest( "400", "Bad Request", "Input error(s)", validationResult );
			}

			// Each save gets a fresh sequential Guid passed to the manager alongside the data.
			var cursor = (Guid)SequentialGuid.NewSequentialGuid();
			var newLogView = DisplayFieldConfigurationManager.Save( data, cursor );
			//Return created
			return Response_Created( CreateCollection_SingleOk( newLogView ) );
		}
		catch ( Exception ex )
		{
			return Response_Exception( ex, "Error on Add of Display Field Configuration" );
		}
	}

	/// <summary>
	/// Edit Display Field Configuration
	/// </summary>
	/// <param name="id">Display Field Configuration Id</param>
	/// <param name="data">Display Field Configuration Data</param>
	/// <returns>
	/// 200 OK - Display Field Configuration was updated.
	/// 400 Bad Request - The input is invalid.
	/// 404 Not Found - The provided Display Field Configuration id could not be found.
	/// 500 Internal Error - An unhandled error occurred.
	/// </returns>
	[RouteAttribute( "{id:int}" )]
	[HttpPut]
	[SwaggerResponse( HttpStatusCode.OK, Type = typeof( DisplayFieldConfiguration ) )]
	[SwaggerResponse( HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof( Error ) )]
	[SwaggerResponse( HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof( Error ) )]
	[SwaggerResponse( HttpStatusCode.NotFound, Type = typeof( Error ) )]
	[SwaggerResponse( HttpStatusCode.InternalServerError, Type = typeof( Error ) )]
	public HttpResponseMessage Edit( int id, [FromBody]DisplayFieldConfiguration data )
	{
		try
		{
			// The item is loaded before validation because its current name is needed below; an
			// unknown id gives null here and is answered with 404.
			var originalItem = DisplayFieldConfigurationManager.GetById( id );
			if ( originalItem == null )
			{
				return Response_NotFound( "404", "Not Found", $"The provided Display Field Configuration id '{id}' does not match with any of the existing Display Field Configurations." );
			}
			// The route id overrides any id in the body, so the save always targets the addressed
			// record.
			data.DisplayFieldConfigurationId = id;

			var validationResult = ValidateItem( data );

			//Verify Id is available. Not needed. We use the provided database index.

			//Verify Name is available.
			if ( !( Strings.Compare( originalItem.Name, data.Name, true ) || DisplayFieldConfigurationManager.IsNameAvailable( data.Name ) ) )
			{
				validationResult.Add( new Error { Title = "Display Field Configuration name", Message = "Display Field Configuration name already in use on another Display Field Configuration" } );
			}

			if ( validationResult.Count > 0 )
			{
				return Response_BadRequest( "400", "Bad Request", "Input error(s)", validationResult );
			}

			var cursor = (Guid)SequentialGuid.NewSequentialGuid();
			// The saved item, not the request body, is returned so the client sees the stored
			// state.
			originalItem = DisplayFieldConfigurationManager.Save( data, cursor );
			//Return updated
			return Response_Ok( CreateCollection_SingleOk( originalItem ) );
		}
		catch ( Exception ex )
		{
			return Response_Exception( ex, "Error on Edit of Display Field Configuration" );
		}
	}

	/// <summary>
	/// Duplicate Display Field Configuration
	/// </summary>
	/// <param name="id">Source Display Field Configuration Id</param>
	/// <param name="itemName">New Display Field Configuration Item Name</param>
	/// <returns>
	/// 201 OK - Display Field Configuration was created as a copy of the source item.
	/// 400 Bad Request - The input is invalid.
	/// 500 Internal Error - An unhandled error occurred.
	/// </returns>
	[RouteAttribute( "{id:int}/Duplicate" )]
	[HttpPost]
	[SwaggerResponse( HttpStatusCode.Created, Type = typeof( LogView ) )]
	[SwaggerResponse( HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof( Error ) )]
	[SwaggerResponse( HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof( Error ) )]
	[SwaggerResponse( HttpStatusCode.InternalServerError, Type = typeof( Error ) )]
	public HttpResponseMessage Duplicate( int id, [FromBody]ItemName itemName )
	{
		try
		{
			// The new name is checked before the source is loaded, so a clash returns 400 without
			// touching the source record.
			var validationResult = ValidateItem( itemName );

			//Verify Name is available.
			if ( !DisplayFieldConfigurationManager.IsNameAvailable( itemName.Name ) )
			{
				validationResult.Add( new Error { Title = "Display Field Configuration name", Message = "The Display Field Configuration name is already in use" } );
			}

			if ( validationResult.Count > 0 )
			{
				return Response_BadRequest( "400", "Bad Request", "Input error(s)", validationResult );
			}

			// An unknown source id gives null here and is answered with 404.
			var originalItem = DisplayFieldConfigurationManager.GetById( id );
			if ( originalItem == null )
			{
				return Response_NotFound( "404", "Not Found", $"The provided Display Field Configuration id '{id}' does not match with any of the existing Display Field Configurations." );
			}

			//Copy by Serializing
			var replicatedItem = JsonConvert.DeserializeObject<DisplayFieldConfiguration>( JsonConvert.SerializeObject( originalItem ) );

			//Set new Id
			replicatedItem.Name = itemName.Name;
			// Clearing the id makes the copy a new record when passed to Add, rather than an
			// overwrite of the source.
			replicatedItem.DisplayFieldConfigurationId = null;

			// Add repeats validation and the name check and returns 201 with the created item, so
			// Duplicate answers exactly as a direct create would.
			return Add( replicatedItem );
		}
		catch ( Exception ex )
		{
			return Response_Exception( ex, "Duplicate Log View" );
		}
	}

	/// <summary>
	/// Restore a soft deleted Display Field Configuration
	/// </summary>
	/// <param name="id">Display Field Configuration Id</param>
	/// <returns>
	/// 200 OK - Display Field Configuration was restored.
	/// 400 Bad Request - The input is invalid.
	/// 404 Not Found - The provided Log View id could not be found.
	/// 500 Internal Error - An unhandled error occurred.
	/// </returns>
	[RouteAttribute( "{id:int}/Restore" )]
	[HttpPut]
	[SwaggerResponse( HttpStatusCode.OK, Type = typeof( bool ) )]
	[SwaggerResponse( HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof( Error ) )]
	[SwaggerResponse( HttpStatusCode.InternalServerError, Type = typeof( Error ) )]
	public HttpResponseMessage Restore( int id )
	{
		try
		{
			// Restore, like Save and Delete, is given its own sequential Guid for this call.
			var cursorId = (Guid)SequentialGuid.NewSequentialGuid();

			DisplayFieldConfigurationManager.Restore( id, cursorId );

			// The body is a collection with a single item holding the status text, the same shape
			// Delete returns.
			var collection = new Collection()
			{
				Href = this.Request.RequestUri,
				Items = new List<Item>
					{
						new Item
						{
							Data = ActionStatus.Ok.ToString()
						}
					}
			};

			return Response_Ok_WithEtag( collection );
		}
		catch ( Exception ex )
		{
			return Response_Exception( ex, $"Could not restore Display Field Configuration {id}" );
		}
	}

	/// <summary>
	/// Delete Display Field Configuration
	///
	/// Note 1: Soft Delete
	/// The Display Field Configuration storage record is marked as Deleted in the database.
	/// To restore a soft deleted record, update the IsDeleted flag to false.
	///
	/// Note 2: Cascading
	/// None
	/// </summary>
	/// <param name="id">Display Field Configuration Id</param>
	/// <returns>
	/// 200 OK - Display Field Configuration was deleted.
	/// 400 Bad Request - The input is invalid.
	/// 404 Not Found - The provided Display Field Configuration id could not be found.
	/// 500 Internal Error - An unhandled error occurred.
	/// </returns>
	[RouteAttribute( "{id:int}" )]
	[HttpDelete]
	[SwaggerResponse( HttpStatusCode.OK, Type = typeof( bool ) )]
	[SwaggerResponse( HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof( Error ) )]
	[SwaggerResponse( HttpStatusCode.InternalServerError, Type = typeof( Error ) )]
	public HttpResponseMessage Delete( int id )
	{
		// This method has no try block, so any exception from the manager goes to the framework
		// rather than through Response_Exception.
		var cursorId = (Guid)SequentialGuid.NewSequentialGuid();
		// Only the id is filled in; the manager gets a stub record, and the row is marked deleted
		// rather than removed.
		DisplayFieldConfigurationManager.Delete( new DisplayFieldConfiguration { DisplayFieldConfigurationId = id }, cursorId );
		Collection collection = new Collection
		{
			Href = this.Request.RequestUri,
			Items = new List<Item>
					{
						new Item
						{
							Data = ActionStatus.Deleted.ToString()
						}
					}
		};

		return Response_Ok_WithEtag( collection );
	}

		/// <summary>
		/// Check if Name is Available (Available/Not Available)
		/// </summary>
		/// <param name="name">Display Field Configuration name</param>
		/// <param name="id">Optional: Display Field Configuration id</param>
		/// <returns>
		/// 200 OK - Name Availability (True/False)
		/// 400 Bad Request - The input is invalid.
		/// 500 Internal Error - An unhandled error occurred.
		/// </returns>
		[Route( "IsNameAvailable" )]
		[Route( "{id:int}/IsNameAvailable" )]
		[ActionName( "IsNameAvailable" )]
		[HttpGet]
		[SwaggerResponse( HttpStatusCode.OK, Type = typeof( bool ) )]
		[SwaggerResponse( HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof( Error ) )]
		[SwaggerResponse( HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof( Error ) )]
		[SwaggerResponse( HttpStatusCode.InternalServerError, Type = typeof( Error ) )]
		public HttpResponseMessage IsNameAvailable( string name, int? id = null )
	{
		try
		{
			// Validate InputData
			if ( name == null || name.Length == 0 )
			{
				return Response_BadRequest( "400", "Bad Request", "name must be set" );
			}

			bool isNameAvailable = false;

			// Passing an id lets an item keep its own name: it counts as available when it equals
			// the stored name, ignoring case in the current culture.
			if ( id != null )
			{
				var item = DisplayFieldConfigurationManager.GetById( id.Value );

				if ( item == null )
				{
					return Response_NotFound( "404", "Not Found", $"The provided  Display Field Configuration id '{id}' does not match with any of the existing  Display Field Configuration." );
				}

				// Item is my self and the name is the same
				if ( string.Compare( item.Name, name, StringComparison.CurrentCultureIgnoreCase ) == 0 )
				{
					isNameAvailable = true;
				}
			}

			// Without an id, or when the name differs from the item's own, the global availability
			// check decides.
			if ( !isNameAvailable )
			{
				isNameAvailable = DisplayFieldConfigurationManager.IsNameAvailable( name );
			}

			return Response_Ok( CreateCollection_SingleOk( isNameAvailable ) );

		}
		catch ( Exception ex )
		{
			return Response_Exception( ex, "Could not check if name for Display Field Configuration is available" );
		}
	}

	internal static string RoutePrefix = "DisplayFieldConfigurations";
}
}
