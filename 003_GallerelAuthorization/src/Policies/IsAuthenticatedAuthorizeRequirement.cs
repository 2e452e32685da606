namespace Gallerel.Authorization.Policies;

using Microsoft.AspNetCore.Authorization;

/// <summary>
/// Is authenticated requirements.
/// </summary>
public class IsAuthenticatedAuthorizeRequirement : IAuthorizationRequirement
{
}
