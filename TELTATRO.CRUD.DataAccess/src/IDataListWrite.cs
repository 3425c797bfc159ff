/*
 * Declares asynchronous deletes, updates and upserts of list items addressed by DataListItemKey.
 * Update and Upsert each accept either a string-keyed dictionary or a typed TModel.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TELTATRO.CRUD.DataAccess
{
    public interface IDataListWrite
    {
        Task Delete(DataListItemKey key);
        /// <summary>
        /// Takes the list name before the store name, the reverse of DataListItemKey's order.
        /// </summary>
        Task DeleteByQuery(string dataListName, string dataStoreName, string query);
        Task Update(DataListItemKey key, IDictionary<string, object> record);
        Task Upsert(DataListItemKey key, IDictionary<string, object> record);
        Task Update<TModel>(DataListItemKey key, TModel record);
        Task Upsert<TModel>(DataListItemKey key, TModel record);
    }
}
