/*
 * Serves list reads for tests from an injected IDataStore instead of a real database. Each
 * supported read opens the named list from that store with Guid identifiers and returns its rows
 * as an array of dictionaries. The data store name is never used to pick a store, and query text
 * is never parsed: both query-based reads fall back to a list named TestList. Defined-list lookups
 * are built on the field-value lookup, and the remaining members throw NotSupportedException.
 */
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.Data.Core.QueryParameters;
using TELTATRO.CRUD.Core.DataStore;
using TELTATRO.CRUD.DataAccess;
using TELTATRO.CRUD.DataAccess.Query;
using TELTATRO.Data.Core.DataSource;


namespace TELTATRO.CRUD.InfrastructureForTests.Fakes;

public class FakeDataListQuery : IDataListQuery
{
    /// <summary>
    /// Source of every row and column definition returned here; nothing is cached, so each call
    /// reads the store's current contents.
    /// </summary>
    private readonly IDataStore _dataStore;

    public FakeDataListQuery(IDataStore dataStore)
    {
        _dataStore = dataStore;
    }

    public async Task<IDictionary<string, object>[]> GetByFieldValue(string dataStoreName, string dataListName,
        string fieldName,
        string value)
    {
        // Lists are opened with Guid keys, and the store's own GetAll does the matching of
        // fieldName against value.
        var dataList = await _dataStore.GetDataList<Guid>(dataListName);

        var items = await dataList.GetAll(fieldName, value);

        return items.ToArray();
    }

#pragma warning disable
    public Task<IDictionary<string, object>> GetFirstOneByFieldValue(string dataStoreName, string dataListName,
        string fieldName, string value)
#pragma warning restore
    {
        throw new NotSupportedException();
    }

    public async Task<IColumnDefinition[]> GetColumnDefinitions(string dataStoreName, string dataListName)
    {
        var dataList = await _dataStore.GetDataList<Guid>(dataListName);

        // Column definitions come straight from the list and are copied into a new array.
        return dataList.Columns.ToArray();
    }

    public async Task<IDictionary<string, object>> GetDataList<TDataListIdentifierType>(string dataStoreName, string dataListName, TDataListIdentifierType id)
    {
        var dataList = await _dataStore.GetDataList<Guid>(dataListName);

        // The generic id is turned back into a Guid through its string form. A Guid or its text
        // works, while an id such as 5 makes Guid.Parse throw FormatException.
        return await dataList.ReadItem(Guid.Parse(id.ToString()));
    }

    public async Task<IDictionary<string, object>[]> GetDataList(string dataStoreName, string dataListName)
    {
        var dataList = await _dataStore.GetDataList<Guid>(dataListName);

        var items = await dataList.GetAll();

        return items.ToArray();
    }

    public async Task<IDictionary<string, object>[]> GetDataList( string dataStoreName, string dataListName, DataListItemsFilter filter)
    {
        var dataList = await _dataStore.GetDataList<Guid>(dataListName);

        // Filtering is left to the list's own GetAll overload that takes a DataListItemsFilter.
        var items = await dataList.GetAll(filter);

        return items.ToArray();
    }


    public async Task<IDictionary<string, object>[]> GetDataListByQuery(string dataStoreName, string query)
    {
        // The query text is ignored and every row of TestList is returned, so tests must put the
        // rows they expect in that list.
        var dataList = await _dataStore.GetDataList<Guid>("TestList");

        var items = await dataList.GetAll();

        return items.ToArray();
    }

#pragma warning disable
    public Task<IDictionary<string, object>[]> GetDataListItemsByFriendlyID(string dataStoreName,
        string dataListName,
        string friendlyID,
        CancellationToken cancellationToken = default)
#pragma warning restore
    {
        throw new NotSupportedException();
    }

    public async Task<IDictionary<string, object>[]> GetQuickViewReferencedItems( string dataListName, string foreignKeyColumnName, string dataStoreName)
    {
        var dataList = await _dataStore.GetDataList<Guid>(dataListName);

        // Resolves the named foreign-key column. If it is missing, the method stops with an error
        // naming the column, the list and the store.
        var foreignKeyColumn = dataList.GetFirstOrDefaultColumn<IForeignKeyColumnDefinition>(foreignKeyColumnName);

        if (foreignKeyColumn is null)
        {
            throw new Exception(
                $"Foreign Key Column {foreignKeyColumnName} not found in DataList {dataListName} in Data Store {dataStoreName} ");
        }

        // The column fetches the rows it references itself, and it is given the same store to read
        // them from.
        var quickViewReferencedItems = await foreignKeyColumn.GetAll<Guid>(_dataStore);

        if (quickViewReferencedItems is null)
        {
            throw new Exception(
                $"Referenced items not found for {dataStoreName}.{dataListName}.{foreignKeyColumnName} (null)");
        }

        return quickViewReferencedItems.ToArray();
    }

    public async Task<TScalar> GetScalarAsync<TScalar>(
        string dataStoreName,
        string query)
    {
        var dataList = await _dataStore.GetDataList<Guid>("TestList");

        var items = await dataList.GetAll();

        // Returns the row count of TestList converted to TScalar. For example, with 3 rows and
        // TScalar long the result is 3L, while a type that Convert.ChangeType cannot reach from
        // int throws InvalidCastException.
        return (TScalar)Convert.ChangeType(items.Count(), typeof(TScalar));
    }

    public Task<TScalar?> GetScalarNullable<TScalar>(string dataStoreName, string query,
        bool shouldReturnNullIfException = false) where TScalar : struct
    {
        throw new NotSupportedException();
    }


    #region InDEV
    
    #pragma warning disable

    /// <summary>
    /// The typed-model and stored-procedure members in this region are not implemented; each one
    /// throws NotSupportedException.
    /// </summary>
    public Task<IEnumerable<TModel>> GetDataListItems<TModel>(string dataStoreName, string dataListName)
    {
        throw new NotSupportedException();
    }
    

    public Task<TModel> GetDataListItem<TModel, TDataListIdentifierType>(string dataStoreName, string dataListName, TDataListIdentifierType id)
    {
        throw new NotSupportedException();
    }
    

    public Task<IEnumerable<TModel>> GetByFieldValue<TModel>(string dataStoreName, string dataListName, string fieldName, string value)
    {
        throw new NotSupportedException();
    }
    

    public Task<TModel> GetFirstOneByFieldValue<TModel>(string dataStoreName, string dataListName, string fieldName, string value)
    {
        throw new NotSupportedException();
    }
    

    public Task<TScalar> GetScalar<TScalar>(string dataStoreName, string query, string? valueFormat = null, string? replaceNullWithText = null)
    {
        throw new NotSupportedException();
    }
    

    public Task<IDictionary<string, object>[]> ExecuteStoredProcedure(string dataStoreName, string storedProcedureName, IDictionary<string, object> storedProcedureParameters)
    {
        throw new NotSupportedException();
    }
    

    public Task<IEnumerable<ColumnInformation>> GetStoredProcedureColumnInformations(string dataStoreName, string storedProcedureName)
    {
        throw new NotSupportedException();
    }
    

    public Task<TModel[]> GetDataListByQuery<TModel>(string dataStoreName, string query)
    {
        throw new NotSupportedException();
    }
    

    public Task<TResult> ExecuteStoredProcedure<TResult>(string dataStoreName, string storedProcedureName, IDictionary<string, object> storedProcedureParameters)
    {
        throw new NotSupportedException();
    }
    

    public Task<(IDictionary<string, object>[] TableResults, IDictionary<string, object> OutputParams)> ExecuteStoredProcedureWithOutputParameters(string dataStoreName, string storedProcedureName, IDictionary<string, object> storedProcedureInputParameters,
        IEnumerable<string> storedProcedureOuputParameters)
    {
        throw new NotSupportedException();
    }
    

    public Task<IEnumerable<ColumnInformation>> GetStoredProcedureColumnInformationsWithDefaults(string dataStoreName, string storedProcedureName, IDictionary<string, object> defaults)
    {
        throw new NotSupportedException();
    }


    #endregion
    
    public async Task<IDictionary<string, object>[]> GetDefinedListItems(string dataStoreName, string definedListType)
    {
        // All defined-list items live in one list, DefinedList, and are selected by their
        // DefinedListType field.
        return await GetByFieldValue(dataStoreName, "DefinedList", "DefinedListType", definedListType);
    }

    public async Task<IDictionary<string, object>> GetDefinedListItem(string dataStoreName, string definedListType, string definedListValue)
    {
        var items = await GetDefinedListItems(dataStoreName, definedListType);

        // Matches on the string form of DefinedListValue; if no row matches, FirstOrDefault makes
        // the result null.
        var item = items.FirstOrDefault(item => item["DefinedListValue"]?.ToString() == definedListValue);

        return item;
    }
}
