using TELTATRO.CRUD.Core.Columns;

namespace TELTATRO.CRUD.Core
{
    /// <summary>
    /// A named list of rows in a data store, with its column definitions.
    /// </summary>
    public interface IDataList<TIdentifier>
    {
        string Name { get; }
        IEnumerable<IColumnDefinition> Columns { get; }

        Task<IEnumerable<IDictionary<string, object>>> GetAll();
    }
}
