/*
 * Applies test writes to an InMemoryDataStore, opening each list by name with Guid keys. String
 * ids go through Guid.Parse, so a non-Guid id throws FormatException, and the data store name is
 * ignored. Deletes by query take a different path when a filter provider is present, and the
 * typed-model overloads throw NotSupportedException.
 */
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.DataAccess;
using TELTATRO.Data.Core.Dictionaries;
using TELTATRO.CRUD.InfrastructureForTests.WithGuidID;

namespace TELTATRO.CRUD.InfrastructureForTests.Fakes;

public class FakeDataListWrite : IDataListWrite
{
    /// <summary>
    /// When set, this provider's FriendlyID decides which row DeleteByQuery removes, and the query
    /// text is not used.
    /// </summary>
    private readonly DataGridFilterProvider _dataGridFilterProvider;
    private readonly InMemoryDataStore _dataStore;

    public FakeDataListWrite(InMemoryDataStore dataStore, DataGridFilterProvider dataGridFilterProvider)
    {
        _dataStore = dataStore;
        _dataGridFilterProvider = dataGridFilterProvider;
    }

    public async Task Delete(string dataListName, string id, string dataStoreName)
    {
        var dataStore = await _dataStore.GetDataList<Guid>(dataListName);

        await dataStore.DeleteItem(Guid.Parse(id));
    }

    public async Task DeleteByQuery(string dataListName, string dataStoreName, string query)
    {
        var dataStore = await _dataStore.GetDataList<Guid>(dataListName);

        if (_dataGridFilterProvider is not null)
        {
            // Only the first row whose FriendlyID equals the provider's value is found; it is then
            // deleted by the Guid read from its _id field.
            var record = await dataStore.GetFirstBy("FriendlyID", _dataGridFilterProvider.FriendlyID);

            var id = Guid.Parse(SafeDictionaryValues.GetSafeStringValue(record, "_id"));

            await dataStore.DeleteItem(id);
        }
        else
        {
            // Without a provider, the list deletes the rows matching the query text itself.
            await dataStore.DeleteItems(query);
        }
    }

    public async Task Update(string id, string dataStoreName, string dataListName,
        IDictionary<string, object> record)
    {
        var dataStore = await _dataStore.GetDataList<Guid>(dataListName);

        // Update writes through UpsertItem just like Upsert does; the only difference is that
        // Upsert passes true when opening the list.
        await dataStore.UpsertItem(Guid.Parse(id), record);
    }

    public async Task Upsert(string dataListName, string id, string dataStoreName,
        IDictionary<string, object> record)
    {
        var dataStore = await _dataStore.GetDataList<Guid>(dataListName, true);

        await dataStore.UpsertItem(Guid.Parse(id), record);
    }

    public Task Update<TModel>(string id, string dataStoreName, string dataListName, TModel record)
    {
        throw new NotSupportedException();
    }

    public Task Upsert<TModel>(string dataListName, string id, string dataStoreName, TModel record)
    {
        throw new NotSupportedException();
    }

    public Task Update<TModel>(Guid id, string dataStoreName, string dataListName, TModel record)
    {
        throw new NotSupportedException();
    }
}
