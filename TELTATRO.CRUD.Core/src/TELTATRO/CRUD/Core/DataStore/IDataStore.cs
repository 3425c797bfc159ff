/*
 * Describes a named store scoped to one tenant that lists its data lists, fetches them by name,
 * and can create a change-log table.
 */
using TELTATRO.Common.Tenancy;

namespace TELTATRO.CRUD.Core.DataStore;

public interface IDataStore
{
    string Name { get; }
    string TenantCode { get; }

    Task<IEnumerable<string>> GetDataListNames();
    /// <summary>
    /// Because createIfNotExist defaults to false, callers get only existing lists unless they opt
    /// in.
    /// </summary>
    Task<IDataList<TIdentifier>> GetDataList<TIdentifier>(string dataListName, bool createIfNotExist = false);
    Task<IDataList<TIdentifier>> GetDataList<TIdentifier>(string dataListName, bool createIfNotExist, int accessLevel);
    Task<bool> CreateChangeLogTableIfNotExist();
}
