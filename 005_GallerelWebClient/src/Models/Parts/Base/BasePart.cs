/*
 * Base for view parts, holding the NgModel and DisplayName values they share.
 */
#region Imports

using System.Web.Mvc;

#endregion

namespace Gallerel.WebClient.Models.Parts.Base
{
    public class BasePart
    {
        public string NgModel { get; set; }
        public string DisplayName { get; set; }
    }
}
