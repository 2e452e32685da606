/*
 * Help page controller that lists the Web API's descriptions and shows either one API or one
 * resource model. It falls back to the Error view for empty or unknown ids. It inherits
 * BaseController's user and role checks and reads its data from the Web API HttpConfiguration.
 */
using log4net;
using System;
using System.Configuration;
using System.Web.Http;
using System.Web.Mvc;
using Gallerel.WebApi.Areas.HelpPage.ModelDescriptions;
using Gallerel.WebApi.Areas.HelpPage.Models;
using IBSS.Libraries.Core;
using Gallerel.Model.Config.Interfaces;

namespace Gallerel.WebApi.Areas.HelpPage.Controllers
{
    public class HelpController : BaseController
    {
        const string ErrorViewName = "Error";

        /// <summary>
        /// BaseController's constructor runs first, then the internal constructor that sets
        /// Configuration, then this body. The customer and environment names are read with an empty
        /// user name each time a controller is constructed.
        /// </summary>
        public HelpController()
            : this(GlobalConfiguration.Configuration)
        {
            var systemParameterManager = new SystemParameterManager(ConfigurationManager.ConnectionStrings["GallerelConfigDatabase"].ConnectionString, "");

            ViewBag.customerName = systemParameterManager.GetByKey(SystemParameterKeys.CustomerName).Value;
            ViewBag.environmentName = systemParameterManager.GetByKey(SystemParameterKeys.EnvironmentName).Value;
        }

        internal HelpController(HttpConfiguration config)
        {
            Configuration = config;
        }

        public HttpConfiguration Configuration { get; private set; }

        public ActionResult Index()
        {
            return View();
        }

        public ActionResult List()
        {
            ViewBag.DocumentationProvider = Configuration.Services.GetDocumentationProvider();

            return View((Configuration.Services.GetApiExplorer()).ApiDescriptions);
        }

        public ActionResult Api(string apiId)
        {
            if (!string.IsNullOrEmpty(apiId))
            {
                HelpPageApiModel apiModel = Configuration.GetHelpPageApiModel(apiId);
                if (apiModel != null)
                {
                    // The cast picks the View(object model) overload, so the model is not taken as
                    // a view name.
                    return View((object)apiModel);
                }
            }

            return View(ErrorViewName);
        }

        public ActionResult ResourceModel(string modelName)
        {
            if (!string.IsNullOrEmpty(modelName))
            {
                ModelDescription modelDescription;
                // modelName must match a key the model description generator has already produced;
                // otherwise the Error view is shown.
                if (Configuration.GetModelDescriptionGenerator().GeneratedModels.TryGetValue(modelName, out modelDescription))
                {
                    return View((object)modelDescription);
                }
            }

            return View(ErrorViewName);
        }

    }
}
