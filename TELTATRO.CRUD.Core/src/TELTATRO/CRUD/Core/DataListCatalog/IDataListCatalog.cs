namespace TELTATRO.CRUD.Core.DataListCatalog
{
    /// <summary>
    /// The older form of a data store: the data lists of one database for one tenant.
    /// </summary>
    public interface IDataListCatalog
    {
        string Name { get; }
        string TenantCode { get; }

        Task<IEnumerable<string>> GetDataListNames();
        Task<IDataList<TIdentifier>> GetDataList<TIdentifier>(string dataListName, bool createIfNotExist = false);
    }
}
