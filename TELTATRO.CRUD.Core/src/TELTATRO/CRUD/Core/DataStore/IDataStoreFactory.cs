/*
 * Builds a data store from its configuration, giving it a name and tenant code.
 */
using TELTATRO.Common.Tenancy;

namespace TELTATRO.CRUD.Core.DataStore;

public interface IDataStoreFactory
{
    IDataStore Create(DataStoreConfiguration dataStore, string name, string tenantCode);
}
