/*
 * Serves the admin pages for Windows AD groups, time intervals, time interval configurations and
 * tags, each as a full-page action that sets the breadcrumb and ids, plus a partial action that
 * returns the markup for that page. The full pages put the nullable id in ViewBag, and for time
 * intervals also the parent configuration id. The partials add JSON-serialized blank models and
 * the TimeUnit value/name list for the client-side forms. Only the AD group page calls the API,
 * and only to choose its breadcrumb label; the other pages decide between add and edit from
 * whether an id was passed.
 */
using IBSS.Libraries.Common.Generic;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using log4net;
using Newtonsoft.Json;
using Gallerel.WebClient.Attributes;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Mvc;

namespace Gallerel.WebClient.Controllers
{
    public partial class AdminController : BaseController
    {
        #region Active Directory Groups

        public ActionResult ActiveDirectoryGroup(int? id)
        {
            // When AD groups are turned off, the page cannot be reached and the user is sent to
            // the Home index instead.
            if (!UseActiveDirectoryGroups)
            {
                return RedirectToAction("Index", "Home");
            }


            // Gives the client form a starting object whose text fields are empty strings, used
            // when adding a new group.
            ViewBag.ActiveDirectoryGroupModel = JsonConvert.SerializeObject(new Gallerel.Model.Config.ActiveDirectoryGroup()
            {
                Name = "",
                Description = "",
                Domain = "",
                DomainGroupName = ""
            });


            Gallerel.Model.Config.ActiveDirectoryGroup ActiveDirectoryGroup = null;

            ApiCollection collection;
            if (id.HasValue)
            {
                // The group is loaded only to choose between the Edit and Add breadcrumb labels.
                // If the call returns false, the group stays null and the page is labelled Add.
                if (GetDataWithRedirectOnError($"api/ActiveDirectoryGroups/{id}", out collection))
                {
                    ActiveDirectoryGroup = collection.ToObject<Gallerel.Model.Config.ActiveDirectoryGroup>();
                }
            }

            ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb("Windows AD Groups", "/Admin/ActiveDirectoryGroups", ActiveDirectoryGroup != null ? "Edit Windows AD Group" : "Add Windows AD Group"), WebClientUrl);

            ViewBag.Id = id;

            return View();
        }

        public PartialViewResult ActiveDirectoryGroupPartial(int? id)
        {
            if (id.HasValue)
            {
                ViewBag.Id = id.Value;
            }

            return PartialView("AdminModel/ActiveDirectoryGroups/ActiveDirectoryGroupPartial");
        }

        #endregion

        #region Time Intervals

        public ActionResult TimeInterval(int? id, int? timeIntervalConfigurationId)
        {
            ViewBag.Id = id;

            ViewBag.TimeIntervalConfigurationId = timeIntervalConfigurationId;

            // Add or Edit is chosen only by whether an id is present, with no lookup. For example,
            // id 5 gives "Edit Time Interval" and no id gives "Add Time Interval".
            ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb("Time Intervals", "/Admin/TimeIntervals", id.HasValue ? "Edit Time Interval" : "Add Time Interval"), WebClientUrl);

            return View();
        }

        public PartialViewResult TimeIntervalPartial(int? id, int? timeIntervalConfigurationId)
        {

            // Turns every TimeUnit member into an (integer value, name) pair; Enum.Parse maps each
            // name back to its value. For example, the member Days becomes (its numeric value,
            // "Days").
            var timeIntervalUnits = Enum.GetNames(typeof(Gallerel.Model.Config.TimeUnit)).Select(name => new ValueNamePair<int, string>((int)Enum.Parse(typeof(Gallerel.Model.Config.TimeUnit), name), name)).ToArray();

            // A new interval starts as a quantity of 1 in Days with an empty description.
            ViewBag.TimeIntervalModel = JsonConvert.SerializeObject(new Gallerel.Model.Config.TimeInterval()
            {
                Quantity = 1,
                Unit = Gallerel.Model.Config.TimeUnit.Days,
                Description = ""
            });

            ViewBag.TimeUnits = JsonConvert.SerializeObject(timeIntervalUnits);

            ViewBag.Id = id;
            // The parent configuration id is passed on unchanged, and stays null when it was not
            // supplied.
            ViewBag.TimeIntervalConfigurationId = timeIntervalConfigurationId;

            return PartialView("Admin/TimeIntervals/TimeIntervalPartial");
        }

        public ActionResult TimeIntervals()
        {

            // The list page needs the same unit pairs as the edit form.
            var timeIntervalUnits = Enum.GetNames(typeof(Gallerel.Model.Config.TimeUnit)).Select(name => new ValueNamePair<int, string>((int)Enum.Parse(typeof(Gallerel.Model.Config.TimeUnit), name), name)).ToArray();


            ViewBag.TimeUnits = JsonConvert.SerializeObject(timeIntervalUnits);


            // List pages use the one-level breadcrumb helper, with no Add or Edit step.
            SetViewBagWithBreadcrumb("Time Intervals");
            return View();
        }

        public PartialViewResult TimeIntervalsPartial()
        {
            return PartialView("Admin/TimeIntervals/TimeIntervalsPartial");
        }

        #endregion

        #region Time Interval Configurations

        public ActionResult TimeIntervalConfiguration(int? id)
        {
            ViewBag.Id = id;

            ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb("Time Interval Configurations", "/Admin/TimeIntervalConfigurations", id.HasValue ? "Edit Time Interval Configuration" : "Add Time Interval Configuration"), WebClientUrl);

            return View();
        }

        public PartialViewResult TimeIntervalConfigurationPartial(int? id)
        {

            // Same unit pairs as the time interval pages, serialized for the configuration form.
            var timeIntervalUnits = Enum.GetNames(typeof(Gallerel.Model.Config.TimeUnit)).Select(name => new ValueNamePair<int, string>((int)Enum.Parse(typeof(Gallerel.Model.Config.TimeUnit), name), name)).ToArray();


            ViewBag.TimeUnits = JsonConvert.SerializeObject(timeIntervalUnits);

            // A new configuration starts with an empty name and description, and with detailed
            // time search turned off.
            ViewBag.TimeIntervalConfigurationModel = JsonConvert.SerializeObject(new Gallerel.Model.Config.TimeIntervalConfig()
            {
                Name = "",
                Description = "",
                AllowDetailedTimeSearch = false

            });

            ViewBag.Id = id;

            return PartialView("Admin/TimeIntervalConfigurations/TimeIntervalConfigurationPartial");
        }

        public ActionResult TimeIntervalConfigurations()
        {
            var timeIntervalUnits = Enum.GetNames(typeof(Gallerel.Model.Config.TimeUnit)).Select(name => new ValueNamePair<int, string>((int)Enum.Parse(typeof(Gallerel.Model.Config.TimeUnit), name), name)).ToArray();

            ViewBag.TimeUnits = JsonConvert.SerializeObject(timeIntervalUnits);

            SetViewBagWithBreadcrumb("Time Interval Configurations");
            return View();
        }

        public PartialViewResult TimeIntervalConfigurationsPartial()
        {
            return PartialView("Admin/TimeIntervalConfigurations/TimeIntervalConfigurationsPartial");
        }

        #endregion

        /// <summary>
        /// The tags page takes no id and no model; it sets only its breadcrumb.
        /// </summary>
        public ActionResult Tags()
        {
            SetViewBagWithBreadcrumb("Tags");
            return View();
        }

        public PartialViewResult TagsPartial()
        {
            return PartialView("Admin/Tags/TagsPartial");
        }
    }
}
