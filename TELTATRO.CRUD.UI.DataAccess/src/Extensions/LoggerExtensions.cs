/*
 * Logs the outcome of a response: success at Debug level with the request URL, failure at Warning
 * level. For bodies whose Content-Type contains "application/problem+json", it joins the
 * validation messages under "errors"; for any other failure it logs the status code, the URL and
 * the raw body.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace TELTATRO.CRUD.UI.DataAccess.Extensions
{
    public static class LoggerExtensions
    {
        public static async Task LogHttpResponse(this ILogger logger, HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
            {
                logger.LogDebug("Received a success response from {Url}", response.RequestMessage.RequestUri);
            }
            else
            {
                var responseContent = await response.Content.ReadAsStringAsync();
                if (response.Content.Headers.TryGetValues("Content-Type", out var values) &&
                    values.Any(x => x.Contains("application/problem+json")) &&
                    JObject.Parse(responseContent).SelectToken("errors") != null)
                {
                    // The first Values() yields each field's message array and the second flattens
                    // them, so {"errors":{"Name":["a","b"],"Age":["c"]}} logs "a,b,c".
                    var validationErrors = JObject.Parse(responseContent).SelectToken("errors").Values();
                    var errorMessage = string.Join(",", validationErrors.Values());
                    logger.LogWarning("Request failed because of the request json that is sent {Error}", errorMessage);
                }
                else
                {
                    logger.LogWarning("Received a non-success status code {StatusCode} from {Url}, {ErrorResponse}", (int)response.StatusCode, response.RequestMessage.RequestUri, responseContent);
                }
            }
        }
    }
}
