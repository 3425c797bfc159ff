/*
 * Turns a failed HTTP response into a thrown exception and returns quietly on success. A 404
 * throws NotFoundServiceException without reading the body. Any other failure reads the body once
 * and hands it to a chain of parsers, each of which either throws or returns. The first body shape
 * that matches wins, and deserialization errors are swallowed so that a non-JSON body just falls
 * through. If no shape matches, a GeneralServiceException carrying the reason phrase and the raw
 * body is thrown.
 */
using TELTATRO.Common.ErrorHandling;
using TELTATRO.Common.ErrorHandling.Exceptions;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace TELTATRO.CRUD.UI.DataAccess.Extensions
{
    public static class HttpResponseMessageExtensions
    {
        /// <summary>
        /// On a non-success status this method never completes normally, so callers await it before
        /// reading any content.
        /// </summary>
        public static async Task EnsureSuccessStatusCodeOrThrowServiceException2(this HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
            {
                return;
            }

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                // The request URI is passed through null-conditional access, so the exception can
                // carry null when the response has no request message.
                throw new NotFoundServiceException(response.RequestMessage?.RequestUri?.AbsoluteUri);
            }

            var rawContent = await response.Content.ReadAsStringAsync();

            // The order sets priority: a full GeneralServiceException shape first, then a bare
            // ServiceErrorResponse, then an HttpRequestException, then a plain error dictionary.
            TryGeneralServiceException(rawContent);
            TryServiceErrorResponse(rawContent);
            TryHttpRequestException(rawContent);
            TryHttpError(rawContent);

            throw new GeneralServiceException(new ServiceErrorResponse()
            {
                FriendlyMessage = response.ReasonPhrase,
                DebugMessage = rawContent
            });
        }

        internal static void TryHttpError(string rawContent)
        {
            Dictionary<string, string> error = null;
            try
            {
                // Deserializing into string values fails when any JSON value is an object or
                // array, and that body then falls through to the final generic exception.
                error = JsonConvert.DeserializeObject<Dictionary<string, string>>(rawContent);
            }
            catch
            {
                //ignored
            }

            // All four keys must be present for a match, so a body holding only "Message" does not
            // match here.
            if (
                error is not null &&
                (error.ContainsKey("Message") && error.ContainsKey("ExceptionMessage") && error.ContainsKey("ExceptionType")) &&
                 error.ContainsKey("StackTrace")
                )
                throw new GeneralServiceException(new ServiceErrorResponse()
                {
                    DebugMessage = rawContent,
                    Timestamp = System.DateTime.Now,
                    FriendlyMessage = error.ContainsKey("ExceptionMessage") ? error["ExceptionMessage"] : error.ContainsKey("Message") ? error["Message"] : null,
                    Trace = error.ContainsKey("StackTrace") ? error["StackTrace"] : null,
                });
        }

        private static void TryHttpRequestException(string rawContent)
        {
            HttpRequestException httpRequestException = null;
            try
            {
                httpRequestException = JsonConvert.DeserializeObject<HttpRequestException>(rawContent);
            }
            catch
            {
                //ignore
            }
            // Unlike the other parsers, any non-null deserialized result counts as a match, with
            // no check on its fields.
            if (httpRequestException is not null)
            {
                throw new GeneralServiceException(new ServiceErrorResponse()
                {
                    DebugMessage = httpRequestException.GetBaseException().Message,
                    FriendlyMessage = httpRequestException.Message,
                    Trace = httpRequestException.StackTrace,
                    Source = httpRequestException.Source,
                    Timestamp = System.DateTime.Now
                });
            }
        }

        private static void TryGeneralServiceException(string rawContent)
        {
            GeneralServiceException generalServiceException = null;
            try
            {
                generalServiceException = JsonConvert.DeserializeObject<GeneralServiceException>(rawContent);
            }
            catch
            {
                //ignored
            }

            // A non-default Timestamp and a non-empty FriendlyMessage mark a real match, because
            // an unrelated JSON object deserializes with those left at their defaults.
            if (generalServiceException?.ServiceErrorResponse is not null
                && generalServiceException.ServiceErrorResponse.Timestamp != default
                && !string.IsNullOrEmpty(generalServiceException.ServiceErrorResponse.FriendlyMessage))
            {
                // The deserialized instance itself is thrown, not a wrapper around it.
                throw generalServiceException;
            }
        }

        private static void TryServiceErrorResponse(string rawContent)
        {
            ServiceErrorResponse serviceErrorResponse = null;
            try
            {
                serviceErrorResponse = JsonConvert.DeserializeObject<ServiceErrorResponse>(rawContent);
            }
            catch
            {
                //ignored
            }

            // This uses the same match test as the GeneralServiceException parser, applied to a
            // bare error object.
            if (serviceErrorResponse is not null
                && serviceErrorResponse.Timestamp != default
                && !string.IsNullOrEmpty(serviceErrorResponse.FriendlyMessage))
            {
                throw new GeneralServiceException(serviceErrorResponse);
            }
        }
    }
}
