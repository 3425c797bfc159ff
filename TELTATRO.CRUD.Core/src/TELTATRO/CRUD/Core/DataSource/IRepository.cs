namespace TELTATRO.CRUD.Core.DataSource
{
    /// <summary>
    /// Reads and writes single rows by identifier; the identifier column is the one whose
    /// simplified name is "_id".
    /// </summary>
    public interface IRepository<TIdentifier>
    {
        Task<IDictionary<string, object>?> Read(TIdentifier id);
        Task<TIdentifier> Create(IDictionary<string, object> newItem);
        Task Update(TIdentifier id, IDictionary<string, object> updatedItem);
        Task Delete(TIdentifier id);
    }
}
