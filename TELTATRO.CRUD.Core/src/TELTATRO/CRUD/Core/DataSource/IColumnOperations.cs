/*
 * Reads and adds column definitions on a data source, asynchronously.
 */
using TELTATRO.CRUD.Core.Columns;

namespace TELTATRO.CRUD.Core.DataSource
{
    public interface IColumnOperations
    {
        Task<IEnumerable<IColumnDefinition>> GetColumns();

        Task AddColumns(IEnumerable<IColumnDefinition> columnDefinitions);
    }
}
