/*
 * Turns a failed HTTP response into an exception carrying the most useful message available. It
 * uses the server's FriendlyMessage when the body parses as a ServiceErrorResponse, otherwise the
 * raw body text. When neither gives any text, it falls back to the standard status exception.
 */
using TELTATRO.CRUD.DataAccess.Exceptions;
using TELTATRO.Common.ErrorHandling;

namespace TELTATRO.CRUD.UI.DataAccess.Extensions;

public static class HttpResponseExtensions
{
    public static async Task EnsureSuccessAsync(this HttpResponseMessage responseMessage)
    {
        if (responseMessage.IsSuccessStatusCode)
        {
            return;
        }

        string? friendlyErrorMessage = null;
        try
        {
            var serverError = await responseMessage.ReadContentAs<ServiceErrorResponse>();
            friendlyErrorMessage = serverError?.FriendlyMessage;
        }
        catch
        {
            // swallow, will handle null below
        }

        if (friendlyErrorMessage is null)
        {
            friendlyErrorMessage = await responseMessage.Content.ReadAsStringAsync();
        }

        if (string.IsNullOrEmpty(friendlyErrorMessage))
        {
            // The status is already known to be non-success, so with an empty body this call
            // always throws HttpRequestException.
            responseMessage.EnsureSuccessStatusCode();
        }
        else
        {
            throw new FriendlyException(friendlyErrorMessage);
        }
    }
}
