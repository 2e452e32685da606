/*
 * Holds the Web API scopes and its base addresses, one for each sign-in provider.
 */
namespace Gallerel.Model.Authentication;

public class WebAPI
{
    public string WebAPIScopes { get; set; }
    public string WebAPIBaseAddressADFS { get; set; }
    public string WebAPIBaseAddressAzureAD { get; set; }

    /// <summary>
    /// Splits WebAPIScopes on spaces; "a  b" gives [a, b], and null gives null.
    /// </summary>
    public string[] SplittedWebAPISopces
    {
        get { return WebAPIScopes?.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries); }
    }
}
