// Stand-in for TELTATRO.Common.Tenancy of the maker's TELTATRO.Common library, written from its
// callers in 007 (DataStoreRepository, IDataStore, IDataStoreFactory): tenants held in memory.
namespace TELTATRO.Common.Tenancy
{
    public class DataStoreConfiguration
    {
        public string Name { get; set; } = "";
    }

    public class Tenant
    {
        public string Code { get; set; } = "";
        public IDictionary<string, DataStoreConfiguration> DataStoreConfigurations { get; set; } = new Dictionary<string, DataStoreConfiguration>();
    }

    public interface ITenantCatalog
    {
        IDictionary<string, Tenant> AllTenants { get; }
        Task<DataStoreConfiguration> GetDataStoreConfiguration(string dataStoreName);
        Task<Tenant[]> GetTenantsByTenantCodeRule(string tenantCodeRule);
    }

    /// <summary>
    /// Tenants keyed by name. A code rule is a tenant code in which '*' matches any run of characters.
    /// </summary>
    public class TenantCatalog : ITenantCatalog
    {
        public TenantCatalog(IDictionary<string, Tenant> tenants) => AllTenants = tenants;

        public IDictionary<string, Tenant> AllTenants { get; }

        public Task<DataStoreConfiguration> GetDataStoreConfiguration(string dataStoreName) =>
            Task.FromResult(AllTenants.Values.Select(t => t.DataStoreConfigurations.TryGetValue(dataStoreName, out var c) ? c : null)
                .FirstOrDefault(c => c != null) ?? throw new KeyNotFoundException($"No tenant has data store '{dataStoreName}'"));

        public Task<Tenant[]> GetTenantsByTenantCodeRule(string tenantCodeRule)
        {
            var pattern = "^" + string.Join(".*", tenantCodeRule.Split('*').Select(System.Text.RegularExpressions.Regex.Escape)) + "$";
            return Task.FromResult(AllTenants.Values
                .Where(t => System.Text.RegularExpressions.Regex.IsMatch(t.Code ?? "", pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                .ToArray());
        }
    }
}
