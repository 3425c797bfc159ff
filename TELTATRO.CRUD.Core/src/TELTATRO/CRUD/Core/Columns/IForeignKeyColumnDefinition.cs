/*
 * Adds the referenced list name and lookup methods that return _id, FriendlyID and FriendlyName
 * rows.
 */
using TELTATRO.CRUD.Core.DataStore;

namespace TELTATRO.CRUD.Core.Columns
{
    public interface IForeignKeyColumnDefinition : IColumnDefinition
    {
        string ReferencedDataListName { get; }
        
        Task<IEnumerable<IDictionary<string, object>>> GetAll(IDataStore dataStore);
        Task<IEnumerable<IDictionary<string, object>>> GetAll<TIdentifier>(IDataStore dataStore);
    }
}
