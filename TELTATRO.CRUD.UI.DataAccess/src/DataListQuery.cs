/*
 * Reads data lists from an HTTP service through the injected HttpClient, using relative routes
 * under catalogs/{store}/datalists/{list} plus one scalar route. The dictionary-returning methods
 * check the response with EnsureSuccessAsync and deserialize it through ReadContentAs. The generic
 * TModel methods read the body with GetStringAsync and Newtonsoft.Json. Because every route is
 * relative, the client's base address decides which host is called.
 */
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.UI.DataAccess.Extensions;
using TELTATRO.Data.Core.QueryParameters;
using Newtonsoft.Json;

namespace TELTATRO.CRUD.UI.DataAccess;

public class DataListQuery : IDataListQuery
{
    private readonly HttpClient _httpClient;

    public DataListQuery(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<IDictionary<string, dynamic?>?> GetFirstOneByFieldValue(string dataStoreName,
        string dataListName, string fieldName, string value)
    {
        // Returns the first row of the field lookup, or null when no row matches.
        var results = await GetByFieldValue(dataStoreName, dataListName, fieldName, value);
        return results.FirstOrDefault();
    }

    public async Task<IColumnDefinition[]> GetColumnDefinitions(string dataStoreName, string dataListName)
    {
        var responseMessage = await _httpClient.GetAsync($"catalogs/{dataStoreName}/datalists/{dataListName}/columns");
        // The status is checked before the body is read.
        await responseMessage.EnsureSuccessAsync();

        var columnSpecifications = await responseMessage.ReadContentAs<ColumnSpecification[]>();

        // Builds one definition per specification, in the same order, through
        // ColumnDefinitionFactory.
        var columnDefinitions = new IColumnDefinition[columnSpecifications.Length];
        for (int i = 0; i < columnSpecifications.Length; i++)
        {
            columnDefinitions[i] = ColumnDefinitionFactory.GetColumnDefinition(columnSpecifications[i]);
        }

        return columnDefinitions;
    }

    public async Task<IDictionary<string, dynamic?>?> GetDataList<TDataListIdentifierType>(string dataStoreName, string dataListName,
        TDataListIdentifierType id)
    {
        // For a value type the default is refused as well as null, for example 0 for an int id.
        if (id is null || id.Equals(default(TDataListIdentifierType)))
        {
            throw new ArgumentException($"{dataListName} ID was null or empty");
        }

        var responseMessage = await _httpClient.GetAsync($"catalogs/{dataStoreName}/datalists/{dataListName}/{id}");
        await responseMessage.EnsureSuccessAsync();

        string resultAsJson = await responseMessage.Content.ReadAsStringAsync();
        // A JSON null body deserializes to null and is replaced by an empty dictionary, so this
        // method does not return null.
        return JsonConvert.DeserializeObject<Dictionary<string, dynamic?>>(resultAsJson!) ??
               new Dictionary<string, dynamic?>(); // return an empty dictionary in case of the result being empty
    }

    public async Task<IDictionary<string, dynamic?>[]> GetDataList(string dataStoreName, string dataListName)
    {
        var responseMessage = await _httpClient.GetAsync($"catalogs/{dataStoreName}/datalists/{dataListName}");
        await responseMessage.EnsureSuccessAsync();
        return await responseMessage.ReadContentAs<IDictionary<string, dynamic?>[]>();
    }

    public async Task<IDictionary<string, dynamic?>[]> GetDataListByQuery(string dataStoreName, string query)
    {
        // The query text is posted as a JSON object whose property is named query.
        var responseMessage = await _httpClient.PostAsJson($"catalogs/{dataStoreName}/datalists/find/ByQuery", new { query });
        await responseMessage.EnsureSuccessAsync();
        return await responseMessage.ReadContentAs<IDictionary<string, dynamic?>[]>();
    }

    public async Task<TScalar> GetScalarAsync<TScalar>(string dataStoreName, string query)
    {
        var responseMessage = await _httpClient.PostAsJson($"scalar/{dataStoreName}", new { query });
        // This route uses a different status check from the other methods.
        await responseMessage.EnsureSuccessStatusCodeOrThrowServiceException2();
        var response = await responseMessage.ReadContentAs<IDictionary<string, TScalar>>();

        // The response body must be an object with a "result" entry, and that entry's value is
        // returned.
        return response["result"];
    }

    /// <summary>
    /// GetStringAsync throws HttpRequestException on a non-success status, so the generic methods
    /// need no separate status check.
    /// </summary>
    public async Task<IEnumerable<TModel>> GetDataListItems<TModel>(string dataStoreName, string dataListName) => 
        JsonConvert.DeserializeObject<TModel[]>(await _httpClient.GetStringAsync($"catalogs/{dataStoreName}/datalists/{dataListName}"))!;

    public async Task<TModel?> GetDataListItem<TModel, TDataListIdentifierType>(string dataStoreName,
        string dataListName, TDataListIdentifierType id)
    {
        if (id is null || id.Equals(default(TDataListIdentifierType)))
        {
            throw new ArgumentException($"{dataListName} ID was null or empty");
        }

        var resultRaw = await _httpClient.GetStringAsync($"catalogs/{dataStoreName}/datalists/{dataListName}/{id}");

        return JsonConvert.DeserializeObject<TModel>(resultRaw);
    }

    public async Task<IEnumerable<TModel>> GetByFieldValue<TModel>(string dataStoreName, string dataListName,
        string fieldName, string value)
    {
        // Uri.EscapeDataString keeps the value inside one path segment, so "a/b c" becomes
        // "a%2Fb%20c".
        var result = await _httpClient.GetStringAsync($"catalogs/{dataStoreName}/datalists/{dataListName}/find/{fieldName}/{Uri.EscapeDataString(value)}");

        return JsonConvert.DeserializeObject<TModel[]>(result)!;
    }

    public async Task<TModel?> GetFirstOneByFieldValue<TModel>(string dataStoreName, string dataListName, string fieldName, string value)
    {
        var results = await GetByFieldValue<TModel>(dataStoreName, dataListName, fieldName, value);
        // Returns default(TModel) when no item matches.
        return results.FirstOrDefault();
    }
    
    public async Task<IDictionary<string, dynamic?>[]> GetDataList(string dataStoreName, string dataListName, DataListItemsFilter filter)
    {
        // The filter object is sent as the JSON body of a POST.
        var responseMessage = await _httpClient.PostAsJson($"catalogs/{dataStoreName}/datalists/{dataListName}/find/byfilter", filter);
        await responseMessage.EnsureSuccessAsync();

        return await responseMessage.ReadContentAs<IDictionary<string, dynamic?>[]>();
    }

    public async Task<IDictionary<string, dynamic?>[]> GetByFieldValue(string dataStoreName, string dataListName,
        string fieldName, string value)
    {
        // Dictionary form of GetByFieldValue<TModel> that uses the same route and escaping.
        var responseMessage = await _httpClient.GetAsync(
            $"catalogs/{dataStoreName}/datalists/{dataListName}/find/{fieldName}/{Uri.EscapeDataString(value)}");

        await responseMessage.EnsureSuccessAsync();
        return await responseMessage.ReadContentAs<IDictionary<string, dynamic?>[]>();
    }

    /// <summary>
    /// The parameters come in a different order from the other methods: dataListName, then
    /// foreignKeyColumnName, then dataStoreName.
    /// </summary>
    public async Task<IDictionary<string, dynamic?>[]> GetQuickViewReferencedItems(string dataListName,
        string foreignKeyColumnName, string dataStoreName)
    {
        var responseMessage = await _httpClient.GetAsync($"catalogs/{dataStoreName}/datalists/{dataListName}/foreignkey/{foreignKeyColumnName}");

        await responseMessage.EnsureSuccessAsync();
        return await responseMessage.ReadContentAs<IDictionary<string, dynamic?>[]>();
    }
}
