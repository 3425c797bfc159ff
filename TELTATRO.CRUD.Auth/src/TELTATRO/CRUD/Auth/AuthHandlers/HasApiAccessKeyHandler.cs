using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace TELTATRO.CRUD.Auth.AuthHandlers
{
    /// <summary>
    /// Authorizes a request whose "accessKey" header equals the configured APIAccessKey; with no
    /// key configured it authorizes nothing.
    /// </summary>
    public class HasApiAccessKeyHandler : IAuthorizationHandler
    {
        public const string HeaderName = "accessKey";
        public const string ConfigurationKey = "APIAccessKey";

        private readonly IConfiguration _configuration;

        public HasApiAccessKeyHandler(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public Task HandleAsync(AuthorizationHandlerContext context)
        {
            var apiAccessKey = _configuration[ConfigurationKey];
            if (!string.IsNullOrWhiteSpace(apiAccessKey)
                && context.Resource is HttpContext httpContext
                && httpContext.Request.Headers[HeaderName] == apiAccessKey)
            {
                foreach (var requirement in context.PendingRequirements.ToList())
                    context.Succeed(requirement);
            }
            return Task.CompletedTask;
        }
    }
}
