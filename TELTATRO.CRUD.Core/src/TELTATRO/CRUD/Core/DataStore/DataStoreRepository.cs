/*
 * Builds IDataStore instances through a factory from the data store configurations of the tenants
 * in the catalog. The constructor fills AllDataStores up front, keyed by data store name.
 * GetDataStore and GetAllDataStores do not read that dictionary: they query the catalog and create
 * new instances on each call.
 */
using TELTATRO.Common.Tenancy;

namespace TELTATRO.CRUD.Core.DataStore
{
    public class DataStoreRepository : IDataStoreRepository
    {
        private readonly IDataStoreFactory _dataStoreFactory;
        private readonly ITenantCatalog _tenantCatalog;
        public IDictionary<string, IDataStore> AllDataStores { get; }

        public DataStoreRepository(ITenantCatalog tenantCatalog, IDataStoreFactory dataStoreFactory)
        {
            _tenantCatalog = tenantCatalog;
            _dataStoreFactory = dataStoreFactory;
            AllDataStores = new Dictionary<string, IDataStore>();

            foreach (var tenantPair in tenantCatalog.AllTenants)
            {
                PopulateAllDataStores(tenantPair.Value);
            }
        }

        private void PopulateAllDataStores(Tenant tenant)
        {
            if (tenant == null) return;

            foreach (var dbName in tenant.DataStoreConfigurations.Keys)
            {
                var ds = tenant.DataStoreConfigurations[dbName];

                // When several tenants configure the same data store name, only the first tenant
                // enumerated keeps its entry, and later ones are skipped instead of making Add
                // throw.
                if (!AllDataStores.ContainsKey(dbName))
                {
                    string? instance = tenant.Code?.Trim();

                    AllDataStores.Add(dbName, _dataStoreFactory.Create(ds, dbName, instance));
                }
            }
        }

        public async Task<IDataStore> GetDataStore(string dataStoreName)
        {
            DataStoreConfiguration dsConfig = await _tenantCatalog.GetDataStoreConfiguration(dataStoreName);
            
            // Takes the first tenant whose configurations contain the name, and First throws if
            // none does; that tenant's catalog key is passed as the instance.
            var tenant = _tenantCatalog.AllTenants.First(q =>
                q.Value.DataStoreConfigurations.ContainsKey(dataStoreName));

            return _dataStoreFactory.Create(dsConfig, dataStoreName, tenant.Key);
        }

        public async Task<IDataStore[]> GetAllDataStores()
        {
            //gets all tenants that match "*", that include everything.
            Tenant[] allTenants = await _tenantCatalog.GetTenantsByTenantCodeRule("*");

            var dataStores = new List<IDataStore>();
            
            // Nothing is de-duplicated here, so a name configured by several tenants yields one
            // store per tenant, each named from its configuration's Name.
            foreach (var t in allTenants)
            {
                foreach (var ds in t.DataStoreConfigurations)
                {
                    dataStores.Add(_dataStoreFactory.Create(ds.Value, ds.Value.Name, t.Code));
                }
            }
            
            return dataStores.ToArray();
        }
    }
}
