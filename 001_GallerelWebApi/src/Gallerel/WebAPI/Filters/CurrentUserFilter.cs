/*
 * Builds the current request's user and roles once, in the constructor, then hands that user to
 * the controller through TempData before each action runs. The constructor looks the user up by
 * the identity name, then, depending on system parameters, merges in roles from matching Active
 * Directory groups and from matching access-token claims, and finally drops roles marked deleted.
 * When the lookup returns null, a user is created in memory from the matched roles alone.
 * OnActionExecuting only publishes the user already computed, and OnActionExecuted does nothing.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Gallerel.Authorization.Helpers.Authenticatrion;
using Gallerel.Authorization.Managers;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Comparers;
using Gallerel.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using IBSS.Libraries.Common.Generic;

namespace Gallerel.WebAPI.Filters
{
    public class CurrentUserFilter : IActionFilter
    {
        private readonly UserManager _userNamager;
        private readonly ActiveDirectoryGroupManager _activeDirectoryGroupManager;
        private readonly ClaimManager _claimManager;
        private readonly UserAccessHelper _userAccessHelper;

        private readonly IHttpContextAccessor _httpContextAccessor;

        /// <summary>
        /// Null only when the lookup finds no user and neither role source returns any group names
        /// or claims; once either source returns some, a user is set even if no role matched.
        /// </summary>
        private readonly User? _currentUser;

        public CurrentUserFilter(UserManager userNamager, ActiveDirectoryGroupManager activeDirectoryGroupManager, ClaimManager claimManager, UserAccessHelper userAccessHelper, IHttpContextAccessor httpContextAccessor)
        {
            _userNamager = userNamager;
            _activeDirectoryGroupManager = activeDirectoryGroupManager;
            _claimManager = claimManager;
            _userAccessHelper = userAccessHelper;
            _httpContextAccessor = httpContextAccessor;

            // Find user from http context
            IIdentity? identity = httpContextAccessor.HttpContext?.User.Identity;
            // An anonymous request yields an empty name, which is still passed to the lookup.
            string userName = identity?.Name ?? "";
            // Find user with full name
            _currentUser = _userNamager.TryGetByFullName(userName);

            // If we have AD uses in roles
            if (_userAccessHelper.UseActiovDirectoryGroupSystemParameterKey())
            {
                List<string> currentWindowsUserRoleGroups = _userAccessHelper.GetCurrentWindowsUserRoleGroups(identity);

                if (currentWindowsUserRoleGroups.Count > 0)
                {
                    // Throws a plain Exception when the manager returns null instead of a list.
                    List<ActiveDirectoryGroup> activeDirectoryGroups = _activeDirectoryGroupManager.GetAllActive() ?? throw new Exception();

                    // Keeps the active groups whose stored name, with every ".\" removed, matches
                    // one of the user's Windows groups by the Compare extension.
                    var usersFindInAD = activeDirectoryGroups.Where(a => currentWindowsUserRoleGroups.Any(w => w.Compare(a.DomainGroupName.Replace(".\\", ""), true))).ToList();

                    // Not in Database
                    if (_currentUser is null)
                    {
                        // Roles shared by several groups are collapsed so each appears once, as
                        // judged by Role_Id_Comparer.
                        var userRoles = usersFindInAD.SelectMany(ug => ug.Roles).Distinct(new Role_Id_Comparer()).ToList();
                        _currentUser = new User() { DomainUserName = userName, Roles = userRoles };
                    }
                    else
                    {
                        if (usersFindInAD.Count > 0)
                        {
                            var userRoles = usersFindInAD.SelectMany(ug => ug.Roles).ToList();
                            // Group roles come first, and Distinct keeps the first of each
                            // duplicate, so a group's Role object wins over the one already on the
                            // user.
                            userRoles.AddRange(_currentUser.Roles);

                            _currentUser.Roles = userRoles.Distinct(new Role_Id_Comparer()).ToList();
                        }
                    }
                }
            }

            // If we have Claims in roles
            if (_userAccessHelper.UseClaimsSystemParameterKey())
            {
                IEnumerable<Claim> currentUserClaims = _userAccessHelper.TryGetAccessTokenClaims(_httpContextAccessor);
                if (currentUserClaims.Any())
                {
                    List<InternalClaim> allClaims = _claimManager.GetAllActive();
                    // A claim matches only when both its type and its value match a stored claim's
                    // key and value.
                    var usersFindInClaims = allClaims.Where(c => currentUserClaims.Any(cuc => cuc.Type.Compare(c.ClaimKey, true) && cuc.Value.Compare(c.Value, true))).ToList();

                    // Not in Database
                    if (_currentUser is null)
                    {
                        var userRoles = usersFindInClaims.SelectMany(ug => ug.Roles).Distinct(new Role_Id_Comparer()).ToList();
                        _currentUser = new User() { DomainUserName = userName, Roles = userRoles };
                    }
                    else
                    {
                        if (usersFindInClaims.Count > 0)
                        {
                            var userRoles = usersFindInClaims.SelectMany(ug => ug.Roles).ToList();
                            userRoles.AddRange(_currentUser.Roles);

                            _currentUser.Roles = userRoles.Distinct(new Role_Id_Comparer()).ToList();
                        }
                    }
                }
            }

            // Remove deleted roles
            if (_currentUser is not null && _currentUser.Roles.Any(r => r.IsDeleted))
            {
                // Runs after both merges, so deleted roles coming from groups, claims or the
                // stored user are all removed.
                _currentUser.Roles = _currentUser.Roles.Where(r => !r.IsDeleted).ToList();
            }
        }

        public void OnActionExecuting(ActionExecutingContext context)
        {
            // Set User in TempData message part

            Controller controller = context.Controller as Controller;
            // Controllers read the user back from TempData under the "_currentUser" key; the cast
            // expects a controller deriving from Controller.
            controller!.TempData.Add("_currentUser", _currentUser);
        }

        public void OnActionExecuted(ActionExecutedContext context)
        {
        }
    }
}
