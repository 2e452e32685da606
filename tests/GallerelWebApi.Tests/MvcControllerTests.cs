/*
 * Tests several MVC controllers by calling their actions directly, without a web server. The home
 * redirect and the liveness check need no request context. Information runs in a separate
 * application domain that is unloaded afterwards, and only its serialized JSON comes back. Error
 * writes to the response, so its controller first gets a fake context from WithContext.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Gallerel.WebApi.Controllers;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using IBSS.Libraries.Models.Generic.Artifacts;
using Newtonsoft.Json;
using Xunit;

namespace GallerelWebApi.Tests;

public class MvcControllerTests
{
    // A real HttpContext would switch the process's ConfigurationManager over to web.config files.
    private class TestResponse : HttpResponseBase
    {
        /// <summary>
        /// The base class's members throw when they are not overridden, so this property lets the
        /// action set a status code and the test read it back.
        /// </summary>
        public override int StatusCode { get; set; }
    }

    private class TestContext : HttpContextBase
    {
        /// <summary>
        /// Created once per context, so the test reads the same response object that the action
        /// wrote to.
        /// </summary>
        private readonly HttpResponseBase _response = new TestResponse();

        public override HttpResponseBase Response => _response;
    }

    /// <summary>
    /// Attaches a fake context with empty route data and returns the same controller, so the call
    /// can wrap its construction inline.
    /// </summary>
    private static T WithContext<T>(T controller) where T : Controller
    {
        controller.ControllerContext = new ControllerContext(new TestContext(), new RouteData(), controller);
        return controller;
    }

    [Fact]
    public void Home_sends_callers_to_the_help_page_and_IsAlive_answers_true()
    {
        var redirect = Assert.IsType<RedirectToRouteResult>(new HomeController().Index());
        Assert.Equal("Help", redirect.RouteValues["controller"]);

        Assert.Equal(true, new IsAliveController().Index().Data);
    }

    /// <summary>
    /// Runs Information in an application domain of its own: reading system.web sections switches
    /// Mono's ConfigurationManager over to web.config files for the rest of the domain.
    /// </summary>
    public class InformationProbe : System.MarshalByRefObject
    {
        public string Index()
        {
            // The host is disposed when Index returns, which is after the controller's data has
            // been turned into a string. Only that string crosses back to the calling domain.
            using var host = new WebApiHost(behindLicence: false);
            return JsonConvert.SerializeObject(new InformationController().Index().Data);
        }
    }

    [Fact]
    public void Information_reports_the_web_api_version_properties_and_web_config_findings()
    {
        // The new domain gets the same base directory and configuration file, so it loads the same
        // assemblies and application settings as the test domain.
        var setup = new System.AppDomainSetup { ApplicationBase = System.AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = System.AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
        var domain = System.AppDomain.CreateDomain("Information", null, setup);
        string json;
        try
        {
            // Creates the probe inside the new domain and returns a proxy to it, so Index executes
            // there.
            json = ((InformationProbe)domain.CreateInstanceAndUnwrap(typeof(InformationProbe).Assembly.FullName, typeof(InformationProbe).FullName)).Index();
        }
        finally
        {
            // Unloading in finally discards the domain even when Index throws, so its
            // configuration change never reaches later tests.
            System.AppDomain.Unload(domain);
        }

        var information = JsonConvert.DeserializeObject<ApiCollection>(json).ToObject<Information>();

        Assert.Equal(ArtifactType.WebAPI, information.Type);
        Assert.NotEqual("UNKNOWN", information.Version);
        Assert.Equal(System.Environment.MachineName, information.Properties["MachineName"]);
        Assert.Contains("web.config Impersonation", information.Errors.Keys);
    }

    [Fact]
    public void Error_answers_the_status_code_with_the_exception_messages()
    {
        var controller = WithContext(new ErrorController());

        // The expected message joins the outer and inner exception messages with CRLF: "outer" and
        // "inner" become "outer\r\ninner".
        var reply = (ApiCollection)controller.Index(404, new System.Exception("outer", new System.Exception("inner"))).Data;

        Assert.Equal(404, controller.Response.StatusCode);
        Assert.Equal("404", reply.Collection.Error.Code);
        Assert.Equal("outer\r\ninner", reply.Collection.Error.Message);
    }
}
