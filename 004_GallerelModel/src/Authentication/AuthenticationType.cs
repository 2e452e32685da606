namespace Gallerel.Model.Authentication;

/// <summary>
/// The two provider flags are independent booleans, so both can be set at once.
/// </summary>
public class AuthenticationType
{
    public bool UseAzureAd { get; set; }
    public bool UseADFS { get; set; }
}
