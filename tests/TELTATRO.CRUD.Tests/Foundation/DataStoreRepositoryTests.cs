/*
 * Checks that DataStoreRepository gathers the data stores configured under every tenant of a
 * TenantCatalog into one map keyed by store name, building each store through the given
 * IDataStoreFactory. NamedStore and Factory only keep the name and tenant code they are created
 * with, so the test can see which tenant each store came from.
 */
using TELTATRO.Common.Tenancy;
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.DataStore;
using Xunit;

namespace TELTATRO.CRUD.Tests.Foundation;

public class DataStoreRepositoryTests
{
    private sealed class NamedStore(string name, string tenantCode) : IDataStore
    {
        public string Name => name;
        public string TenantCode => tenantCode;
        public Task<IEnumerable<string>> GetDataListNames() => throw new NotSupportedException();
        public Task<IDataList<T>> GetDataList<T>(string dataListName, bool createIfNotExist = false) => throw new NotSupportedException();
        public Task<IDataList<T>> GetDataList<T>(string dataListName, bool createIfNotExist, int accessLevel) => throw new NotSupportedException();
        public Task<bool> CreateChangeLogTableIfNotExist() => throw new NotSupportedException();
    }

    private sealed class Factory : IDataStoreFactory
    {
        public IDataStore Create(DataStoreConfiguration dataStore, string name, string tenantCode) => new NamedStore(name, tenantCode);
    }

    private static Tenant Tenant(string code, params string[] stores) => new()
    {
        Code = code,
        DataStoreConfigurations = stores.ToDictionary(s => s, s => new DataStoreConfiguration { Name = s }),
    };

    [Fact]
    public async Task Data_stores_are_found_by_name_across_tenants()
    {
        // Both tenants configure a store named sales. The test expects the first tenant's entry to
        // win, the keys in first-seen order and the tenant code trimmed of spaces.
        var catalog = new TenantCatalog(new Dictionary<string, Tenant>
        {
            ["acme"] = Tenant(" ACME ", "sales", "hr"),
            ["globex"] = Tenant("GLOBEX", "sales", "ops"),
        });
        var repository = new DataStoreRepository(catalog, new Factory());

        Assert.Equal(new[] { "sales", "hr", "ops" }, repository.AllDataStores.Keys);
        Assert.Equal("ACME", repository.AllDataStores["sales"].TenantCode);
        Assert.Equal("GLOBEX", repository.AllDataStores["ops"].TenantCode);

        // GetDataStore reports the catalog key (globex) as TenantCode, not the tenant's Code
        // (GLOBEX), and an unknown name throws.
        var ops = await repository.GetDataStore("ops");
        Assert.Equal(("ops", "globex"), (ops.Name, ops.TenantCode));
        await Assert.ThrowsAnyAsync<Exception>(() => repository.GetDataStore("missing"));

        // There are four stores but only three names, because sales is counted once for each
        // tenant that configures it.
        Assert.Equal(4, (await repository.GetAllDataStores()).Length);
    }
}
