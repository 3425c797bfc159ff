/*
 * Read contract for the query service: lookups by field value, by identifier, by filter or by raw
 * query, plus column definitions and scalar results. Untyped methods return records as
 * dictionaries keyed by string, and the generic overloads return the same data mapped to a model
 * type.
 */
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.Data.Core.QueryParameters;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TELTATRO.CRUD.UI.DataAccess
{
    public interface IDataListQuery
    {
        /// <summary>
        /// Returns every match as an array, while the next method returns only the first match.
        /// </summary>
        Task<IDictionary<string, object>[]> GetByFieldValue(string dataStoreName, string dataListName, string fieldName, string value);
        Task<IDictionary<string, object>> GetFirstOneByFieldValue(string dataStoreName, string dataListName, string fieldName, string value);

        Task<IColumnDefinition[]> GetColumnDefinitions(string dataStoreName, string dataListName);

        /// <summary>
        /// The identifier type is generic so that stores with non-string keys can pass their key
        /// without converting it.
        /// </summary>
        Task<IDictionary<string, object>> GetDataList<TDataListIdentifierType>(string dataStoreName, string dataListName, TDataListIdentifierType id);

        Task<IDictionary<string, object>[]> GetDataList(string dataStoreName, string dataListName);

        Task<IDictionary<string, object>[]> GetDataList(string dataStoreName, string dataListName, DataListItemsFilter filter);

        /// <summary>
        /// The query string is passed as it stands, with no list name, so its meaning depends on
        /// the target store.
        /// </summary>
        Task<IDictionary<string, object>[]> GetDataListByQuery(string dataStoreName, string query);

        /// <summary>
        /// Here dataStoreName is the last argument, unlike the other methods, so positional calls
        /// must follow this order.
        /// </summary>
        Task<IDictionary<string, object>[]> GetQuickViewReferencedItems(string dataListName, string foreignKeyColumnName, string dataStoreName);

        /// <summary>
        /// The scalar type is chosen by the caller and has to match what the query returns.
        /// </summary>
        Task<TScalar> GetScalarAsync<TScalar>(string dataStoreName, string query);

        Task<IEnumerable<TModel>> GetDataListItems<TModel>(string dataStoreName, string dataListName);
        Task<TModel> GetDataListItem<TModel, TDataListIdentifierType>(string dataStoreName, string dataListName, TDataListIdentifierType id);
        Task<IEnumerable<TModel>> GetByFieldValue<TModel>(string dataStoreName, string dataListName, string fieldName, string value);
        Task<TModel> GetFirstOneByFieldValue<TModel>(string dataStoreName, string dataListName, string fieldName, string value);
    }
}
