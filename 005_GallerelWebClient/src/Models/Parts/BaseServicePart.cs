/*
 * Plain settings holder with a display name, NgModel and the EditServiceManager,
 * SelectDirectorServices and IconHelper strings; it has no logic.
 */
#region Imports

using System.Web;
using System.Web.Mvc;
using IBSS.Libraries.Common.Generic;

#endregion

namespace Gallerel.WebClient.Models.Parts
{
    public class BaseServicePart
    {
        public string DisplayName { get; set; }
        public string NgModel { get; set; }
        public string EditServiceManager { get; set; }
        public string SelectDirectorServices { get; set; }
        public string IconHelper { get; set; }
    }
}
