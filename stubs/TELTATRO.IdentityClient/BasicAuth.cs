// Stand-in for TELTATRO.IdentityClient.Basic of the maker's TELTATRO.IdentityClient library, written
// from 009's callers. A sign-in service is not rebuilt: the token handler fetches no token and lets
// the calls run as they are.
namespace TELTATRO.IdentityClient.Basic.Configuration
{
    public interface IBasicAuthConfiguration
    {
        string Authority { get; }
        bool IsDebugMode { get; }
    }

    public class BasicAuthConfiguration : IBasicAuthConfiguration
    {
        public string Authority { get; set; } = "";
        public bool IsDebugMode { get; set; }
    }
}

namespace TELTATRO.IdentityClient.Basic.AccessToken.DelegatingHandlers
{
    /// <summary>Plain stand-in of the client-credentials token handler: it passes each request on.</summary>
    public class ClientCredentialsTokenDelegatingHandler : DelegatingHandler
    {
    }
}
