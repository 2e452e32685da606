using Gallerel.WebClient.Models.Parts.Base;

namespace Gallerel.WebClient.Models.Parts
{
    /// <summary>
    /// Part for the custom metadata table layout. Buttons are shown unless they are turned off.
    /// </summary>
    public class CustomMetaDataDefaultTableLayoutPart : BasePart
    {
        public bool ShowButtons { get; set; } = true;

        /// <summary>
        /// The handler variable name for the AngularJS directive.
        /// </summary>
        public string NgManager { get; set; } = "customMetaDataManager";
    }
}
