using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;

namespace TELTATRO.CRUD.Auth
{
    /// <summary>
    /// Passes the bearer token of the request being served on to the outgoing call, so the CRUD
    /// service sees the same user.
    /// </summary>
    public class AccessTokenPropagationDelegatingHandler : DelegatingHandler
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public AccessTokenPropagationDelegatingHandler(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var authorization = _httpContextAccessor.HttpContext?.Request.Headers[HeaderNames.Authorization].ToString();
            if (!string.IsNullOrEmpty(authorization) && request.Headers.Authorization == null)
                request.Headers.TryAddWithoutValidation(HeaderNames.Authorization, authorization);

            return base.SendAsync(request, cancellationToken);
        }
    }
}
