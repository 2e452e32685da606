/*
 * Root of the sign-in settings, holding the chosen provider flags and the WebAPI, ADFS and Azure
 * AD sections.
 */
namespace Gallerel.Model.Authentication;

public class AuthenticationConfiguration : IAuthenticationConfiguration
{
    public AuthenticationType AuthenticationType { get; set; }
    public WebAPI WebAPI { get; set; }
    public ADFS ADFS { get; set; }
    public AzureAd AzureAd { get; set; }
}
