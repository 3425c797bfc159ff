/*
 * Implements the data-list query interface without any data source. Every method returns an
 * already-completed task holding an empty collection, an empty dictionary, null or the type's
 * default. Nothing is read, no argument is checked and cancellation tokens are ignored, so callers
 * get empty results instead of errors.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.DataAccess;
using TELTATRO.Data.Core.DataSource;
using TELTATRO.Data.Core.QueryParameters;

namespace TELTATRO.CRUD.UI.Components.Configuration;

internal sealed class NotConfiguredDataListQuery : IDataListQuery
{
    /// <summary>
    /// This is the zero-length row array returned by every multi-row query, so loops over those
    /// results run zero times.
    /// </summary>
    private static IDictionary<string, object>[] EmptyRows => [];

    public Task<IDictionary<string, object>[]> GetByFieldValue(string dataStoreName, string dataListName, string fieldName, string value)
        => Task.FromResult(EmptyRows);

    /// <summary>
    /// Single-row lookups report no match as null rather than as an empty dictionary.
    /// </summary>
    public Task<IDictionary<string, object>?> GetFirstOneByFieldValue(string dataStoreName, string dataListName, string fieldName, string value)
        => Task.FromResult<IDictionary<string, object>?>(null);

    public Task<IColumnDefinition[]> GetColumnDefinitions(string dataStoreName, string dataListName)
        => Task.FromResult(System.Array.Empty<IColumnDefinition>());

    /// <summary>
    /// The keyed lookup returns a new empty dictionary, not null. Callers can enumerate it without
    /// a null check, but any key lookup on it finds nothing.
    /// </summary>
    public Task<IDictionary<string, object>> GetDataList(DataListItemKey key)
        => Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>());

    public Task<IDictionary<string, object>[]> GetDataList(string dataStoreName, string dataListName)
        => Task.FromResult(EmptyRows);

    public Task<IDictionary<string, object>[]> GetDataList(string dataStoreName, string dataListName, DataListItemsFilter filter)
        => Task.FromResult(EmptyRows);

    public Task<TModel[]> GetDataListItems<TModel>(string dataStoreName, string dataListName, DataListItemsFilter filter)
        => Task.FromResult(System.Array.Empty<TModel>());

    public Task<IDictionary<string, object>[]> GetDataListByQuery(string dataStoreName, string query)
        => Task.FromResult(EmptyRows);

    public Task<TModel[]> GetDataListByQuery<TModel>(string dataStoreName, string query)
        => Task.FromResult(System.Array.Empty<TModel>());

    /// <summary>
    /// The cancellation token is ignored because the task is already complete.
    /// </summary>
    public Task<IDictionary<string, object>[]> GetDataListItemsByFriendlyID(string dataStoreName, string dataListName, string friendlyID, CancellationToken cancellationToken = default)
        => Task.FromResult(EmptyRows);

    public Task<IDictionary<string, object>[]> GetQuickViewReferencedItems(string dataListName, string foreignKeyColumnName, string dataStoreName)
        => Task.FromResult(EmptyRows);

    /// <summary>
    /// Reference types get null and value types their zero value; for example, GetScalar&lt;int&gt;
    /// yields 0. valueFormat and replaceNullWithText are not applied.
    /// </summary>
    public Task<TScalar?> GetScalar<TScalar>(string dataStoreName, string query, string? valueFormat = null, string? replaceNullWithText = null)
        => Task.FromResult<TScalar?>(default);

    /// <summary>
    /// Always returns null, whatever the exception flag says.
    /// </summary>
    public Task<TScalar?> GetScalarNullable<TScalar>(string dataStoreName, string query, bool shouldReturnNullIfException = false) where TScalar : struct
        => Task.FromResult<TScalar?>(null);

    public Task<IEnumerable<TModel>> GetDataListItems<TModel>(string dataStoreName, string dataListName)
        => Task.FromResult(Enumerable.Empty<TModel>());

    /// <summary>
    /// default! bypasses the non-nullable signature: reference types get null and structs their
    /// zeroed value.
    /// </summary>
    public Task<TModel> GetDataListItem<TModel>(DataListItemKey key)
        => Task.FromResult<TModel>(default!);

    public Task<IDictionary<string, object>[]> GetDefinedListItems(string dataStoreName, string definedListType)
        => Task.FromResult(EmptyRows);

    public Task<IDictionary<string, object>?> GetDefinedListItem(string dataStoreName, string definedListType, string definedListValue)
        => Task.FromResult<IDictionary<string, object>?>(null);

    public Task<IEnumerable<TModel>> GetByFieldValue<TModel>(string dataStoreName, string dataListName, string fieldName, string value)
        => Task.FromResult(Enumerable.Empty<TModel>());

    /// <summary>
    /// Yields null for reference types and the zero value for value types.
    /// </summary>
    public Task<TModel?> GetFirstOneByFieldValue<TModel>(string dataStoreName, string dataListName, string fieldName, string value)
        => Task.FromResult(default(TModel));

    public Task<IDictionary<string, object>[]> ExecuteStoredProcedure(string dataStoreName, string storedProcedureName, IDictionary<string, object> storedProcedureParameters, CancellationToken cancellationToken = default)
        => Task.FromResult(EmptyRows);

    /// <summary>
    /// Both parts of the tuple are empty but non-null, and none of the requested output parameter
    /// names are filled in.
    /// </summary>
    public Task<(IDictionary<string, object>[] dataset, IDictionary<string, object> outputParameters)> ExecuteStoredProcedureWithOutputParameters(
        string dataStoreName,
        string storedProcedureName,
        IDictionary<string, object> storedProcedureInputParameters,
        IEnumerable<string> storedProcedureOutputParameters,
        CancellationToken cancellationToken = default)
        => Task.FromResult((EmptyRows, (IDictionary<string, object>)new Dictionary<string, object>()));

    /// <summary>
    /// Like the generic getters, this gives null or a zeroed struct, never a constructed result.
    /// </summary>
    public Task<TResult> ExecuteStoredProcedure<TResult>(string dataStoreName, string storedProcedureName, IDictionary<string, object> storedProcedureParameters, CancellationToken cancellationToken = default)
        => Task.FromResult(default(TResult)!);

    /// <summary>
    /// Column information lists are always empty; the defaults dictionary is never read.
    /// </summary>
    public Task<IEnumerable<ColumnInformation>> GetStoredProcedureColumnInformations(string dataStoreName, string storedProcedureName)
        => Task.FromResult(Enumerable.Empty<ColumnInformation>());

    public Task<IEnumerable<ColumnInformation>> GetStoredProcedureColumnInformationsWithDefaults(string dataStoreName, string storedProcedureName, IDictionary<string, object> defaults)
        => Task.FromResult(Enumerable.Empty<ColumnInformation>());
}
