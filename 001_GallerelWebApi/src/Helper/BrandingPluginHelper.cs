/*
 * Builds branding details from a branding plugin found in the plugin directory. The result is
 * cached for five minutes in a cache picked by the config database connection string, so the
 * plugins are scanned only when that entry is missing or has expired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IBSS.Libraries.Common.Assemblies;
using IBSS.Libraries.Common.Cache;
using IBSS.Libraries.Plugins.Core.BrandingPlugin.Interfaces;
using IBSS.Libraries.Plugins.Core.BrandingPlugin.Models;
using Gallerel.Model.Api.v4.Branding;
using LazyCache;
using Gallerel.WebApi.ApiControllers;
using System.Security.Principal;

namespace Gallerel.WebApi.Helper
{
    /// <summary>
    /// Get Plugins
    /// </summary>
    internal class BrandingPluginHelper
    {
        /// <summary>
        /// Get Branding Plugin
        /// </summary>
        /// <param name="GallerelConfigDatabaseConnectionString"></param>
        /// <returns></returns>
        internal static BrandingDetails GetBrandingDetails(string GallerelConfigDatabaseConnectionString)
        {
            // The cache instance is looked up by connection string, so each configuration database
            // keeps its own "BrandingStyle" entry.
            var cacheService = new CachingService(CacheManager.Instance.GetCache(GallerelConfigDatabaseConnectionString));

            var cacheKey = "BrandingStyle";

            BrandingDetails internalItem() => Internal();

            // GetOrAdd runs Internal only on a cache miss, and the entry expires at a fixed time
            // five minutes after it is added.
            var result = cacheService.GetOrAdd(cacheKey, internalItem, DateTimeOffset.Now.AddMinutes(5));

            return result;
        }

        private static object _lockCache = new object();

        private static BrandingDetails Internal()
        {
            List<IBrandingPlugin> plugins;

            // Impersonate with IntPtr.Zero reverts to the process identity, so the plugin DLLs are
            // loaded under the service account rather than the calling user. Disposing the context
            // restores the caller's identity.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                plugins = Plugins.GetPlugins<IBrandingPlugin>(BaseApiController.GetAssemblyPluginDirectory, "*.dll");
            }

            // Only the first plugin in the returned list is used, and any others are ignored.
            var plugin = plugins.FirstOrDefault();

            if (plugin != null)
            {
                var brandingStyle = plugin.GetBrandingStyle();

                var brandingDetails = new BrandingDetails()
                {
                    Name = plugin.Name,
                    CompanyName = brandingStyle.CompanyName,
                    DisplayName = brandingStyle.DisplayName,
                    Icon = brandingStyle.Icon,
                    Logo = brandingStyle.Logo,
                    SupportSendBugReport = brandingStyle.SupportSendBugReport,
                    SupportSendFeatureRequest = brandingStyle.SupportSendFeatureRequest,
                    WebSite = brandingStyle.WebSite
                };

                return brandingDetails;
            }

            // Returns null when no branding plugin is found, so callers must handle a missing
            // BrandingDetails.
            return null;
        }
    }
}
