using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;

namespace TELTATRO.CRUD.Auth
{
    public class HasScopeOrRoleHandler :
        AuthorizationHandler<HasScopeOrRoleRequirement>
    {
        protected override Task HandleRequirementAsync(
            AuthorizationHandlerContext context,
            HasScopeOrRoleRequirement requirement)
        {
            bool succeed = false;

            var user = context.User;
            if (user.HasClaim(c => c.Type == requirement.Scope))
            {
                var scope = user.Claims.First(c => c.Type == requirement.Scope);
                succeed = scope.Value == "Edit" || scope.Value == "View";
            }
            else if (user.IsInRole(requirement.Scope))
            {
                succeed = true;
            }
            else if (user.HasClaim(c => c.Value == requirement.Scope))
            {
                succeed = true;
            }

            if (succeed) context.Succeed(requirement);
            else context.Fail();
            return Task.CompletedTask;
        }
    }
}
