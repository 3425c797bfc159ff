/*
 * Declares read operations against named data stores. Rows come back either as string-keyed
 * dictionaries or mapped to a caller-chosen TModel. Lookups work by composite key, field value,
 * filter, raw query text, friendly ID or defined-list type, alongside scalar queries, stored
 * procedure calls and column metadata. Most members take the data store name as their first
 * argument. Callers choose the untyped overload for loose rows or the generic overload for typed
 * models.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.Data.Core.DataSource;
using TELTATRO.Data.Core.QueryParameters;

namespace TELTATRO.CRUD.DataAccess
{
    public interface IDataListQuery
    {
        Task<IDictionary<string, object>[]> GetByFieldValue(string dataStoreName, string dataListName, string fieldName, string value);
        Task<IDictionary<string, object>> GetFirstOneByFieldValue(string dataStoreName, string dataListName, string fieldName, string value);
        Task<IColumnDefinition[]> GetColumnDefinitions(string dataStoreName, string dataListName);
        /// <summary>
        /// Takes one composite key and returns a single row, unlike the name-based overloads below,
        /// which return arrays.
        /// </summary>
        Task<IDictionary<string, object>> GetDataList(DataListItemKey key);
        Task<IDictionary<string, object>[]> GetDataList(string dataStoreName, string dataListName);
        Task<IDictionary<string, object>[]> GetDataList(string dataStoreName, string dataListName, DataListItemsFilter filter);
        /// <summary>
        /// With a filter, this overload returns an array; the unfiltered generic overload further
        /// down returns IEnumerable instead.
        /// </summary>
        Task<TModel[]> GetDataListItems<TModel>(string dataStoreName, string dataListName, DataListItemsFilter filter);
        Task<IDictionary<string, object>[]> GetDataListByQuery(string dataStoreName, string query);
        Task<TModel[]> GetDataListByQuery<TModel>(string dataStoreName, string query);
        /// <summary>
        /// This is one of four members here that accept a CancellationToken; it defaults to none,
        /// so callers may leave it out.
        /// </summary>
        Task<IDictionary<string, object>[]> GetDataListItemsByFriendlyID(string dataStoreName, string dataListName, string friendlyID, CancellationToken cancellationToken = default);
        /// <summary>
        /// The parameter order differs here: the data store name comes last. Because the arguments
        /// are all strings, swapping them positionally still compiles.
        /// </summary>
        Task<IDictionary<string, object>[]> GetQuickViewReferencedItems(string dataListName, string foreignKeyColumnName, string dataStoreName);
        Task<TScalar> GetScalar<TScalar>(string dataStoreName, string query, string? valueFormat = null, string? replaceNullWithText = null);
        /// <summary>
        /// The struct constraint makes the result a Nullable&lt;TScalar&gt;, so value types such as
        /// int can come back as null.
        /// </summary>
        Task<TScalar?> GetScalarNullable<TScalar>(string dataStoreName, string query, bool shouldReturnNullIfException = false) where TScalar : struct;
        /// <summary>
        /// Unlike the filtered overload, this returns an IEnumerable, so a caller that needs
        /// indexing or a count has to materialise it first.
        /// </summary>
        Task<IEnumerable<TModel>> GetDataListItems<TModel>(string dataStoreName, string dataListName);
        Task<TModel> GetDataListItem<TModel>(DataListItemKey key);
        Task<IDictionary<string, object>[]> GetDefinedListItems(string dataStoreName, string definedListType);
        Task<IDictionary<string, object>> GetDefinedListItem(string dataStoreName, string definedListType, string definedListValue);
        Task<IEnumerable<TModel>> GetByFieldValue<TModel>(string dataStoreName, string dataListName, string fieldName, string value);
        Task<TModel> GetFirstOneByFieldValue<TModel>(string dataStoreName, string dataListName, string fieldName, string value);
        Task<IDictionary<string, object>[]> ExecuteStoredProcedure(string dataStoreName, string storedProcedureName, IDictionary<string, object> storedProcedureParameters, CancellationToken cancellationToken = default);
        /// <summary>
        /// Output parameter names are passed separately from the inputs; the tuple pairs the result
        /// rows with a string-keyed dictionary of output values.
        /// </summary>
        Task<(IDictionary<string, object>[] dataset, IDictionary<string, object> outputParameters)> ExecuteStoredProcedureWithOutputParameters(string dataStoreName, string storedProcedureName, IDictionary<string, object> storedProcedureInputParameters, IEnumerable<string> storedProcedureOutputParameters, CancellationToken cancellationToken = default);
        Task<TResult> ExecuteStoredProcedure<TResult>(string dataStoreName, string storedProcedureName, IDictionary<string, object> storedProcedureParameters, CancellationToken cancellationToken = default);
        Task<IEnumerable<ColumnInformation>> GetStoredProcedureColumnInformations(string dataStoreName, string storedProcedureName);
        Task<IEnumerable<ColumnInformation>> GetStoredProcedureColumnInformationsWithDefaults(string dataStoreName, string storedProcedureName, IDictionary<string, object> defaults);
    }
}
