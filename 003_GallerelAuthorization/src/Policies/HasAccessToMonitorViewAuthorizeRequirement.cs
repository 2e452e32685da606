namespace Gallerel.Authorization.Policies;

using Microsoft.AspNetCore.Authorization;

/// <summary>
/// HasAccessToMonitorViewAuthorizeRequirement class.
/// </summary>
public class HasAccessToMonitorViewAuthorizeRequirement : IAuthorizationRequirement
{
}
