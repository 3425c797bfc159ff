using TELTATRO.CRUD.Core.Columns;
using TELTATRO.Data.Core.QueryParameters;

namespace TELTATRO.CRUD.Core
{
    /// <summary>
    /// A named list of rows in a data store, with the column definitions its reader may see.
    /// </summary>
    public interface IDataList<TIdentifier>
    {
        string Name { get; }
        IEnumerable<IColumnDefinition> Columns { get; }

        Task<IEnumerable<IDictionary<string, object>>> GetAll();
        Task<IEnumerable<IDictionary<string, object>>> GetAll(DataListItemsFilter filter);
        Task<IEnumerable<IDictionary<string, object>>> GetAll(string fieldName, object fieldValue, TimeSpan? cacheDuration = null);
        Task<IDictionary<string, object>?> GetFirstBy(string fieldName, object fieldValue);
        Task<IDictionary<string, object>?> ReadItem(TIdentifier id);
        TColumn? GetFirstOrDefaultColumn<TColumn>(string columnName) where TColumn : IColumnDefinition;
        Task<TIdentifier> UpsertItem(TIdentifier id, IDictionary<string, object> item);
        Task DeleteItem(TIdentifier id);
        Task DeleteItems(string itemsQuery);
    }
}
