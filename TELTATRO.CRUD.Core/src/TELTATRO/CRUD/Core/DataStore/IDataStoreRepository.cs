namespace TELTATRO.CRUD.Core.DataStore;

public interface IDataStoreRepository
{
    /// <summary>
    /// Keyed by data store name, giving direct lookup without the async retrieval methods.
    /// </summary>
    IDictionary<string, IDataStore> AllDataStores { get; }

    /// <summary>
    /// Retrieves a <see cref="IDataStore"/> deployment for the dataStoreName
    /// dataStoreName is the name of the Data Store being requested.
    ///
    /// if dataStoreName is null, an attempt will be made to get the Settings from
    /// a deployment for the given tenant.  if dataStoreName has a value, the specified
    /// data source is retrieved.
    /// </summary>
    Task<IDataStore> GetDataStore(string dataStoreName);

    /// <summary>
    /// Retrieve an enumerable collection of <see cref="IDataStore"/> objects
    /// for all the deployments of the currently configured tenant
    /// </summary>
    Task<IDataStore[]> GetAllDataStores();
}
