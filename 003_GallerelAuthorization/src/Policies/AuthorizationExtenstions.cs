namespace Gallerel.Authorization.Policies;

using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;

using Gallerel.Authorization.DAL;
using Gallerel.Authorization.DAL.Abstractions;
using Gallerel.Authorization.Managers;

/// <summary>
/// AuthorizationExtenstions class.
/// </summary>
public static class AuthorizationExtenstions
{
    /// <summary>
    /// Add then Authorizations Handlers.
    /// </summary>
    /// <param name="services"></param>
    /// <returns></returns>
    public static IServiceCollection AddAuthorizationsHandlers(this IServiceCollection services)
    {
        // Add some configuration to DI
        services.AddScoped<IAuthorizationHandler, IsAuthenticatedAuthorizationHandler>();
        // The authorization service runs every registered IAuthorizationHandler for each
        // evaluation. Scoped lifetime gives each request its own handler instances.
        services.AddScoped<IAuthorizationHandler, HasAccessToMonitorViewAuthorizeHandler>();

        // Returns the same collection so the registration calls can be chained.
        return services;
    }

    /// <summary>
    /// Add the Managers.
    /// </summary>
    /// <param name="services"></param>
    /// <returns></returns>
    public static IServiceCollection AddManagers(this IServiceCollection services)
    {
        // Add some configuration to DI
        services.AddScoped<ActiveDirectoryGroupManager>();
        // Managers are scoped, so within one request they receive the same scoped repository
        // instances.
        services.AddScoped<ClaimManager>();
        services.AddScoped<DisplayFieldManager>();
        services.AddScoped<MonitorViewManager>();
        services.AddScoped<PermissionManager>();
        services.AddScoped<SystemParameterManager>();
        services.AddScoped<UserManager>();

        return services;
    }

    /// <summary>
    /// Add the manager repositories.
    /// </summary>
    /// <param name="services"></param>
    /// <returns></returns>
    public static IServiceCollection AddManagersRepositories(this IServiceCollection services)
    {
        // Add some configuration to DI
        services.AddScoped<IActiveDirectoryGroupsRepository, ActiveDirectoryGroupsRepository>();
        // Each interface has exactly one implementation. Registering an interface again would make
        // later registrations win for single-instance resolution.
        services.AddScoped<IAlarmsRepository, AlarmsRepository>();
        services.AddScoped<IClaimsRepository, ClaimsRepository>();
        services.AddScoped<IDisplayFieldsRepository, DisplayFieldsRepository>();
        services.AddScoped<IMathematicalOperatorsRepository, MathematicalOperatorsRepository>();
        services.AddScoped<IMessageViewsRepository, MessageViewsRepository>();
        services.AddScoped<IMonitorAgentsRepository, MonitorAgentsRepository>();
        services.AddScoped<IMonitorViewsRepository, MonitorViewsRepository>();
        services.AddScoped<IPermissionsRepository, PermissionsRepository>();
        services.AddScoped<IRolesRepository, RolesRepository>();
        services.AddScoped<ISystemParametersRespository, SystemParametersRespository>();
        services.AddScoped<IUsersRepository, UsersRepository>();

        return services;
    }

    /// <summary>
    /// Add the authorization policies.
    /// </summary>
    /// <param name="services"></param>
    /// <returns></returns>
    public static IServiceCollection AddAuthorizationPolicies(this IServiceCollection services)
    {
        // Add policies. 
        services.AddAuthorization(options =>
        {
            // ConfigurePolicies
            // Users must have a valid JWT token, or they'll go to the login page.
            options.FallbackPolicy = options.DefaultPolicy;

            // This policy authenticates only through the scheme named "Bearer", so that name must
            // match the scheme registered for JWT Bearer authentication.
            options.DefaultPolicy = new AuthorizationPolicyBuilder("Bearer")
                .RequireAuthenticatedUser()
                .Build();

            // Add policy via builder pattern. Haas to be logged in / Access token verified.
            options.AddPolicy("IsAuthenticated", policy =>
            {
                // An empty marker requirement does nothing by itself. It passes only when a
                // registered handler calls Succeed on it.
                policy.AddRequirements(new IsAuthenticatedAuthorizeRequirement());
            }
            );

            // Add policy via builder pattern. Haas to be logged in / Access token verified + AAD group rights to access specific monitor view.
            options.AddPolicy("HasAccessToMonitorView", policy =>
            {
                // Both requirements must succeed for this policy to pass. Each stays unmet unless
                // a registered IAuthorizationHandler succeeds it, so AddAuthorizationsHandlers
                // must also be called.
                policy.AddRequirements(new IsAuthenticatedAuthorizeRequirement(), new HasAccessToMonitorViewAuthorizeRequirement());
            }
            );
        });

        return services;
    }
}
