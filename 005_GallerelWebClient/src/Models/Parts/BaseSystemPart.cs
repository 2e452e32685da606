/*
 * Plain settings holder with a display name, NgModel, EditSystemManager, SelectDirectorSystems and
 * a PermittedCreateOrModify value; no logic.
 */
using IBSS.Libraries.Common.Generic;

namespace Gallerel.WebClient.Models.Parts
{
    public class BaseSystemPart
    {
        public string DisplayName { get; set; }
        public string NgModel { get; set; }
        public string EditSystemManager { get; set; }
        public string SelectDirectorSystems { get; set; }
        public PermittedCreateOrModify PermittedCreateOrModify { get; set; }
    }
}
