/*
 * Applies delete, update and upsert requests to an InMemoryDataStore on behalf of tests. Delete,
 * DeleteByQuery and Update fetch the list with false as GetDataList's second argument, while
 * Upsert passes true. DeleteByQuery takes one of two paths, chosen by whether a
 * DataGridFilterProvider was supplied. Writes of typed models throw NotSupportedException.
 */
using TELTATRO.CRUD.DataAccess;
using TELTATRO.CRUD.InfrastructureForTests.WithGuidID;
using TELTATRO.Data.Core.Dictionaries;

namespace TELTATRO.CRUD.InfrastructureForTests.Fakes
{

    public class FakeDataListWrite : IDataListWrite
    {
        /// <summary>
        /// May be null. It decides how DeleteByQuery picks the rows to delete.
        /// </summary>
        private readonly DataGridFilterProvider _dataGridFilterProvider;
        private readonly InMemoryDataStore _dataStore;

        public FakeDataListWrite(InMemoryDataStore dataStore, DataGridFilterProvider dataGridFilterProvider)
        {
            _dataStore = dataStore;
            _dataGridFilterProvider = dataGridFilterProvider;
        }
        public async Task Delete(DataListItemKey key)
        {
            var dataList = await _dataStore.GetDataList<Guid>(key.DataListName, false);
            await dataList.DeleteItem(key.ID);
        }

        /// <summary>
        /// With no provider, the query text is handed to DeleteItems. With a provider, the query is
        /// ignored and only the row whose "FriendlyID" equals the provider's FriendlyID is deleted,
        /// by its ID.
        /// </summary>
        public async Task DeleteByQuery(string dataListName, string dataStoreName, string query)
        {
            var dataList = await _dataStore.GetDataList<Guid>(dataListName, false);
            if (_dataGridFilterProvider == null)
            {
                await dataList.DeleteItems(query);
            }
            else
            {
                var record = await dataList.GetFirstBy("FriendlyID", _dataGridFilterProvider.FriendlyID);
                // The row's "_id" text must be a valid Guid; Guid.Parse throws FormatException
                // otherwise.
                var id = Guid.Parse(record.GetSafeStringValue("_id"));
                await dataList.DeleteItem(id);
            }
        }

        /// <summary>
        /// Writes through UpsertItem, the same call Upsert makes. It differs only in fetching the
        /// list with false instead of true.
        /// </summary>
        public async Task Update(DataListItemKey key, IDictionary<string, object> record)
        {
            var dataList = await _dataStore.GetDataList<Guid>(key.DataListName, false);
            await dataList.UpsertItem(key.ID, record);
        }

        public async Task Upsert(DataListItemKey key, IDictionary<string, object> record)
        {
            var dataList = await _dataStore.GetDataList<Guid>(key.DataListName, true);
            await dataList.UpsertItem(key.ID, record);
        }

        public Task Update<TModel>(DataListItemKey key, TModel record)
        {
            throw new NotSupportedException();
        }

        public Task Upsert<TModel>(DataListItemKey key, TModel record)
        {
            throw new NotSupportedException();
        }
    }
}
