using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace TELTATRO.CRUD.Auth.AuthHandlers
{
    /// <summary>
    /// A policy that is not configured by name is built from a HasScopeOrRoleRequirement on the
    /// scope or role of that name, issued by the configured Issuer.
    /// </summary>
    public class AuthorizationPolicyProvider : DefaultAuthorizationPolicyProvider
    {
        private readonly IConfiguration _configuration;

        public AuthorizationPolicyProvider(IOptions<AuthorizationOptions> options, IConfiguration configuration) : base(options)
        {
            _configuration = configuration;
        }

        public override async Task<AuthorizationPolicy?> GetPolicyAsync(string policyName)
        {
            return await base.GetPolicyAsync(policyName)
                   ?? new AuthorizationPolicyBuilder()
                       .AddRequirements(new HasScopeOrRoleRequirement(policyName, _configuration["Issuer"] ?? string.Empty))
                       .Build();
        }
    }
}
