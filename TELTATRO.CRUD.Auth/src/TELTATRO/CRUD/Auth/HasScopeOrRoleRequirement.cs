/*
 * Requirement naming a claim type, role or scope item to check, plus an issuer.
 */
using System;
using Microsoft.AspNetCore.Authorization;

namespace TELTATRO.CRUD.Auth
{
    public class HasScopeOrRoleRequirement : IAuthorizationRequirement
    {
        public string Issuer { get; }
        public string Scope { get; }

        public HasScopeOrRoleRequirement(string scopeOrRole, string issuer)
        {
            // A null for either argument throws at construction, so handlers never receive a null
            // Scope.
            Scope = scopeOrRole ?? throw new ArgumentNullException(nameof(scopeOrRole));
            Issuer = issuer ?? throw new ArgumentNullException(nameof(issuer));
        }
    }
}
