/*
 * Tests the authorization services that AddCrudAuthentication registers, each built with a fresh
 * provider whose configuration holds only APIAccessKey. The first test checks that a policy named
 * after a scope or role passes for a claim of that type valued Edit or View, a role claim of that
 * name, or a scope claim naming it, and fails for None, another claim type or a name claim. The
 * second checks that an anonymous user passes when the HTTP context, given as the resource,
 * carries the configured key in its accessKey header, and fails with another key or none
 * configured.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace TELTATRO.CRUD.Tests.Foundation;

public class AuthorizationTests
{
    private static IAuthorizationService Authorization(string? apiAccessKey = null)
    {
        var services = new ServiceCollection().AddLogging();
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["APIAccessKey"] = apiAccessKey }).Build());
        return services.AddCrudAuthentication().BuildServiceProvider().GetRequiredService<IAuthorizationService>();
    }

    /// <summary>
    /// Role claim type is ClaimTypes.Role, so the Admin role claim counts as a role; name claim
    /// type is "name", which the last failing assertion uses.
    /// </summary>
    private static ClaimsPrincipal User(params Claim[] claims) => new(new ClaimsIdentity(claims, "Bearer", "name", ClaimTypes.Role));

    [Fact]
    public async Task A_policy_named_after_a_scope_or_role_is_met_by_that_claim_or_role()
    {
        var authorization = Authorization();
        Assert.True((await authorization.AuthorizeAsync(User(new Claim("Orders", "Edit")), "Orders")).Succeeded);
        Assert.True((await authorization.AuthorizeAsync(User(new Claim("Orders", "View")), "Orders")).Succeeded);
        Assert.True((await authorization.AuthorizeAsync(User(new Claim(ClaimTypes.Role, "Admin")), "Admin")).Succeeded);
        Assert.True((await authorization.AuthorizeAsync(User(new Claim("scope", "Orders")), "Orders")).Succeeded);

        Assert.False((await authorization.AuthorizeAsync(User(new Claim("Orders", "None")), "Orders")).Succeeded);
        Assert.False((await authorization.AuthorizeAsync(User(new Claim("Invoices", "Edit")), "Orders")).Succeeded);
        Assert.False((await authorization.AuthorizeAsync(User(new Claim("name", "Orders")), "Orders")).Succeeded);
    }

    [Fact]
    public async Task A_request_carrying_the_configured_access_key_is_authorized()
    {
        var request = new DefaultHttpContext();
        request.Request.Headers["accessKey"] = "k-123";
        // With no authentication type this identity is unauthenticated, so these results turn on
        // the header alone.
        var anonymous = new ClaimsPrincipal(new ClaimsIdentity());

        Assert.True((await Authorization("k-123").AuthorizeAsync(anonymous, request, "Orders")).Succeeded);

        var wrongKey = new DefaultHttpContext();
        wrongKey.Request.Headers["accessKey"] = "other";
        Assert.False((await Authorization("k-123").AuthorizeAsync(anonymous, wrongKey, "Orders")).Succeeded);
        Assert.False((await Authorization(null).AuthorizeAsync(anonymous, new DefaultHttpContext(), "Orders")).Succeeded);
    }
}
