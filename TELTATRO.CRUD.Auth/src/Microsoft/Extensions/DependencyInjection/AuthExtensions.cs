/*
 * Registers bearer-token authentication and authorization, plus two custom authorization handlers
 * and a custom policy provider, and returns the same collection for chaining.
 */
using TELTATRO.CRUD.Auth;
using TELTATRO.CRUD.Auth.AuthHandlers;
using Microsoft.AspNetCore.Authorization;

// ReSharper disable once CheckNamespace
namespace Microsoft.Extensions.DependencyInjection
{
    public static class AuthExtensions
    {
        public static IServiceCollection AddCrudAuthentication(this IServiceCollection services)
        {
            // The name "Bearer" becomes the default scheme and matches the scheme name
            // AddJwtBearer registers by default.
            services.AddAuthentication("Bearer").AddJwtBearer();
            services.AddAuthorization();
            services.AddSingleton<IAuthorizationHandler, HasScopeOrRoleHandler>();
            // Both handlers share one interface, so every registered handler is resolved and run
            // for each requirement.
            services.AddSingleton<IAuthorizationHandler, HasApiAccessKeyHandler>();
            // Registered after AddAuthorization, so this last registration is the one resolved for
            // the policy provider.
            services.AddSingleton<IAuthorizationPolicyProvider, AuthorizationPolicyProvider>();
            return services;
        }
    }
}
