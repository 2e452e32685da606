#region using

using IBSS.Libraries.Common.Assemblies;
using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Config;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using log4net;
using Gallerel.WebApi.Attributes;
using Swagger.Net.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.Web.Http;
using IBSS.Libraries.DAL;
using log4net.Repository.Hierarchy;
using IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces;
using IBSS.Libraries.Models.Generic.AutoFields;

#endregion

namespace Gallerel.WebApi.ApiControllers
{

	/// <summary>
	/// Class CustomFieldTypesController.
	/// Implements the <see cref="Gallerel.WebApi.ApiControllers.BaseApiController" />
	/// </summary>
	/// <seealso cref="Gallerel.WebApi.ApiControllers.BaseApiController" />
	[RoutePrefix("api/CustomFieldTypes")]
	[GallerelAuthorization(ProtectionLevels.Administrator | ProtectionLevels.Repository)]
	public class CustomFieldTypesController : BaseApiController
	{
		/// <summary>
		/// Gets a list of custom field types.
		/// </summary>
		/// <param name="includeDeleted">Specifiy if deleted items should be included. Defaults to <c>null</c> - All, <c>true</c> - Include deleted, <c>false</c> - Non-deleted</param>
		/// <param name="numberOfItems">The number of items, defaults to 25.</param>
		/// <param name="page">The page number to fetch, used for pagination.</param>
		/// <param name="filter">My have a filter as parameter, defaults to no filter.</param>
		/// <returns>
		/// 200 OK - Everything Worked - Return List of custom field types
		/// 401 Unauthorized - Input user hasn't sufficient rights to call API
		/// 500 Internal Error - Problems with finding the the internal mapping configuration
		/// </returns>
		[HttpGet]
		[Route("")]
		[SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<CustomFieldType>))]
		[SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
		[SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
		public HttpResponseMessage List(bool? includeDeleted = null,
			  int numberOfItems = 25,
			  int page = 1,
			  string filter = "" )
		{
			try
			{
				//Get all
				IList<CustomFieldType> customFieldList = new List<CustomFieldType>();

				var totalItems = 0;
				// Only an explicit true includes deleted types; null and false both list active
				// ones only.
				if ( includeDeleted.HasValue &&
					includeDeleted.Value )
				{
					totalItems = CustomFieldTypeManager.CountAll(filter);

					if ( ValidPaginationGetAll( totalItems, numberOfItems, page ) )
					{
						customFieldList = CustomFieldTypeManager.GetAll(numberOfItems, page, filter);
					}
				}
				else
				{
					//Get all active only.
					totalItems = CustomFieldTypeManager.CountAllActive(filter);

					if ( ValidPaginationGetAll( totalItems, numberOfItems, page ) )
					{
						customFieldList = CustomFieldTypeManager.GetAllActive(numberOfItems, page, filter);
					}
				}

				return Response_Ok_WithEtag( CreateCollection_MultiOk_WithLinks( customFieldList, totalItems, page, numberOfItems ) );
			}
			catch ( Exception ex )
			{
				return Response_Exception( ex, "Could not load Custom Field Types" );
			}
		}

		/// <summary>
		/// Get Default Values.
		/// </summary>
		/// <param name="id">Custom Field Id.</param>
		/// <returns>200 OK - Everything Worked - Return list of default values, 401 Unauthorized - Input user hasn't sufficient rights to call API, 500 Internal Error - Problems with finding the the internal mapping configuration</returns>
		[Route( "{id:int}/DefaultValues" )]
		[HttpGet]
		[SwaggerResponse( HttpStatusCode.OK, Type = typeof( IEnumerable<CustomValue> ) )]
		[SwaggerResponse( HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof( Error ) )]
		[SwaggerResponse( HttpStatusCode.InternalServerError, Type = typeof( Error ) )]
		[ActionName( "DefaultValues" )]
		public HttpResponseMessage GetDefaultValues( int id )
		{
			try
			{
				CustomFieldType customFielType = CustomFieldTypeManager.GetById(id);

				// Test to get item by Id
				if ( customFielType == null )
				{
					// Item not found
					return Response_NotFound(
						"404",
						"Not Found",
						$"The provided Custom Field Type id '{id}' does not match with any of the existing Custom Field Types." );
				}

				var loggingHelper = new IBSS.Libraries.Utils.Helpers.LogAuditHelper("CustomFieldTypes", "GetDefaultValues")
				{ CorrelationId = SequentialGuid.NewSequentialGuid() };

				loggingHelper.StartTimer();

				// id > 99 - a plugin exist - try to get sample values
				List<CustomValue> customvalues = new List<CustomValue>();
				// Ids up to 99 return an empty list; only ids above 99 try to load a plugin for
				// sample values.
				if ( id > 99 )
				{
					try
					{
						List<PluginLoadingError> errorsWhenLoading;
						List<ICustomFieldPluginBase> plugins = null;
						// Plugin assemblies load under the identity obtained by impersonating the
						// zero token, not under the caller's identity.
						using ( WindowsIdentity.Impersonate( IntPtr.Zero ) )
						{
							plugins = Plugins.GetPluginsSafe<ICustomFieldPluginBase>( GetAssemblyPluginDirectory, out errorsWhenLoading, "*.dll" );
						}

						// Assemblies that fail to load are logged and skipped; the rest are still
						// searched.
						LogNotLoadedPlugins( loggingHelper, errorsWhenLoading );

						// Get the the first plugin
						IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue[] samples = plugins
							.Where(pl => pl.PluginGUID == customFielType.PluginGUID)
							.FirstOrDefault()
							.DefaultCustomValues(customFielType.Settings);

						foreach ( IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue sample in samples )
						{
							// Plugin sample values are copied field by field into the config model
							// type returned by the API.
							Gallerel.Model.Config.CustomValue customValue = new Gallerel.Model.Config.CustomValue
							{
								Value = sample.Value,
								Description = sample.Description,
								WebSite = sample.WebSite
							};

							customvalues.Add( customValue );
						}

					}
					catch { 
						// ignore errors	
					}

				}

				// Page and size are -1 because this list is not paged; the count is the number of
				// samples, zero if the plugin lookup failed.
				return Response_Ok_WithEtag( CreateCollection_MultiOk( customvalues, customvalues.Count, -1, -1 ) );
			}
			catch ( Exception ex )
			{
				return Response_Exception( ex, $"Could not get default values for plugin" );
			}
		}

		/// <summary>
		/// Load a Custom Fields Configuration by Custom Fields Id as a Json Schema and Json Settings.
		/// </summary>
		/// <param name="id">Custom Fields Id.</param>
		/// <returns>200 OK - Return the JSON Schema and JSON Settings.</returns>
		[Route("{id:int}/Configuration")]
		[ActionName("Configuration")]
		[HttpGet]
		[SwaggerResponse(HttpStatusCode.OK, Type = typeof(RemoteConfiguration))]
		[SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
		[SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
		public HttpResponseMessage CustomFieldConfiguration(int id)
		{
			try
			{
				var customField = CustomFieldTypeManager.GetById(id);

				if (customField == null)
				{
					// Item not found
					return Response_NotFound("404", "Not Found", $"The provided Custom Fields Configuration with id: '{id}' does not match any of the existing Custom Fields.");
				}

				//Create result
				var collection = new RemoteConfiguration()
				{
					Schema = customField.SettingsSchema,
					Settings = customField.Settings
				};

				return Response_Ok_WithEtag( CreateCollection_SingleOk( collection ) );
			}
			catch (Exception ex)
			{
				string message = $"There is a problem to load the Custom Field Configuration with Id: '{id}'";
				// This endpoint also writes the error to the log so the diagnostics file has
				// details behind the generic message.
				log.Error(message, ex);
				return Response_Exception(ex, message + ". Please contact the System Administrator. There is additional information in the diagnostics file.");
			}
		}

		internal static string RoutePrefix = "CustomFieldTypes";
	}
}
