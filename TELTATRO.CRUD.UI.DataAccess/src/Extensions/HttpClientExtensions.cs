using System.Net.Http.Headers;
using TELTATRO.Common.ErrorHandling;
using TELTATRO.Common.OtherExtensions;

namespace TELTATRO.CRUD.UI.DataAccess.Extensions;

public static class HttpClientExtensions
{
    public static async Task<HttpResponseMessage> PostAsJson<T>(this HttpClient httpClient, string url, T data)
    {
        var requestContent = new StringContent(data.ToJson(), System.Text.Encoding.UTF8, "application/json");
        var response = await httpClient.PostAsync(url, requestContent);
        
        return response;
    }
    
    public static Task<HttpResponseMessage> PutAsJson<T>(this HttpClient httpClient, string url, T data)
    {
        var requestContent = new StringContent(data.ToJson(), System.Text.Encoding.UTF8, "application/json");
        var response = httpClient.PutAsync(url, requestContent);
        return response;
    }
    
    public static async Task<T> ReadContentAs<T>(this HttpResponseMessage response)
    {
        var dataAsString = await response.Content.ReadAsStringAsync();
        return dataAsString.FromJson<T>()!;
    }
}
