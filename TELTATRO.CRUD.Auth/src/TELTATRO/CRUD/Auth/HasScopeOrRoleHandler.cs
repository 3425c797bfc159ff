/*
 * Authorization handler that meets a HasScopeOrRoleRequirement when the user passes one of three
 * checks on its Scope value, tried in order.
 */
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
                // Only the first claim of that type counts when several exist.
                var scope = user.Claims.First(c => c.Type == requirement.Scope);
                // A claim of that type with any other value fails outright, without falling back
                // to the role or scope checks.
                succeed = scope.Value == "Edit" || scope.Value == "View";
            }
            else if (user.IsInRole(requirement.Scope))
            {
                succeed = true;
            }
            else if (user.HasClaim(c => c.Type == "scope" && c.Value.Split(' ').Contains(requirement.Scope)))
            {
                succeed = true;
            }

            // No Fail() otherwise: another handler (the API access key) may still meet the requirement.
            if (succeed) context.Succeed(requirement);
            return Task.CompletedTask;
        }
    }
}
