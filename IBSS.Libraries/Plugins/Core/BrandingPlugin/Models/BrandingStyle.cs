namespace IBSS.Libraries.Plugins.Core.BrandingPlugin.Models
{
    /// <summary>
    /// The names, art and support addresses a branding plugin gives.
    /// </summary>
    public class BrandingStyle
    {
        public string CompanyName { get; set; }
        public string DisplayName { get; set; }
        public byte[] Icon { get; set; }
        public byte[] Logo { get; set; }
        public string SupportSendBugReport { get; set; }
        public string SupportSendFeatureRequest { get; set; }
        public string WebSite { get; set; }
    }
}
