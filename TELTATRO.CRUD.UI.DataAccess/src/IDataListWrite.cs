/*
 * Write contract for the write service: delete by identifier or by query, update, and upsert, each
 * in an untyped dictionary form and a typed model form.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TELTATRO.CRUD.UI.DataAccess
{
    public interface IDataListWrite
    {
        /// <summary>
        /// The positional order of dataListName, id and dataStoreName differs between methods, so
        /// arguments to each method must follow that method's own order.
        /// </summary>
        Task Delete(string dataListName, string id, string dataStoreName);

        Task DeleteByQuery(string dataListName, string dataStoreName, string query);

        Task Update(string id, string dataStoreName, string dataListName, IDictionary<string, object> record);

        Task Upsert(string dataListName, string id, string dataStoreName, IDictionary<string, object> record);

        Task Update<TModel>(string id, string dataStoreName, string dataListName, TModel record);

        Task Upsert<TModel>(string dataListName, string id, string dataStoreName, TModel record);
    }
}
