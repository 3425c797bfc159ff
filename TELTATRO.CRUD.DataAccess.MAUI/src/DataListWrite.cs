using TELTATRO.Common.Logging;
using TELTATRO.CRUD.UI.DataAccess.Extensions;
using TELTATRO.Data.Query;

namespace TELTATRO.CRUD.DataAccess.MAUI;

/// <summary>
/// Writes data list items through the CRUD service, on the routes of the UI data access client;
/// a failed call throws a FriendlyException with the service's message.
/// </summary>
public class DataListWrite : IDataListWrite
{
    private readonly HttpClient _httpClient;
    private readonly IEventLogger _eventLogger;

    public DataListWrite(HttpClient httpClient, IEventLogger eventLogger)
    {
        _httpClient = httpClient;
        _eventLogger = eventLogger;
    }

    private static string ItemRoute(DataListItemKey key) => $"catalogs/{key.DataStoreName}/datalists/{key.DataListName}/{key.ID}";

    public async Task Delete(DataListItemKey key)
    {
        using var responseMessage = await _httpClient.DeleteAsync(ItemRoute(key));
        await responseMessage.EnsureSuccessAsync();
    }

    public async Task DeleteByQuery(string dataListName, string dataStoreName, string query)
    {
        using var responseMessage = await _httpClient.PostAsJson($"catalogs/{dataStoreName}/datalists/{dataListName}/delete/ByQuery", new { query });
        await responseMessage.EnsureSuccessAsync();
    }

    public async Task Update(DataListItemKey key, IDictionary<string, object> record)
    {
        using var responseMessage = await _httpClient.PutAsJson(ItemRoute(key), record);
        await responseMessage.EnsureSuccessAsync();
    }

    public async Task Upsert(DataListItemKey key, IDictionary<string, object> record)
    {
        using var responseMessage = await _httpClient.PostAsJson(ItemRoute(key), record);
        await responseMessage.EnsureSuccessAsync();
    }

    public Task Update<TModel>(DataListItemKey key, TModel record) => Update(key, record.ToDictionary()!);

    public Task Upsert<TModel>(DataListItemKey key, TModel record) => Upsert(key, record.ToDictionary()!);
}
