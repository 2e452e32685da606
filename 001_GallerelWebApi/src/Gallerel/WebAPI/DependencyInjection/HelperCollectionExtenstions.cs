/*
 * Registers the API's helper classes and the current-user action filter in the dependency
 * injection container as scoped services, so each request scope gets its own instances.
 */
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Authorization.Helpers.Authenticatrion;
using Gallerel.WebAPI.Filters;
using Gallerel.WebAPI.Helpers;

namespace Gallerel.WebAPI.DependencyInjection
{
    public static class HelperCollectionExtenstions
    {
        public static IServiceCollection AddHelpers(this IServiceCollection services)
        {
            services.AddScoped<ApiResponseHelper>();

            services.AddScoped<UserAccessHelper>();

            services.AddScoped<CurrentUserFilter>();

            return services;
        }
    }
}
