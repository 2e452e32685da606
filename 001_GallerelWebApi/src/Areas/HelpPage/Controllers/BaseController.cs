/*
 * Base MVC controller for the help pages that works out who the caller is before any action runs.
 * BeginExecute takes the Windows user name and, if the setting is on, loads the user's directory
 * groups through a cache. It then looks the user up in the configuration database and merges the
 * roles of matching directory groups into that user, or into a user built from the groups alone.
 * The resulting user, an admin flag and the route names go into ViewBag. Managers are created
 * lazily for each controller instance.
 */
using IBSS.Libraries.Common.Cache;
using IBSS.Libraries.Common.Generic;
using IBSS.Libraries.Core;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Interfaces;
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
using LazyCache;
using System.Web.Http;
using Gallerel.Model.Config.Comparers;

namespace Gallerel.WebApi.Areas.HelpPage.Controllers
{
    public class BaseController : Controller
    {
        internal static readonly ILog log = LogManager.GetLogger("BaseHelpArea");

        internal string currentUserName;
        internal List<string> currentUserGroups;
        internal User currentUser;
        internal bool currentUserIsAdmin;
        internal bool _useActiveDirectoryGroups;
        internal IAppCache _cache;

        private SystemParameterManager _systemParameterManager;
        private UserManager _userManager;
        private RoleManager _roleManager;
        private ActiveDirectoryGroupManager _activeDirectoryGroupManager;

        internal SystemParameterManager SystemParameterManager
        {
            get { return GetManager(ref _systemParameterManager); }
        }

        internal UserManager UserManager
        {
            get { return GetManager(ref _userManager); }
        }

        internal RoleManager RoleManager
        {
            get { return GetManager(ref _roleManager); }
        }

        internal ActiveDirectoryGroupManager ActiveDirectoryGroupManager
        {
            get { return GetManager(ref _activeDirectoryGroupManager); }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the connection string is ready
        /// when the constructor builds the cache.
        /// </summary>
        internal string ImConfigConnection = ConfigurationManager.ConnectionStrings["GallerelConfigDatabase"].ConnectionString;

        public BaseController()
            : base()
        {
            _cache = new CachingService(IBSS.Libraries.Common.Cache.CacheManager.Instance.GetCache(ImConfigConnection));
        }

        protected override System.IAsyncResult
        BeginExecute(RequestContext requestContext, System.AsyncCallback callback, object state)
        {
            // Initialize must come first because User, Url and Request depend on the request
            // context it sets.
            this.Initialize(requestContext);

            currentUserName = User.Identity.Name;

            try
            {
                this.IsSupportingMermaid(requestContext);

                // The flag is cached under a fixed key, so all users share one value. A value that
                // bool.Parse rejects throws, the outer catch logs it, and directory groups stay
                // off.
                this._useActiveDirectoryGroups =
                    _cache.GetOrAdd("BaseApiController_UseActiveDirectoryGroups", () =>
                        bool.Parse(SystemParameterManager.GetByKey(SystemParameterKeys.UseActiveDirectoryGroups).Value));

                if (this._useActiveDirectoryGroups)
                {
                    try
                    {
                        // Group lists are cached per user name for two minutes, so directory
                        // changes appear after at most that delay. A failed lookup leaves
                        // currentUserGroups null, and group mapping is skipped.
                        this.currentUserGroups = _cache.GetOrAdd("BaseApiController_CurrentUserGroups_" + currentUserName,
                                () => Roles.GetRolesForUser(currentUserName).ToList(), DateTimeOffset.Now.AddMinutes(2));
                    }
                    catch (Exception e)
                    {
                        log.Error("Could not get Active Directory Groups for user " + currentUserName, e);
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("Could not read the Active Directory groups setting for user " + currentUserName, e);
            }

            this.currentUser = UserManager.GetByFullName(currentUserName, false);

            // A deleted user is treated as unknown, so only directory groups can still grant
            // access.
            if (currentUser != null && currentUser.IsDeleted)
            {
                currentUser = null;
            }

            if (this.currentUserGroups != null && this.currentUserGroups.Count > 0)
            {
                var mappedGroups = ActiveDirectoryGroupManager.GetAllActive()
                    .Where(a => this.currentUserGroups.Any(w => Strings.Compare(w, GetActiveDirectoryGroupName(a), true)))
                    .ToList();

                if (this.currentUser == null && mappedGroups.Count == 0)
                {
                    // The generated URL is discarded; the redirect below goes to the site's Error page.
                    Url.Action("", "Error", new { 
                        statusCode = 400, 
                        title = "Unauthorized", 
                        message = "Unauthorized, User: " + currentUserName, 
                    });

                    var message = "Unauthorized, User: " + currentUserName;

                    requestContext.HttpContext.Response.Redirect("~/Error?statusCode=400&title=Unauthorized&message=" + Flurl.Url.Encode(message, false));
                }
                else if (this.currentUser == null)
                {
                    // There is no database user but at least one group is mapped, so a user is
                    // built from the groups' roles alone, with duplicates removed by
                    // Role_Id_Comparer.
                    var mappedRoles = mappedGroups.SelectMany(ug => ug.Roles).Distinct(new Role_Id_Comparer()).ToList();

                    this.currentUser = new User() { DomainUserName = this.currentUserName, Roles = mappedRoles };
                }
                else
                {
                    // Group roles are listed before the user's own, so when Distinct drops a
                    // duplicate it keeps the group's Role instance.
                    var inheritedRoles = mappedGroups.SelectMany(ug => ug.Roles).ToList();

                    inheritedRoles.AddRange(this.currentUser.Roles);

                    this.currentUser.Roles = inheritedRoles.Distinct(new Role_Id_Comparer()).ToList();
                }
            }

            if (this.currentUser == null)
            {
                Url.Action("Index", "Error", new {
                    statusCode = 400,
                    title = "Unauthorized",
                    message = "Unauthorized, User: " + currentUserName,
                    useLayout = true
                });

                var message = "Unauthorized, User: " + currentUserName;

                requestContext.HttpContext.Response.Redirect("~/Error?statusCode=400&title=Unauthorized&message=" + Flurl.Url.Encode(message, false) + "&useLayout=true");
            }

            // Role id 0 marks an administrator; a deleted id 0 role does not count.
            this.currentUserIsAdmin = this.currentUser.Roles.Any(r => r.RoleId == 0 && !r.IsDeleted);

            // Admin status is decided before deleted roles are filtered out here, and views and
            // actions then see only live roles.
            if (this.currentUser.Roles.Any(r => r.IsDeleted))
            {
                this.currentUser.Roles = this.currentUser.Roles.Where(r => !r.IsDeleted).ToList();
            }

            ViewBag.currentUser = this.currentUser;
            ViewBag.currentUserIsAdministrator = this.currentUserIsAdmin;
            ViewBag.Controller = base.Request.RequestContext.RouteData.Values["controller"].ToString();
            ViewBag.Action = base.Request.RequestContext.RouteData.Values["action"].ToString();

            return base.BeginExecute(requestContext, callback, state);
        }

        private void IsSupportingMermaid(RequestContext requestContext)
        {
            // Mermaid defaults to supported. A null user agent makes Regex.IsMatch throw, the
            // empty catch swallows the exception, and the default stands.
            bool supportMermaidJS = true;

            try
            {
                // This matches Internet Explorer 11 (the rv:11.0 ... like Gecko form) and MSIE 9
                // to 11 user agents, which then get no Mermaid diagrams.
                if (Regex.IsMatch(requestContext.HttpContext.Request.UserAgent, @"rv:11\.0\).*like Gecko|MSIE (?:11|10|9)", RegexOptions.Compiled))
                {
                    supportMermaidJS = false;
                }
            }
            catch
            {
            }

            ViewBag.SupportMermaid = supportMermaidJS;
        }

        private static string GetActiveDirectoryGroupName(ActiveDirectoryGroup a)
        {
            // A name that starts with a dot and is longer than one character loses its first two
            // characters, so .\Sales becomes Sales. Other names are compared as stored.
            if (a.DomainGroupName.StartsWith(".") && a.DomainGroupName.Length > 1)
            {
                return a.DomainGroupName.Substring(2);
            }

            return a.DomainGroupName;
        }

        /// <summary>
        /// The manager is created on first access through its (connection string, user name)
        /// constructor and reused afterwards. A manager first touched before currentUserName is set
        /// keeps a null user name.
        /// </summary>
        private T GetManager<T>(ref T privateManager)
        {
            if (privateManager == null)
            {
                object manager = Activator.CreateInstance(typeof(T), this.ImConfigConnection, this.currentUserName);

                privateManager = (T)manager;
            }

            return privateManager;
        }
    }
}
