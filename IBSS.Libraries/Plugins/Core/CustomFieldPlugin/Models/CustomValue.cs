namespace IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models
{
    /// <summary>
    /// A value a custom field plugin gives.
    /// </summary>
    public class CustomValue
    {
        public string Value { get; set; }

        public string Description { get; set; }

        public string WebSite { get; set; }
    }
}
