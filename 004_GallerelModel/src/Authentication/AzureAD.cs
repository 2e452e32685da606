namespace Gallerel.Model.Authentication;

/// <summary>
/// Settings for Azure AD sign-in: instance, domain, tenant, client id and secret, callback paths,
/// PKCE switch, response type, and Swagger client credentials and endpoints.
/// </summary>
public class AzureAd
{
    public string Instance { get; set; }
    public string Domain { get; set; }
    public string TenantId { get; set; }
    public string ClientId { get; set; }
    public string CallbackPath { get; set; }
    public string SignedOutCallbackPath { get; set; }
    /// <summary>
    /// Stays null unless it is set or bound.
    /// </summary>
    public List<string> ClientCapabilities { get; set; }
    public string ClientSecret { get; set; }
    public bool UsePkce { get; set; }
    public string ResponseType { get; set; }
    public string SwaggerClientId { get; set; }
    public string SwaggerSecret { get; set; }
    public string AuthorizationUrl { get; set; }
    public string TokenUrl { get; set; }
}
