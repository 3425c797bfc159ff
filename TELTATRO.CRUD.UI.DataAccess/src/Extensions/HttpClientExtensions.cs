/*
 * Extension helpers that send a value as a UTF-8 JSON request body by POST or PUT, and read a
 * response body back as a typed value. The ToJson and FromJson string extensions handle both
 * directions.
 */
using System.Net.Http.Headers;
using TELTATRO.Common.ErrorHandling;
using TELTATRO.Common.OtherExtensions;

namespace TELTATRO.CRUD.UI.DataAccess.Extensions;

public static class HttpClientExtensions
{
    public static async Task<HttpResponseMessage> PostAsJson<T>(this HttpClient httpClient, string url, T data)
    {
        var requestContent = new StringContent(data.ToJson(), System.Text.Encoding.UTF8, "application/json");
        return await httpClient.PostAsync(url, requestContent);
    }
    
    public static Task<HttpResponseMessage> PutAsJson<T>(this HttpClient httpClient, string url, T data)
    {
        var requestContent = new StringContent(data.ToJson(), System.Text.Encoding.UTF8, "application/json");
        // Returns the send task directly instead of awaiting it, so callers await the same result
        // PostAsJson gives.
        return httpClient.PutAsync(url, requestContent);
    }
    
    public static async Task<T> ReadContentAs<T>(this HttpResponseMessage response)
    {
        var dataAsString = await response.Content.ReadAsStringAsync();
        // The ! operator only silences the nullable warning, so a null result from FromJson still
        // reaches the caller.
        return dataAsString.FromJson<T>()!;
    }
}
