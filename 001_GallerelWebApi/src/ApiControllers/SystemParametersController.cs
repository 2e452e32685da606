namespace Gallerel.WebApi.ApiControllers
{
  using IBSS.Libraries.Common.Cache;
  using IBSS.Libraries.Common.Generic;
  using IBSS.Libraries.Core;
  using Gallerel.Model.Config;
  using Gallerel.Model.Config.Interfaces;
  using IBSS.Libraries.Models.Generic.Api.Collection_Json;
  using LazyCache;
  using Gallerel.WebApi.Attributes;
  using System;
  using System.Collections.Generic;
  using System.Configuration;
  using System.Linq;
  using System.Web.Http;
  using System.Web.Http.Description;
  using System.Net;
  using System.Net.Http;
  using Swagger.Net.Annotations;

  using Newtonsoft.Json;

  /// <summary>
  /// HTTP Resource to handle Gallerel settings
  /// </summary>
  [RoutePrefix(@"api/SystemParameters")]
  [GallerelAuthorization(ProtectionLevels.Administrator)]
  public class SystemParametersController : BaseApiController
  {
    internal static String RoutePrefix = @"SystemParameters";
    
    #region Methods

    /// <summary>
    /// List all system parameters
    /// </summary>
    /// <returns>HTTP Response</returns>
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("")]
    [HttpGet]
    public HttpResponseMessage List()
    {
      try
      {
        List<SystemParameter> items = SystemParameterManager.GetAll().ToList();
        foreach (var systemParameter in items)
        {
          if (systemParameter.Key == SystemParameterKeys.ProductKey)
          {
            systemParameter.Value = null;
          }
        }
        return this.Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(items, items.Count(), -1, -1), null);
      }
      catch (Exception e)
      {
        return Response_Exception(e, @"Failed to list System Parameters");
      }
    }

    /// <summary>
    /// Indicates if the product should use "Active Directory Groups" or not.
    /// </summary>
    /// <returns></returns>
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Boolean))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    [GallerelAuthorization(ProtectionLevels.Authenticated)]
    [Route("UseActiveDirectoryGroups")]
    [HttpGet]
    public HttpResponseMessage UseActiveDirectoryGroups()
    {
      return this.GetBooleanSystemParameter(SystemParameterKeys.UseActiveDirectoryGroups);
    }

    /// <summary>
    /// Indicates if the product should use "Endpoint Contracts" or not.
    /// </summary>
    /// <returns>HTTP Response</returns>
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Boolean))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    [GallerelAuthorization(ProtectionLevels.Authenticated)]
    [Route("UseContracts")]
    [HttpGet]
    public HttpResponseMessage UseContracts()
    {
      return this.GetBooleanSystemParameter(SystemParameterKeys.UseContracts);
    }

    /// <summary>
    /// Indicates if the product should use stylesheets with script functionality enabled.
    /// </summary>
    /// <returns>HTTP Response</returns>
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Boolean))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    [GallerelAuthorization(ProtectionLevels.Authenticated)]
    [Route("StylesheetScriptsEnabled")]
    [HttpGet]
    public HttpResponseMessage StylesheetScriptsEnabled()
    {
      return this.GetBooleanSystemParameter(SystemParameterKeys.StylesheetScriptsEnabled);
    }

    /// <summary>
    /// Indicates if the product should allow Resubmissions or not,
    /// </summary>
    /// <returns>HTTP Response</returns>
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Boolean))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    [GallerelAuthorization(ProtectionLevels.Authenticated)]
    [Route("AllowResubmit")]
    [HttpGet]
    public HttpResponseMessage AllowResubmit()
    {
      return this.GetBooleanSystemParameter(SystemParameterKeys.AllowResubmit);
    }

    /// <summary>
    /// The number of days to keep DATA.
    /// </summary>
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(int))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    [GallerelAuthorization(ProtectionLevels.Authenticated)]
    [Route("DaysToKeepMessageDataDefault")]
    [HttpGet]
    public HttpResponseMessage DaysToKeepMessageDataDefault()
    {
      return this.GetIntSystemParameter(SystemParameterKeys.DaysToKeepMessageDataDefault);
    }

    /// <summary>
    /// The number of days to keep MESSAGE EVENTS.
    /// </summary>
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(int))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    [GallerelAuthorization(ProtectionLevels.Authenticated)]
    [Route("DaysToKeepMessageEventsDefault")]
    [HttpGet]
    public HttpResponseMessage DaysToKeepMessageEventsDefault()
    {
      return this.GetIntSystemParameter(SystemParameterKeys.DaysToKeepMessageEventsDefault);
    }

    /// <summary>
    /// The number of days to keep MESSAGE CONTEXT.
    /// </summary>
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(int))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    [GallerelAuthorization(ProtectionLevels.Authenticated)]
    [Route("DaysToKeepMessageContextDefault")]
    [HttpGet]
    public HttpResponseMessage DaysToKeepMessageContextDefault()
    {
      return this.GetIntSystemParameter(SystemParameterKeys.DaysToKeepMessageContextDefault);
    }

    /// <summary>
    /// Indicates if the product should allow Repair or not,
    /// </summary>
    /// <returns>HTTP Response</returns>
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Boolean))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    [GallerelAuthorization(ProtectionLevels.Authenticated)]
    [Route("AllowRepair")]
    [HttpGet]
    public HttpResponseMessage AllowRepair()
    {
      return this.GetBooleanSystemParameter(SystemParameterKeys.AllowRepair);
    }

    /// <summary>
    /// Gets the specified int system parameter.
    /// </summary>
    /// <param name="name">Name of the system parameter.</param>
    /// <returns>HTTP Response</returns>
    private HttpResponseMessage GetIntSystemParameter(String name)
    {
      try
      {
        int value = int.Parse(SystemParameterManager.GetByKey(name).Value);

        return this.Response_Created(CreateCollection_SingleOk(value));
      }
      catch (Exception e)
      {
        return Response_Exception(e, @"Failed to get System Parameter with specified name: '" + name + "'");
      }
    }

    /// <summary>
    /// Gets the specified bool system parameter.
    /// </summary>
    /// <param name="name">Name of the system parameter.</param>
    /// <returns>HTTP Response</returns>
    private HttpResponseMessage GetBooleanSystemParameter(String name)
    {
      try
      {
        bool value = bool.Parse(SystemParameterManager.GetByKey(name).Value);

        return this.Response_Created(CreateCollection_SingleOk(value));
      }
      catch (Exception e)
      {
        return Response_Exception(e, @"Failed to get System Parameter with specified name: '" + name + "'");
      }
    }

    /// <summary>
    /// Gets or changes the site's maintenance state.
    /// </summary>
    /// <param name="isMaintenance">Value of maintenance</param>
    /// <returns>HTTP Response</returns>
    [ApiExplorerSettings(IgnoreApi = true)]
    [HttpGet]
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(int))]
    [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be authenticated and be a member of a role that permits the use of this function.")]
    [SwaggerResponse(HttpStatusCode.UpgradeRequired, Description = "Expired or invalid product key")]
    [GallerelAuthorization(ProtectionLevels.Authenticated)]
    [Route("MaintenanceMode")]
    [ActionName("MaintenanceMode")]
    [HttpPut]
    public HttpResponseMessage MaintenanceMode([FromBody]bool isMaintenance)
    {
      try
      {
        Guid id = (Guid)SequentialGuid.NewSequentialGuid();

        SystemParameter isMaintenanceSystemParameter = SystemParameterManager.GetByKey("MaintenanceMode");

        //Update system parameter when method used is PUT
        if (this.Request.Method == HttpMethod.Put)
        {
          isMaintenanceSystemParameter.Value = (isMaintenance.ToString()).ToLower();
          SystemParameterManager.Save(isMaintenanceSystemParameter, id);

          log.Info("Application_End");

          var cached_objects = new CachingService(IBSS.Libraries.Common.Cache.CacheManager.Instance.GetCache(ConfigurationManager.ConnectionStrings["GallerelConfigDatabase"].ConnectionString));

          log.Info("Clear cache for file locks");

          foreach (string cacheKey in cached_objects.ObjectCache.Select(kvp => kvp.Key))
          {
            log.Info("cacheKey:" + cacheKey);
            cached_objects.ObjectCache.Remove(cacheKey);
          }

          log.Info("Clear cache for file locks DONE!");

          //Refresh cache is set to true.
          if (isMaintenance)
          {
            cached_objects.Add<bool>("SystemParameters/MaintenanceMode", true);
          }

          return Response_Created(CreateCollection_SingleOk(true));
        }
        else
        {
          if (bool.Parse(isMaintenanceSystemParameter.Value))
          {
            _cache.Add<bool>("SystemParameters/MaintenanceMode", true);
          }

          return Response_Created(CreateCollection_SingleOk(bool.Parse(isMaintenanceSystemParameter.Value)));
        }
      }
      catch (Exception e)
      {
        return Response_Exception(e, String.Format("Failed to set System Parameter 'MaintenanceMode' with value: {0}", isMaintenance));
      }
    }

    /// <summary>
    /// Gets the additional field values to hide in log views.
    /// </summary>
    /// <returns>HTTP Response</returns>
    [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Dictionary<String, String>))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
    [GallerelAuthorization(ProtectionLevels.Authenticated)]
    [Route("HideAdditionalFieldValuesInLogViews")]
    [HttpGet]
    public HttpResponseMessage HideAdditionalFieldValuesInLogViews()
    {
      Dictionary<String, String> keysToHide = null;

      try
      {
        keysToHide = JsonConvert.DeserializeObject<Dictionary<string, string>>(SystemParameterManager.GetByKey("HideAdditionalFieldValuesInLogViews").Value);
      }
      catch
      {
        //Not a key-value pair List.
      }

      return Response_Created(CreateCollection_SingleOk(keysToHide));
    }

    #endregion
  }
}
