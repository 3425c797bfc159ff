/*
 * Inserts items into a change log and returns their new identifiers.
 */
namespace TELTATRO.CRUD.Core
{
    public interface IChangeLogDataList<TIdentifier>
    {
        Task<TIdentifier[]> CreateItems(IEnumerable<IDictionary<string, object>> newItems);
    }
}
