/*
 * Builds and caches in-memory, Guid-keyed data lists for tests, so code written against IDataStore
 * can run without a database. Each list is backed either by a data source supplied to a
 * constructor or by a seed class found by reflection, which provides static Columns and Items
 * fields. GetDataList builds a list on its first request, awaits its column setup, attaches
 * workflow triggers and caches it. Later requests for the same name return the cached instance.
 * Only the seeder-name constructor enables reflective seeding from a named class and assembly.
 */
using TELTATRO.Common.Logging;
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.Core.DataSource;
using TELTATRO.CRUD.Core.DataStore;
using TELTATRO.CRUD.Core.ExceptionParser;
using TELTATRO.CRUD.InfrastructureCommon.ExceptionParser;
using TELTATRO.Messaging.Core.Workflow.Trigger;
using System.Security.Claims;

namespace TELTATRO.CRUD.InfrastructureForTests.WithGuidID
{
  public class InMemoryDataStore : IDataStore
  {
    private readonly IErrorLogger _errorLogger;
    /// <summary>
    /// Also returned as Name; when null or empty, GetDataList treats the list name itself as the
    /// full type name of the seed class.
    /// </summary>
    private readonly string _seederClassName;
    private readonly string _seederAssemblyName;
    /// <summary>
    /// Registered on every list this store builds, together with the triggers the global catalog
    /// holds for that list name.
    /// </summary>
    private readonly DataListWorkflowTriggerBase[] _workflowTriggers;
    public string Name
    {
      get => this._seederClassName;
    }
    public string TenantCode
    {
      get => "TENANT_CODE";
    }

    /// <summary>
    /// Lists already built, keyed by name; GetDataList fills it on first request and returns from
    /// it afterwards.
    /// </summary>
    private readonly IDictionary<string, DataList<Guid>> _dataListCatalog = new Dictionary<string, DataList<Guid>>();
    /// <summary>
    /// Keyed by each source's DataListName, so a later source with the same name replaces an
    /// earlier one.
    /// </summary>
    private readonly IDictionary<string, InMemoryDataSource<Guid>> _dataSources = new Dictionary<string, InMemoryDataSource<Guid>>();

    public InMemoryDataStore(IErrorLogger errorLogger, string seederClassName,
      string seederAssemblyName,
      DataListWorkflowTriggerBase[] workflowTriggers = null,
      ClaimsPrincipal userClaimsPrincipal = null)
    {
      this._dataListCatalog.Clear();
      this._errorLogger = errorLogger;
      this._seederClassName = seederClassName;
      this._seederAssemblyName = seederAssemblyName;
      this._workflowTriggers = workflowTriggers ?? new DataListWorkflowTriggerBase[0];
    }

    /// <summary>
    /// Leaves both seeder fields null, so any seed class lookup uses the bare list name as the type
    /// name.
    /// </summary>
    public InMemoryDataStore(IErrorLogger errorLogger, InMemoryDataSource<Guid> dataSource,
      DataListWorkflowTriggerBase[] workflowTriggers = null,
      ClaimsPrincipal userClaimsPrincipal = null)
    {
      this._dataListCatalog.Clear();
      this._workflowTriggers = workflowTriggers ?? new DataListWorkflowTriggerBase[0];  
      this._dataSources[dataSource.DataListName] = dataSource;
      this._errorLogger = errorLogger;
    }

    public InMemoryDataStore(IErrorLogger errorLogger, InMemoryDataSource<Guid>[] dataSources,
      DataListWorkflowTriggerBase[] workflowTriggers = null,
      ClaimsPrincipal userClaimsPrincipal = null)
    {
      this._dataListCatalog.Clear();
      this._workflowTriggers = workflowTriggers ?? Array.Empty<DataListWorkflowTriggerBase>();  
      this._errorLogger = errorLogger;
      foreach(var ds in dataSources)
      {  
        this._dataSources[ds.DataListName] = ds;
      }
    }


    /// <summary>
    /// Reports only lists already built through GetDataList, not seed classes that have not been
    /// requested yet.
    /// </summary>
    public async Task<IEnumerable<string>> GetDataListNames()
    {
      return await Task.FromResult(this._dataListCatalog.Keys.ToList());
    }

    public Task<IDataList<TIdentifier>> GetDataList<TIdentifier>(string dataListName, bool createIfNotExist = false)
    {
      // Uses access level 0.
      return GetDataList<TIdentifier>(dataListName, createIfNotExist, 0);
    }

    public async Task<IDataList<TIdentifier>> GetDataList<TIdentifier>(string dataListName, bool createIfNotExist,
      int accessLevel)
    {
      if (typeof(TIdentifier) != typeof(Guid))
        throw new Exception("Must use type of Guid for InMemory");

      if (string.IsNullOrEmpty(dataListName))
        throw new Exception(
          "Yeah, this is just a test class, but you'll still need to supply a data list name");

      // Returning the cached instance keeps rows shared across calls and keeps triggers from being
      // registered twice.
      if (this._dataListCatalog.ContainsKey(dataListName))
      {
        var existingList = this._dataListCatalog[dataListName];
        DataList<TIdentifier> correctlyTypedList = (DataList<TIdentifier>) Convert.ChangeType(existingList, typeof(DataList<TIdentifier>));
        return correctlyTypedList;
      }

      IEnumerable<ColumnSpecification> columns = null;
      IEnumerable<IDictionary<string, object>> seedData = null;
      // For example, seeder "Seeds.Demo", assembly "Tests" and list "Orders" give
      // "Seeds.Demo+Orders, Tests", which names the nested type Orders inside Seeds.Demo.
      var typeTitleFullyQualified = string.IsNullOrEmpty(this._seederClassName) ? dataListName : $"{this._seederClassName}+{dataListName}, {this._seederAssemblyName}";
      Type seedClass = Type.GetType(typeTitleFullyQualified);
      if (seedClass == null)
      {
        // Throws only when there is no seed class, no registered source and createIfNotExist is
        // false; with createIfNotExist true, the list is built with no columns and no rows.
        if (!createIfNotExist && !this._dataSources.ContainsKey(dataListName))
        {
          throw new NotImplementedException(
            $"{dataListName} not found and {"createIfNotExist"} not supported for {nameof(InMemoryDataStore)}");
        }
      }
      else
      {

        // Each value must be a public static field of the right type; a missing field or a
        // mismatched type leaves null, and null later becomes an empty collection.
        columns = seedClass.GetField("Columns")?.GetValue(null) as IEnumerable<ColumnSpecification>;
        seedData = seedClass.GetField("Items")?.GetValue(null) as IEnumerable<IDictionary<string, object>>;

      }

      var triggerCatalogInstance = WorkflowTriggerCatalog.Instance;
      
      var triggers = triggerCatalogInstance.GetWorkflowTriggersOf<DataListWorkflowTriggerBase>(dataListName)
        .ToList();
      // A registered source takes precedence, so any seed columns and items read above are ignored
      // in this branch.
      if(this._dataSources.TryGetValue(dataListName, out var dataSource))
      {
        var dataList = new DataList<Guid>(this._errorLogger, dataSource, new NullDbExceptionParser(),
          dataListName,
          this, accessLevel);
        // Columns are set up before triggers are registered and before the list is cached, so a
        // cached list is always complete.
        await dataList.AddColumns();
        // Union drops duplicates by default equality, so a trigger passed in and also found in the
        // catalog is registered once.
        foreach (var workflowTrigger in this._workflowTriggers.Union(triggers))
        {
          dataList.Register(workflowTrigger);
        }

        this._dataListCatalog[dataListName] = dataList;
        return (IDataList<TIdentifier>) dataList;
      }
      else
      {
        // Reached for a seed class, or for an unknown name with createIfNotExist true, in which
        // case both collections are empty.
        var dataSourceConfiguration = new InMemoryDataSourceConfiguration(
          columns ?? new List<ColumnSpecification>(),
          seedData ?? new List<IDictionary<string, object>>());

        var dataList = new DataList<Guid>(this._errorLogger, dataSourceConfiguration, new NullDbExceptionParser(), dataListName,
          this, accessLevel);
        await dataList.AddColumns();
        foreach (var workflowTrigger in this._workflowTriggers.Union(triggers))
        {
          dataList.Register(workflowTrigger);
        }

        this._dataListCatalog[dataListName] = dataList;
        return (IDataList<TIdentifier>) dataList;
      }
    }


    /// <summary>
    /// Reports success without creating anything, because in-memory lists keep no change log table.
    /// </summary>
    public Task<bool> CreateChangeLogTableIfNotExist()
    {
      return Task.FromResult(true);
    }
  }
}
