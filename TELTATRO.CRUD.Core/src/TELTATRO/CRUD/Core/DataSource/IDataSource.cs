using TELTATRO.Data.Core.QueryParameters;

namespace TELTATRO.CRUD.Core.DataSource
{
    /// <summary>
    /// The rows of one table (or list) of a database, read and written by identifier. The identifier
    /// column is the one whose simplified name is "_id".
    /// </summary>
    public interface IDataSource<TIdentifier> : IColumnOperations
    {
        bool CanCreateColumns { get; }
        bool IsFriendlyIDRequired { get; }

        Task<IEnumerable<IDictionary<string, object>>> GetAll(int? offset = null, int? limit = null, string orderByColumn = "_id", bool useDescendingOrder = false);
        Task<IEnumerable<IDictionary<string, object>>> GetAll(string fieldName, object fieldValue);
        Task<int> GetCount();
        Task<int> GetCount(DataListItemsFilter dataListItemsFilter);
        Task<IDictionary<string, object>?> GetFirstBy(string fieldName, object fieldValue);
        Task<IEnumerable<IDictionary<string, object>>> GetWithFilter(DataListItemsFilter dataListItemsFilter, int offset, int limit, string orderByColumn = "_id", bool useDescendingOrder = false);
        Task<IEnumerable<IDictionary<string, object>>> GetWithFilter(DataListItemsFilter dataListItemsFilter, string[] selectColumns = null);
        Task<IEnumerable<IDictionary<string, object>>> GetUnionAllWithFilter(DataListItemsFilter[] dataListItemsFilters, string[] selectColumns = null);
        Task<IDictionary<string, object>?> Read(TIdentifier id);
        Task<TIdentifier> Create(IDictionary<string, object> newItem);
        Task<TIdentifier[]> BulkCreate(IEnumerable<IDictionary<string, object>> newItems);
        Task Update(TIdentifier id, IDictionary<string, object> updatedItem);
        Task Delete(TIdentifier id);
        Task Delete(string itemsQuery);
    }
}
