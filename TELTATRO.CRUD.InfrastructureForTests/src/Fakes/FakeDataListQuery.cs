/*
 * Serves the read side of the data-access layer from an IDataStore, so tests can read lists
 * without a database. Every supported read fetches the list by name with GetDataList<Guid>(name,
 * true) and then converts the list's result to an array. The dataStoreName argument is never used.
 * Query-based reads ignore their query and read the list named "TestList". Typed-model,
 * stored-procedure and first-match reads throw NotSupportedException, so tests that reach them
 * fail straight away.
 */
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.Core.DataStore;
using TELTATRO.CRUD.DataAccess;
using TELTATRO.Data.Core.DataSource;
using TELTATRO.Data.Core.QueryParameters;


namespace TELTATRO.CRUD.InfrastructureForTests.Fakes
{

    public class FakeDataListQuery : IDataListQuery
    {
        /// <summary>
        /// The one store behind every read; it is set once in the constructor and never replaced.
        /// </summary>
        private readonly IDataStore _dataStore;

        public FakeDataListQuery(IDataStore dataStore)
        {
            _dataStore = dataStore;
        }

        /// <summary>
        /// Hands the field name and value to the list's own GetAll overload along with
        /// TimeSpan.Zero. GetDefinedListItems also depends on this method.
        /// </summary>
        public async Task<IDictionary<string, object>[]> GetByFieldValue(string dataStoreName, string dataListName, string fieldName, string value)
        {
            var dataList = await _dataStore.GetDataList<Guid>(dataListName, true);

            var items = await dataList.GetAll(fieldName, value, TimeSpan.Zero); 
            return items.ToArray();
        }

        public Task<IDictionary<string, object>> GetFirstOneByFieldValue(string dataStoreName, string dataListName, string fieldName, string value)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Returns the list's column definitions as a new array, in the order the list gives them.
        /// </summary>
        public async Task<IColumnDefinition[]> GetColumnDefinitions(string dataStoreName, string dataListName)
        {
            var dataList = await _dataStore.GetDataList<Guid>(dataListName, true);
            return dataList.Columns.ToArray();          
        }

        /// <summary>
        /// The key supplies both the list name and the item ID; the result is whatever ReadItem
        /// returns for that ID.
        /// </summary>
        public async Task<IDictionary<string, object>> GetDataList(DataListItemKey key)
        {
            var dataList = await _dataStore.GetDataList<Guid>(key.DataListName, true);
            return await dataList.ReadItem(key.ID);
        }

       
        /// <summary>
        /// Returns every row of the named list with no filtering.
        /// </summary>
        public async Task<IDictionary<string, object>[]> GetDataList(string dataStoreName, string dataListName)
        {
            var dataList = await _dataStore.GetDataList<Guid>(dataListName, true);
            var items = await dataList.GetAll();
            return items.ToArray();
        }
        
        /// <summary>
        /// The filter is passed to the list unchanged, so any filtering logic lives in the list's
        /// GetAll(filter).
        /// </summary>
        public async Task<IDictionary<string, object>[]> GetDataList(string dataStoreName, string dataListName, DataListItemsFilter filter)
        {
            var dataList = await _dataStore.GetDataList<Guid>(dataListName, true);
            var items = await dataList.GetAll(filter);
            return items.ToArray();
        }
       

        /// <summary>
        /// The list name "TestList" is fixed here, so a test that uses this method must seed its
        /// rows under that name.
        /// </summary>
        public async Task<IDictionary<string, object>[]> GetDataListByQuery(string dataStoreName, string query)
        {
            //test fake ignores the query 

            var dataList = await _dataStore.GetDataList<Guid>("TestList", true);
            var items = await dataList.GetAll();
            return items.ToArray();
        }

        public Task<IDictionary<string, object>[]> GetDataListItemsByFriendlyID(string dataStoreName, string dataListName, string friendlyID, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// Two separate checks can throw a plain Exception: no foreign-key column with the given
        /// name on the list, or a null result from the column's GetAll. The foreign-key column
        /// reads the referenced rows from the same store this class holds, so the referenced list
        /// must also be seeded there.
        /// </summary>
        public async Task<IDictionary<string, object>[]> GetQuickViewReferencedItems(string dataListName, string foreignKeyColumnName, string dataStoreName)
        {
            var dataList = await _dataStore.GetDataList<Guid>(dataListName, true);
            var foreignKeyColumn = dataList.GetFirstOrDefaultColumn<IForeignKeyColumnDefinition>(foreignKeyColumnName);
            if (foreignKeyColumn == null)
            {
                throw new Exception($"Foreign Key Column {foreignKeyColumnName} not found in DataList {dataListName} in Data Store {dataStoreName} ");
            }
            var quickViewReferencedItems = await foreignKeyColumn.GetAll<Guid>(_dataStore);
            if (quickViewReferencedItems == null)
            {
                throw new Exception($"Referenced items not found for {dataStoreName}.{dataListName}.{foreignKeyColumnName} (null)");
            }
            return quickViewReferencedItems.ToArray();
        }

        /// <summary>
        /// Ignores the query and returns the row count of "TestList", converted to TScalar with
        /// Convert.ChangeType. For example, 3 rows with TScalar as long gives 3L. A TScalar that
        /// int cannot be converted to makes ChangeType throw.
        /// </summary>
        public async Task<TScalar> GetScalarAsync<TScalar>(string dataStoreName, string query)
        {
            var dataList = await _dataStore.GetDataList<Guid>("TestList", true);
            var items = await dataList.GetAll();
            return (TScalar)Convert.ChangeType(items.Count(), typeof(TScalar));
        }

        public Task<TScalar?> GetScalarNullable<TScalar>(string dataStoreName, string query, bool shouldReturnNullIfException = false) where TScalar : struct
        {
            throw new NotSupportedException();
        }


        public Task<IEnumerable<TModel>> GetDataListItems<TModel>(string dataStoreName, string dataListName)
        {
            throw new NotSupportedException();
        }


        public Task<TModel> GetDataListItem<TModel>(DataListItemKey key)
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

        public Task<TScalar> GetScalar<TScalar>(string dataStoreName, string query, string valueFormat = null, string replaceNullWithText = null)
        {
            return GetScalarAsync<TScalar>(dataStoreName, query);
        }

        public Task<IDictionary<string, object>[]> ExecuteStoredProcedure(string dataStoreName, string storedProcedureName, IDictionary<string, object> storedProcedureParameters, CancellationToken cancellationToken = default)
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

        public Task<TResult> ExecuteStoredProcedure<TResult>(string dataStoreName, string storedProcedureName, IDictionary<string, object> storedProcedureParameters, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException();
        }

        public Task<(IDictionary<string, object>[] dataset, IDictionary<string, object> outputParameters)> ExecuteStoredProcedureWithOutputParameters(string dataStoreName, string storedProcedureName, IDictionary<string, object> storedProcedureInputParameters, IEnumerable<string> storedProcedureOuputParameters, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException();
        }


        public Task<IEnumerable<ColumnInformation>> GetStoredProcedureColumnInformationsWithDefaults(string dataStoreName, string storedProcedureName, IDictionary<string, object> defaults)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Defined-list entries are rows of the list "DefinedList", matched on their
        /// "DefinedListType" field through GetByFieldValue.
        /// </summary>
        public async Task<IDictionary<string, object>[]> GetDefinedListItems(string dataStoreName, string definedListType)
        {
            return await GetByFieldValue(dataStoreName, "DefinedList", "DefinedListType", definedListType);
        }

        public async Task<IDictionary<string, object>> GetDefinedListItem(string dataStoreName, string definedListType, string definedListValue)
        {
            var items = await GetDefinedListItems(dataStoreName, definedListType);
            // Compares the "DefinedListValue" text and returns the first match, or null if no row
            // matches. A row whose value is null gives a null string, so it never matches a
            // non-null definedListValue.
            return items.FirstOrDefault(item => item["DefinedListValue"]?.ToString() == definedListValue);
        }


        public Task<TModel[]> GetDataListItems<TModel>(string dataStoreName, string dataListName, DataListItemsFilter filter)
        {
            throw new NotSupportedException();
        }
    }
}
