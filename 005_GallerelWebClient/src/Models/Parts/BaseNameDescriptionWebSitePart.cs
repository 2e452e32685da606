/*
 * Plain settings holder with a display name, NgModel, NInUse and a PermittedCreateOrModify value,
 * all set by the caller, with no logic.
 */
#region Imports

using IBSS.Libraries.Common.Generic;

#endregion

namespace Gallerel.WebClient.Models.Parts
{
    public class BaseNameDescriptionWebSitePart
    {
        public BaseNameDescriptionWebSitePart()
        {
        }

        public string DisplayName { get; set; }
        public string NgModel { get; set; }
        public string NInUse { get; set; }
        public PermittedCreateOrModify PermittedCreateOrModify { get; set; }
    }
}
