namespace Gallerel.Model.Authentication;

/// <summary>
/// The four authentication sections, so callers can depend on the settings without the concrete
/// class.
/// </summary>
public interface IAuthenticationConfiguration
{
    ADFS ADFS { get; set; }
    AuthenticationType AuthenticationType { get; set; }
    AzureAd AzureAd { get; set; }
    WebAPI WebAPI { get; set; }
}
