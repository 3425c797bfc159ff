/*
 * Wraps an HTTP data service: each method builds a relative URL under catalogs/{dataStore}/… or
 * scalar/{dataStore}, sends a GET or a JSON POST through the injected HttpClient, checks the
 * status and deserializes the body into rows, typed models, column metadata or a scalar. Rows are
 * dictionaries of column name to value, while the generic variants bind the same JSON to a
 * caller-chosen type. Because every URL is relative, the HttpClient must have a BaseAddress, or
 * each request throws before it is sent. Several methods only forward: the key-based,
 * defined-list, first-match and cancellation-token overloads all end in the string-based calls
 * below. The client and logger are the only state, and they are set once in the constructor.
 */
using TELTATRO.Common.Logging;
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.DataAccess.MAUI.Extensions;
using TELTATRO.CRUD.Core.DefinedLists;
using TELTATRO.CRUD.UI.DataAccess.Extensions;
using TELTATRO.Data.Core.DataSource;
using TELTATRO.Data.Core.QueryParameters;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http.Json;

namespace TELTATRO.CRUD.DataAccess.MAUI;

public class DataListQuery : IDataListQuery
{
    private readonly HttpClient _httpClient;
    private readonly IEventLogger _eventLogger;

    /// <summary>
    /// The logger may be null; GetDataList&lt;TDataListIdentifierType&gt; checks for this and falls
    /// back to the console when it is.
    /// </summary>
    public DataListQuery(HttpClient httpClient, IEventLogger eventLogger)
    {
        _httpClient = httpClient;
        _eventLogger = eventLogger;
    }

    /// <summary>
    /// Runs the dictionary form of GetByFieldValue and keeps the first row, or null when the
    /// service returns an empty array.
    /// </summary>
    public async Task<IDictionary<string, object>?> GetFirstOneByFieldValue(string dataStoreName, string dataListName, string fieldName, string value)
    {
        var results = await GetByFieldValue(dataStoreName, dataListName, fieldName, value);
        return results.FirstOrDefault();
    }

    /// <summary>
    /// Returns one column definition per specification, in the order the service sends them, so
    /// index i in the result matches index i in the response.
    /// </summary>
    public async Task<IColumnDefinition[]> GetColumnDefinitions(string dataStoreName, string dataListName)
    {
        using var responseMessage = await _httpClient.GetAsync($"catalogs/{dataStoreName}/datalists/{dataListName}/columns");
        await responseMessage.EnsureSuccessStatusCodeOrThrowServiceException2();

        var columnSpecifications = await responseMessage.ReadContentAs<ColumnSpecification[]>();
        var columnDefinitions = new IColumnDefinition[columnSpecifications.Length];

        for (var i = 0; i < columnSpecifications.Length; i++)
        {
            // The factory picks the concrete IColumnDefinition for each specification; an empty
            // response gives an empty array rather than null.
            columnDefinitions[i] = ColumnDefinitionFactory.GetColumnDefinition(columnSpecifications[i]);
        }

        return columnDefinitions;
    }

    public async Task<IDictionary<string, object>?> GetDataList<TDataListIdentifierType>(
        string dataStoreName,
        string dataListName,
        TDataListIdentifierType id)
    {
        // Rejects both null and the type's default, so an int ID of 0 or Guid.Empty throws here
        // before any request is made, just like a null string.
        if (id == null || id.Equals(default(TDataListIdentifierType)))
        {
            throw new ArgumentException($"{dataListName} ID was null or empty");
        }

        using var responseMessage =  await _httpClient.GetAsync($"catalogs/{dataStoreName}/datalists/{dataListName}/{id}");

        // A missing row is reported as null rather than as an exception; every other non-success
        // status still throws on the next check.
        if (responseMessage.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }

        await responseMessage.EnsureSuccessStatusCodeOrThrowServiceException2();
        var resultRaw = await responseMessage.Content.ReadAsStringAsync();

        // Starts as an empty dictionary so that a blank body, a JSON null, or a body that fails to
        // parse all return an empty row instead of null.
        var results = new Dictionary<string, object>();

        if (!string.IsNullOrWhiteSpace(resultRaw))
        {
            try
            {
                results = JsonConvert.DeserializeObject<Dictionary<string, object>>(resultRaw) ?? new Dictionary<string, object>();
            }
            catch (Exception ex)
            {
                // Parse failures are not rethrown: they are logged, and the caller receives the
                // empty dictionary created above.
                if (_eventLogger == null)
                {
                    Console.WriteLine($"ERROR: {ex.Message} {Environment.NewLine}{Environment.NewLine}{ex.StackTrace}");
                }
                else
                {
                    _eventLogger.AddToErrorLog(ex, LogMetaData.None);
                }
            }
        }

        return results;
    }

    /// <summary>
    /// Fetches every row of the list in one request, without filtering or paging.
    /// </summary>
    public async Task<IDictionary<string, object>?[]> GetDataList(string dataStoreName, string dataListName)
    {
        using var responseMessage = await _httpClient.GetAsync("catalogs/" + dataStoreName + "/datalists/" + dataListName);
        await responseMessage.EnsureSuccessStatusCodeOrThrowServiceException2();
        return await responseMessage.ReadContentAs<IDictionary<string, object>?[]>();
    }

    /// <summary>
    /// Forwards to the generic overload with dictionary rows, so both share the same endpoint and
    /// error handling.
    /// </summary>
    public async Task<IDictionary<string, object>?[]> GetDataListByQuery(string dataStoreName, string query)
    {
        return await this.GetDataListByQuery<IDictionary<string, object>>(dataStoreName, query);
    }

    public async Task<TModel?[]> GetDataListByQuery<TModel>(string dataStoreName, string query)
    {
        // The query text is sent in the JSON body under Query, not in the URL, so it needs no
        // escaping.
        var queryParameters = new { Query = query };
        using var responseMessage = await _httpClient.PostAsJson("catalogs/" + dataStoreName + "/datalists/find/ByQuery", queryParameters);
        await responseMessage.EnsureSuccessStatusCodeOrThrowServiceException2();
        return await responseMessage.ReadContentAs<TModel?[]>();
    }

    public async Task<IDictionary<string, object>?[]> GetDataListItemsByFriendlyID(string dataStoreName, string dataListName, string friendlyID, CancellationToken cancellationToken = default)
    {
        // Blank values are rejected as well as null: for example, "  " throws
        // ArgumentNullException before the URL is built.
        if (string.IsNullOrWhiteSpace(friendlyID)) throw new ArgumentNullException(nameof(friendlyID));

        // The friendly ID is inserted into the path unescaped.
        var query = $"catalogs/{dataStoreName}/datalists/{dataListName}/find/FriendlyID/{friendlyID}";

        using var responseMessage = await _httpClient.GetAsync(query, cancellationToken);
        await responseMessage.EnsureSuccessStatusCodeOrThrowServiceException2();
        return await responseMessage.ReadContentAs<IDictionary<string, object>?[]>();
    }

    /// <summary>
    /// Sends the query with an optional format and a null replacement text, and expects a JSON
    /// object whose "result" member can be read as TScalar.
    /// </summary>
    public async Task<TScalar> GetScalar<TScalar>(string dataStoreName, string query, string? valueFormat = null, string? replaceNullWithText = null)
    {
        using var responseMessage = await _httpClient.PostAsJson($"scalar/" + dataStoreName, new { Query = query, ValueFormat = valueFormat, ReplaceNullWithText = replaceNullWithText });
        await responseMessage.EnsureSuccessStatusCodeOrThrowServiceException2();
        var response = await responseMessage.ReadContentAs<IDictionary<string, TScalar>>();
        // If the response has no "result" member, this lookup throws instead of returning a
        // default.
        return response["result"];
    }

    /// <summary>
    /// Unlike GetScalar, a JSON null result becomes null rather than failing to convert to the
    /// value type.
    /// </summary>
    public async Task<TScalar?> GetScalarNullable<TScalar>(string dataStoreName, string query, bool shouldReturnNullIfException = false)
        where TScalar : struct
    {
        using var responseMessage = await _httpClient.PostAsJson($"scalar/" + dataStoreName, new { Query = query });

        // With shouldReturnNullIfException set, any non-success status is turned into null;
        // without it, the next line throws as usual.
        if (!responseMessage.IsSuccessStatusCode && shouldReturnNullIfException)
        {
            return null;
        }

        await responseMessage.EnsureSuccessStatusCodeOrThrowServiceException2();
        // The body is first read loosely so that a null result can be detected before binding it
        // to TScalar.
        var response = await responseMessage.ReadContentAs<IDictionary<string, object?>>();

        if (response["result"] == null) return null;

        // Reads the same body a second time, now typed, once a non-null result is known to exist.
        var responseTScalar = await responseMessage.ReadContentAs<IDictionary<string, TScalar>>();
        return responseTScalar["result"];
    }

    /// <summary>
    /// Same endpoint as GetDataList(dataStoreName, dataListName), but GetStringAsync throws
    /// HttpRequestException on a failed status, and the rows are bound to TModel.
    /// </summary>
    public async Task<IEnumerable<TModel>> GetDataListItems<TModel>(string dataStoreName, string dataListName)
    {
        var resultRaw = await _httpClient.GetStringAsync("catalogs/" + dataStoreName + "/datalists/" + dataListName);
        var results = JsonConvert.DeserializeObject<TModel[]>(resultRaw);
        return results!;
    }

    public async Task<TModel?> GetDataListItem<TModel, TDataListIdentifierType>(
        string dataStoreName,
        string dataListName,
        TDataListIdentifierType id)
    {
        // Uses the same null-or-default ID rule as the dictionary form above.
        if (id == null || id.Equals(default(TDataListIdentifierType)))
        {
            throw new ArgumentException($"{dataListName} ID was null or empty");
        }

        using var responseMessage = await _httpClient.GetAsync($"catalogs/{dataStoreName}/datalists/{dataListName}/{id}");

        // On 404 this returns default(TModel); any other failure throws HttpRequestException from
        // EnsureSuccessStatusCode.
        if (responseMessage.StatusCode != HttpStatusCode.NotFound)
        {
            responseMessage.EnsureSuccessStatusCode();
            var resultRaw = await responseMessage.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<TModel>(resultRaw);
        }

        return default;
    }

    public async Task<IEnumerable<TModel>> GetByFieldValue<TModel>(string dataStoreName, string dataListName, string fieldName, string value)
    {
        // Only the value is escaped, so "a/b" is sent as "a%2Fb" and stays a single path segment;
        // the field and list names are inserted as given.
        var resultRaw = await _httpClient.GetStringAsync($"catalogs/{dataStoreName}/datalists/{dataListName}/find/{fieldName}/{Uri.EscapeDataString(value)}");
        return JsonConvert.DeserializeObject<TModel[]>(resultRaw)!;
    }

    public async Task<TModel?> GetFirstOneByFieldValue<TModel>(string dataStoreName, string dataListName, string fieldName, string value)
    {
        // Returns default(TModel) when nothing matches.
        var results = await GetByFieldValue<TModel>(dataStoreName, dataListName, fieldName, value);
        return results.FirstOrDefault();
    }

    public async Task<IDictionary<string, object>?[]> GetDataList(
        string dataStoreName,
        string dataListName,
        DataListItemsFilter filter)
    {
        // The filter object is serialized as the JSON body; GetDataListItems<TModel> with a filter
        // posts to the same endpoint.
        using var responseMessage = await _httpClient.PostAsJson($"catalogs/{dataStoreName}/datalists/{dataListName}/find/byfilter", filter);
        await responseMessage.EnsureSuccessStatusCodeOrThrowServiceException2();

        return await responseMessage.ReadContentAs<IDictionary<string, object>?[]>();
    }

    public async Task<IDictionary<string, object>?[]> GetByFieldValue(string dataStoreName, string dataListName, string fieldName, string value)
    {
        // Dictionary counterpart of GetByFieldValue<TModel>, with the same escaping, but checked
        // through the service-exception extension.
        using var responseMessage = await _httpClient.GetAsync($"catalogs/{dataStoreName}/datalists/{dataListName}/find/{fieldName}/{Uri.EscapeDataString(value)}");
        await responseMessage.EnsureSuccessStatusCodeOrThrowServiceException2();
        return await responseMessage.ReadContentAs<IDictionary<string, object>?[]>();
    }

    public async Task<IDictionary<string, object>?[]> GetQuickViewReferencedItems(string dataListName, string foreignKeyColumnName, string dataStoreName)
    {
        // Lists the rows that the named foreign-key column refers to; note that the store name is
        // the last parameter here.
        using var responseMessage = await _httpClient.GetAsync($"catalogs/{dataStoreName}/datalists/{dataListName}/foreignkey/{foreignKeyColumnName}");
        await responseMessage.EnsureSuccessStatusCodeOrThrowServiceException2();

        return await responseMessage.ReadContentAs<IDictionary<string, object>?[]>();
    }

    public async Task<IDictionary<string, object>[]> ExecuteStoredProcedure(
        string dataStoreName,
        string storedProcedureName,
        IDictionary<string, object> storedProcedureParameters)
    {
        // A JSON null body turns into an empty array, so callers of this overload never receive
        // null.
        return await ExecuteStoredProcedure<IDictionary<string, object>[]>(dataStoreName, storedProcedureName, storedProcedureParameters) ?? [];
    }

    public async Task<TResult> ExecuteStoredProcedure<TResult>(
        string dataStoreName,
        string storedProcedureName,
        IDictionary<string, object> storedProcedureParameters)
    {
        // Parameters are sent as a name-to-value map under Arguments, next to the procedure name.
        var parameters = new { StoredProcedureName = storedProcedureName, Arguments = storedProcedureParameters };

        using var responseMessage = await _httpClient.PostAsJson("catalogs/" + dataStoreName + "/storedprocedure/execute", parameters);
        await responseMessage.EnsureSuccessStatusCodeOrThrowServiceException2();

        var contentJson = await responseMessage.Content.ReadAsStringAsync();

        try
        {
            // A body of "null" gives null for a reference TResult and default for a value type;
            // malformed JSON goes to the catch block.
            return JsonConvert.DeserializeObject<TResult>(contentJson) ?? default!;
        }
        catch (Exception ex)
        {
            // The message includes at most the first 255 characters of the body, and the parse
            // error is kept as the inner exception.
            throw new Exception(
                $"ExecuteStoredProcedure({dataStoreName}, {storedProcedureName},..) failed to deserialize the response.  " +
                $"Response (truncated) was: {new string(contentJson.Take(255).ToArray())}",
                ex);
        }
    }

    public async Task<IEnumerable<ColumnInformation>> GetStoredProcedureColumnInformations(string dataStoreName, string storedProcedureName)
    {
        using var responseMessage = await _httpClient.GetAsync("catalogs/" + dataStoreName + "/storedprocedure/columns/" + storedProcedureName);
        await responseMessage.EnsureSuccessStatusCodeOrThrowServiceException2();
        return await responseMessage.ReadContentAs<IEnumerable<ColumnInformation>>();
    }

    public async Task<(IDictionary<string, object>?[] ListResult, IDictionary<string, object> OutputValues)> ExecuteStoredProcedureWithOutputParameters(
        string dataStoreName,
        string storedProcedureName,
        IDictionary<string, object> storedProcedureInputParameters,
        IEnumerable<string> storedProcedureOutputParameters)
    {
        // The v2 endpoint also receives the names of the output parameters, and it returns their
        // values next to the result rows.
        var parameters = new { StoredProcedureName = storedProcedureName, Arguments = storedProcedureInputParameters, OutputParameters = storedProcedureOutputParameters };

        using var responseMessage = await _httpClient.PostAsJson("catalogs/" + dataStoreName + "/storedprocedure/execute/v2", parameters);
        await responseMessage.EnsureSuccessStatusCodeOrThrowServiceException2();

        var contentJson = await responseMessage.Content.ReadAsStringAsync();

        try
        {
            // If ListResult is missing from the body, ToArray throws inside this try block, and
            // that error is wrapped just like a parse error.
            var result = JsonConvert.DeserializeObject<ExecuteStoredProcedureV2Response>(contentJson)!;
            return (result.ListResult.ToArray(), result.OutputValues);
        }
        catch (Exception ex)
        {
            throw new Exception(
                $"ExecuteStoredProcedure({dataStoreName}, {storedProcedureName},..) failed to deserialize the response.  " +
                $"Response (truncated) was: {new string(contentJson.Take(255).ToArray())}",
                ex);
        }

    }


    /// <summary>
    /// Forwards the key's parts to the generic GetDataList, so the same ID check and 404-to-null
    /// rule apply.
    /// </summary>
    public Task<IDictionary<string, object>?> GetDataList(DataListItemKey key) =>
        GetDataList(key.DataStoreName, key.DataListName, key.ID);

    /// <summary>
    /// The key's ID is passed as the Guid identifier type.
    /// </summary>
    public Task<TModel?> GetDataListItem<TModel>(DataListItemKey key) =>
        GetDataListItem<TModel, Guid>(key.DataStoreName, key.DataListName, key.ID);

    /// <summary>
    /// Typed counterpart of the filtered GetDataList, posting the filter to the same byfilter
    /// endpoint.
    /// </summary>
    public async Task<TModel[]> GetDataListItems<TModel>(string dataStoreName, string dataListName, DataListItemsFilter filter)
    {
        using var responseMessage = await _httpClient.PostAsJson($"catalogs/{dataStoreName}/datalists/{dataListName}/find/byfilter", filter);
        await responseMessage.EnsureSuccessStatusCodeOrThrowServiceException2();
        return await responseMessage.ReadContentAs<TModel[]>();
    }

    /// <summary>
    /// Defined-list items are rows of a fixed data list, selected by matching their type column
    /// with definedListType.
    /// </summary>
    public async Task<IDictionary<string, object>?[]> GetDefinedListItems(string dataStoreName, string definedListType) =>
        await GetByFieldValue(dataStoreName, DefinedListConstants.DataListName, DefinedListConstants.TypeColumnName, definedListType);

    /// <summary>
    /// Compares the string form of each row's value column with definedListValue, so a stored
    /// number 5 matches "5"; a row without that column compares as null.
    /// </summary>
    public async Task<IDictionary<string, object>?> GetDefinedListItem(string dataStoreName, string definedListType, string definedListValue) =>
        (await GetDefinedListItems(dataStoreName, definedListType))
        .FirstOrDefault(item => item != null && Equals(item.TryGetValue(DefinedListConstants.ValueColumnName, out var value) ? value?.ToString() : null, definedListValue));

    public async Task<IEnumerable<ColumnInformation>> GetStoredProcedureColumnInformationsWithDefaults(string dataStoreName, string storedProcedureName, IDictionary<string, object> defaults)
    {
        using var responseMessage = await _httpClient.PostAsJson("catalogs/" + dataStoreName + "/storedprocedure/columns/" + storedProcedureName, defaults);
        await responseMessage.EnsureSuccessStatusCodeOrThrowServiceException2();
        return await responseMessage.ReadContentAs<IEnumerable<ColumnInformation>>();
    }

    /// <summary>
    /// The cancellation token is accepted but not forwarded, so these token overloads behave
    /// exactly like the forms without a token.
    /// </summary>
    public Task<IDictionary<string, object>[]> ExecuteStoredProcedure(string dataStoreName, string storedProcedureName, IDictionary<string, object> storedProcedureParameters, CancellationToken cancellationToken = default) =>
        ExecuteStoredProcedure(dataStoreName, storedProcedureName, storedProcedureParameters);

    public Task<TResult> ExecuteStoredProcedure<TResult>(string dataStoreName, string storedProcedureName, IDictionary<string, object> storedProcedureParameters, CancellationToken cancellationToken = default) =>
        ExecuteStoredProcedure<TResult>(dataStoreName, storedProcedureName, storedProcedureParameters);

    public async Task<(IDictionary<string, object>[] dataset, IDictionary<string, object> outputParameters)> ExecuteStoredProcedureWithOutputParameters(string dataStoreName, string storedProcedureName, IDictionary<string, object> storedProcedureInputParameters, IEnumerable<string> storedProcedureOutputParameters, CancellationToken cancellationToken = default) =>
        await ExecuteStoredProcedureWithOutputParameters(dataStoreName, storedProcedureName, storedProcedureInputParameters, storedProcedureOutputParameters);

    /// <summary>
    /// Receives the v2 response; its properties are set only by JSON deserialization, which is why
    /// they start as null!.
    /// </summary>
    [SuppressMessage("Minor Code Smell", "S3459:Unassigned members should be removed", Justification = "Returned by executed stored procedure")]
    private sealed class ExecuteStoredProcedureV2Response
    {
        public IDictionary<string, object> OutputValues { get; set; } = null!;

        public IEnumerable<IDictionary<string, object>> ListResult { get; set; } = null!;
    }

}
