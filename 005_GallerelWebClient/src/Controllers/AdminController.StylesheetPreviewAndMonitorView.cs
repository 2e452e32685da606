using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Transactions;
using System.Web;
using System.Web.Mvc;
using Gallerel.WebClient.Attributes;
using Gallerel.WebClient.Extensions;
using Gallerel.WebClient.Models;
using Gallerel.WebClient.Models.Exceptions;
using Gallerel.WebClient.Processes;
using DotLiquid;
using Gallerel.Model.Config;
using Newtonsoft.Json;
using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Config.Permissions;
using System.Text.RegularExpressions;

namespace Gallerel.WebClient.Controllers
{
    public partial class AdminController : BaseController
    {
        /// <summary>
        /// The message transformed by the stylesheet: XSLT unless the template type says Liquid.
        /// </summary>
        [HttpPost]
        public ActionResult StylesheetPreviewXslt(List<string> values, bool renderAsHTML = true, StylesheetTemplateType templateType = StylesheetTemplateType.XSLT)
        {
            try
            {
                // The first entry is always the template and the second the sample message.
                // With fewer than two entries this throws, and the outer catch renders the generic
                // 500 view.
                var template = values[0];
                var input = values[1];

                ContentResult result = new ContentResult
                {
                    Content = "",
                    ContentType = "text/html",
                    ContentEncoding = Encoding.UTF8
                }; // Set return type

                // A null message skips the transform entirely and renders empty content. An empty
                // string is still transformed.
                if (input != null)
                {
                    // Null characters are stripped along with the BOM, so the XML parser never
                    // sees them.
                    result.Content = input.RemoveBom().Replace("\0", ""); // Clean up BOM on input, if that exist.
                    var isXml = result.Content.IsProbablyXml();

                    try
                    {
                        if (templateType == StylesheetTemplateType.Liquid)
                        {
                            result.Content = MessageActions.TransformMessageLiquid(template, result.Content, GetStylesheetScriptsEnabled());
                        }
                        else
                        {
                            // Non-XML input is wrapped in a single <string> element so the stylesheet
                            // always receives a well-formed document with one root.
                            if (!isXml)
                            {
                                // if this is not Xml. Wrap it to XML
                                result.Content = "<string>" + global::System.Security.SecurityElement.Escape(result.Content) + "</string>";
                            }

                            // The content type comes from the template and is set before the
                            // transform. A transform failure then returns the error view instead, so
                            // this value is not used.
                            result.ContentType = MessageActions.GetContentType(template); // Get content type of the resulted content
                            result.Content = MessageActions.TransformMessageXslt(template, result.Content, GetStylesheetScriptsEnabled());
                        }
                    }
                    catch (TransformMessageStylesheetException ex)
                    {
                        // Only the first matching catch runs, so the general
                        // TransformMessageException handler has to stay after the stylesheet and
                        // body handlers.
                        ViewBag.StatusCode = 500;
                        ViewBag.Stylesheet = new Stylesheet { Template = template }; // The used Stylesheet
                        // This is the cleaned and possibly wrapped input, not transformed output,
                        // because the assignment on the transform line never completed.
                        ViewBag.Body = result.Content; // Placed body.
                        ViewBag.LineNumber = ex.LineNumber; // If this is a xslt, we might know LineNumber of error.
                        ViewBag.LinePosition = ex.LinePosition; // -- " --

                        Response.StatusCode = 500; //Make sure to send a proper status code.
                        return PartialView("Error/500TransformMessage", ex);
                    }
                    catch (TransformMessageBodyException ex)
                    {
                        ViewBag.StatusCode = 500;
                        ViewBag.Stylesheet = new Stylesheet { Template = template }; // The used Stylesheet
                        ViewBag.Body = result.Content; // Placed body.
                        // For body errors the position refers to the body shown above, including
                        // the <string> wrapper when one was added.
                        ViewBag.LineNumber = ex.LineNumber; // If body is a XML. We might know LineNumber of error.
                        ViewBag.LinePosition = ex.LinePosition; // -- " --

                        Response.StatusCode = 500; //Make sure to send a proper status code.
                        return PartialView("Error/500TransformMessage", ex);
                    }
                    catch (TransformMessageException ex)
                    {
                        ViewBag.StatusCode = 500;
                        ViewBag.Stylesheet = new Stylesheet { Template = template }; // The used Stylesheet
                        ViewBag.Body = result.Content; // Placed body.

                        Response.StatusCode = 500; //Make sure to send a proper status code.
                        return PartialView("Error/500TransformMessage", ex);
                    }

                    // For UI puposes, we need to make sure that content is formatted nice in HTML,
                    // So we will replace \n with <br /> for pre-formatted HTML
                    if (!isXml && templateType != StylesheetTemplateType.Liquid)
                    {
                        // Runs of line breaks collapse into a single <br />. For example,
                        // "a\r\n\r\nb" becomes "a<br />b". This applies to the transformed output,
                        // but only when the original input was not XML and went through XSLT.
                        Regex newlineRegex = new Regex(@"(\r\n|\r|\n)+");
                        result.Content = newlineRegex.Replace(result.Content, "<br />");
                    }
                }

                return View("StylesheetContent",
                    model: new StylesheetContentModel(
                      renderAsHTML,
                      result.Content));
            }
            catch (Exception exception)
            {
                // Any other failure, including bad arguments, ends here with a full-layout 500
                // page rather than the transform error partial.
                ViewBag.StatusCode = 500; //Internal Server error
                Response.StatusCode = 500; //Make sure to send a proper status code.

                ViewBag.Title = "Error preparing message";
                ViewBag.UseLayout = true; // Use default layout if possible

                return PartialView("Error/500", exception);
            }
        }


        public ActionResult Stylesheets()
        {
            SetViewBagWithBreadcrumb("Stylesheets");

            return View();
        }

        public PartialViewResult StylesheetsPartial()
        {
            return PartialView("Admin/Stylesheets/StylesheetsPartial");
        }

        public ActionResult MonitorView(int? id, int? applicationId = null, int? monitorAgentId = null)
        {
            // Every collection starts non-null, so the serialized model always has empty arrays
            // rather than nulls for the client script.
            var monitorView = new MonitorView
            {
                Name = "",
                Description = "",
                Roles = new List<Role>(),
                MonitorAgents = new List<MonitorAgent>(),
                Applications = new List<Application>(),
                Alarms = new List<Alarm>(),
                Categories = new List<Category>(),
                Resources = new List<Resource>(),
                ExcludedResources = new List<ResourceExcluded>()
            };



            // Defaults and pre-selection apply only when creating a view. An edit starts from this
            // empty model, and only the id is passed on.
            if (!id.HasValue)
            {
                // Add default roles
                var neverDeniedRoles = GetData("api/roles/DefaultRolesInViews").ToObject<List<Role>>();

                foreach (var defaultRole in neverDeniedRoles)
                {
                    // .Value throws if a returned role has no RoleId. That exception is not caught
                    // here.
                    var roleId = defaultRole.RoleId.Value;

                    // Any permissions returned by the API are replaced by this fixed tree: message
                    // access plus add-metadata, download and view-content.
                    defaultRole.Permissions = new List<Permission>
                    {
                        new Permission
                        {
                            ObjectType = PermissionObjectTypes.MonitorView,
                            Permitted = true,
                            RoleId = roleId,
                            Permissions = new List<Permission>
                            {
                                new Permission
                                {
                                    ObjectType = PermissionObjectTypes.MonitorView_ViewRepository,
                                    Permitted = true,
                                    RoleId = roleId
                                },
                                new Permission
                                {
                                    ObjectType = PermissionObjectTypes.MonitorView_ExecuteActions,
                                    Permitted = true,
                                    RoleId = roleId
                                },
                                new Permission
                                {
                                    ObjectType = PermissionObjectTypes.MonitorView_ViewHistoricalEvents,
                                    Permitted = true,
                                    RoleId = roleId
                                }
                            }
                        }
                    };
                }

                monitorView.Roles = neverDeniedRoles;

                // If applicationId is set, then we should add this app as Selected on the page.
                // This is done to ease deployment of a couple of hundreds endpoints to monitor
                // so that users does not need to write a full configuration of a MonitorView by hand.

                if (applicationId.HasValue)
                {
                    try
                    {
                        // Only a non-null result is added. A lookup failure leaves the view
                        // without this application, and the page still renders.
                        var application = GetData($"api/Applications/{applicationId.Value}").ToObject<Application>();

                        if (application != null)
                        {
                            monitorView.Applications.Add(application); // Add it as selected on the page.
                            monitorView.Name = application.Name; // Place name of the view to be the name of the endpoint
                        }
                    }
                    catch
                    {
                        // We don't care if this fails. User may try its luck and it might fail. After all, this is a callback on the path
                        // and if it fails this time, well maybe next time... We just return a page with no endpoints instead.
                    }
                }

                if (monitorAgentId.HasValue)
                {
                    try
                    {
                        var monitorAgent = GetData($"api/MonitorAgents/{monitorAgentId.Value}?basicModel=true").ToObject<MonitorAgent>();

                        if (monitorAgent != null)
                        {
                            monitorView.MonitorAgents.Add(monitorAgent); // Add it as selected on the page.
                            // This runs after the application block, so when both ids are given
                            // the agent's name wins.
                            monitorView.Name = monitorAgent.Name; // Place name of the view to be the name of the endpoint
                        }
                    }
                    catch
                    {
                        // We don't care if this fails. User may try its luck and it might fail. After all, this is a callback on the path
                        // and if it fails this time, well maybe next time... We just return a page with no endpoints instead.
                    }
                }
            }

            // Pairs of numeric value and enum name. Json.NET serializes each pair as Item1/Item2.
            var timeUnits = Enum.GetNames(typeof(TimeUnit)).Select(name => new Tuple<int, string>((int)Enum.Parse(typeof(TimeUnit), name), name)).ToArray();

            ViewBag.TimeUnits = JsonConvert.SerializeObject(timeUnits);
            ViewBag.MonitorViewModel = JsonConvert.SerializeObject(monitorView);
            ViewBag.Id = id;

            // The breadcrumb label depends only on whether an id was supplied.
            ViewBag.Breadcrumb = GetBreadCrumb("Monitor Views", "/Admin/MonitorViews", id.HasValue ? "Edit Monitor View" : "Add Monitor View").ConvertBreadcrumb(WebClientUrl);

            return View();
        }
    }
}
