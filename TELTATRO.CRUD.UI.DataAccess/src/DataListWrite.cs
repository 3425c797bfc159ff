/*
 * Sends delete, delete-by-query, insert-or-update and update requests for records of a named data
 * list in a named data store to an HTTP service. Each route is built from the store name, the list
 * name and an optional record id. The dictionary overloads serialize through the PostAsJson and
 * PutAsJson helpers and report failure through EnsureSuccessAsync, which prefers the server's
 * friendly message. The generic overloads first flatten the model with ToDictionary, then use the
 * framework's JSON helpers and throw the standard status exception on failure.
 */
using TELTATRO.CRUD.UI.DataAccess.Extensions;
using TELTATRO.Data.Core.Dictionaries;
using TELTATRO.Data.Query;
using Newtonsoft.Json;
using System.Net.Http.Json;

namespace TELTATRO.CRUD.UI.DataAccess;

public class DataListWrite : IDataListWrite
{
    private readonly HttpClient _httpClient;

    public DataListWrite(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task Delete(string dataListName, string id, string dataStoreName)
    {
        var responseMessage = await _httpClient.DeleteAsync($"catalogs/{dataStoreName}/datalists/{dataListName}/{id}").ConfigureAwait(false);
        await responseMessage.EnsureSuccessAsync();
    }

    public async Task DeleteByQuery(string dataListName, string dataStoreName, string query)
    {
        // The query string is wrapped in an object with a single query member, so the body is a
        // JSON object rather than a bare string.
        var responseMessage = await _httpClient.PostAsJson($"catalogs/{dataStoreName}/datalists/{dataListName}/delete/ByQuery", new { query });
        await responseMessage.EnsureSuccessAsync();
    }

    public async Task Upsert(string dataListName, string? id, string dataStoreName, IDictionary<string, dynamic?> record)
    {
        // A null id becomes an empty segment, so for store "s" and list "l" the request goes to
        // "catalogs/s/datalists/l/" with a trailing slash.
        var responseMessage =
            await _httpClient.PostAsJson($"catalogs/{dataStoreName}/datalists/{dataListName}/{id}", record)
                .ConfigureAwait(false);
        await responseMessage.EnsureSuccessAsync();
    }

    public async Task Update<TModel>(string? id, string dataStoreName, string dataListName, TModel record)
    {
        var responseMessage = await _httpClient.PutAsJsonAsync($"catalogs/{dataStoreName}/datalists/{dataListName}/{id}", record.ToDictionary())
            .ConfigureAwait(false);
        // Failure here throws the framework's HttpRequestException without reading the error body,
        // unlike the dictionary overloads.
        responseMessage.EnsureSuccessStatusCode();
    }
    
    public async Task Upsert<TModel>(string dataListName, string? id, string dataStoreName, TModel record)
    {
        var responseMessage =
            await _httpClient.PostAsJsonAsync($"catalogs/{dataStoreName}/datalists/{dataListName}/{id}", record.ToDictionary())
                .ConfigureAwait(false);
        responseMessage.EnsureSuccessStatusCode();
    }
    
    public async Task Update(string id, string dataStoreName, string dataListName, IDictionary<string, dynamic?> record)
    {
        var responseMessage = await _httpClient.PutAsJson($"catalogs/{dataStoreName}/datalists/{dataListName}/{id}", record)
            .ConfigureAwait(false);
        await responseMessage.EnsureSuccessAsync();
    }
}
