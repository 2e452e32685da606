namespace Gallerel.Model.Api.v4.Branding;

/// <summary>
/// The product's branding as a branding plugin gives it.
/// </summary>
public class BrandingDetails
{
    public string Name { get; set; }
    public string CompanyName { get; set; }
    public string DisplayName { get; set; }
    public byte[] Icon { get; set; }
    public byte[] Logo { get; set; }
    public string SupportSendBugReport { get; set; }
    public string SupportSendFeatureRequest { get; set; }
    public string WebSite { get; set; }
}
