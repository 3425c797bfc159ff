/*
 * Implements the data-list write interface with methods that only return a completed task and
 * discard their arguments. Deletes, updates and upserts therefore succeed without changing any
 * stored data.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TELTATRO.CRUD.DataAccess;

namespace TELTATRO.CRUD.UI.Components.Configuration;

internal sealed class NotConfiguredDataListWrite : IDataListWrite
{
    public Task Delete(DataListItemKey key)
        => Task.CompletedTask;

    public Task DeleteByQuery(string dataListName, string dataStoreName, string query)
        => Task.CompletedTask;

    public Task Update(DataListItemKey key, IDictionary<string, object> record)
        => Task.CompletedTask;

    public Task Upsert(DataListItemKey key, IDictionary<string, object> record)
        => Task.CompletedTask;

    public Task Update<TModel>(DataListItemKey key, TModel record)
        => Task.CompletedTask;

    public Task Upsert<TModel>(DataListItemKey key, TModel record)
        => Task.CompletedTask;
}
