/*
 * Authorization handler that marks every still-pending requirement as met, so any policy it takes
 * part in succeeds.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;

namespace TELTATRO.CRUD.Auth
{
    public class AllowAnonymousHandler : IAuthorizationHandler
    {
        public Task HandleAsync(AuthorizationHandlerContext context)
        {
            // The pending set is copied first because Succeed removes requirements from it during
            // the loop.
            foreach (var requirement in context.PendingRequirements.ToList())
                context.Succeed(requirement);
            return Task.CompletedTask;
        }
    }
}
