using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;

namespace TELTATRO.CRUD.Host;

/// <summary>
/// Stand-in for the shell's sign-in: the user named in the setting HostUser:Name, in the roles of HostUser:Roles.
/// </summary>
public class HostAuthenticationStateProvider(IConfiguration configuration) : AuthenticationStateProvider
{
    public override Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        var user = configuration.GetSection("HostUser");
        var claims = new List<Claim> { new(ClaimTypes.Name, user["Name"] ?? "demo") };
        claims.AddRange(user.GetSection("Roles").Get<string[]>()?.Select(role => new Claim(ClaimTypes.Role, role)) ?? []);
        return Task.FromResult(new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity(claims, "Host"))));
    }
}
