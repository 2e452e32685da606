/*
 * Settings for ADFS sign-in: metadata address, client and Swagger client ids, secret, endpoints,
 * and the issuer and signing key used to validate tokens.
 */
namespace Gallerel.Model.Authentication;

public class ADFS
{
    public string MetadataAddress { get; set; }
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }
    public string SwaggerClientId { get; set; }
    public string Authority { get; set; }
    public string AuthorizationUrl { get; set; }
    public string TokenUrl { get; set; }

    public string ValidIssuer { get; set; }
    public string IssuerSigningKey { get; set; }
}
