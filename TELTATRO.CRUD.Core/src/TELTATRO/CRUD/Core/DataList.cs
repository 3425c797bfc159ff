using System.Collections.Concurrent;
using TELTATRO.Common.Logging;
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.Core.DataSource;
using TELTATRO.CRUD.Core.DataStore;
using TELTATRO.CRUD.Core.Extensions;
using TELTATRO.CRUD.Core.ExceptionParser;
using TELTATRO.Data.Core.QueryParameters;
using TELTATRO.Messaging.Core.Workflow.Trigger;

namespace TELTATRO.CRUD.Core
{
    /// <summary>
    /// The list facade over a data source. Columns and the fields of the rows it returns are limited
    /// to those whose read level is within the list's access level; a database error on a write goes
    /// through the exception parser, which raises a readable exception.
    /// </summary>
    public class DataList<TIdentifier> : IDataList<TIdentifier>
    {
        private readonly IErrorLogger _errorLogger;
        private readonly IDataSource<TIdentifier> _dataSource;
        private readonly IDbExceptionParser _dbExceptionParser;
        private readonly List<DataListWorkflowTriggerBase> _workflowTriggers = new();
        private string[] _hiddenColumnNames = Array.Empty<string>();
        private readonly ConcurrentDictionary<(string, object), (DateTime At, IEnumerable<IDictionary<string, object>> Rows)> _cache = new();

        public string Name { get; }
        public IDataStore DataStore { get; }
        public int AccessLevel { get; }
        public IEnumerable<IColumnDefinition> Columns { get; private set; } = Array.Empty<IColumnDefinition>();

        public DataList(IErrorLogger errorLogger, IDataSource<TIdentifier> dataSource, IDbExceptionParser dbExceptionParser, string name, IDataStore dataStore, int accessLevel = 0)
        {
            _errorLogger = errorLogger;
            _dataSource = dataSource;
            _dbExceptionParser = dbExceptionParser;
            Name = name;
            DataStore = dataStore;
            AccessLevel = accessLevel;
        }

        /// <summary>
        /// Builds the data source named by the configuration: the generic type FullType of the assembly
        /// file Assembly, closed over TIdentifier and created with (configuration, errorLogger).
        /// </summary>
        public DataList(IErrorLogger errorLogger, IDataSourceConfiguration configuration, IDbExceptionParser dbExceptionParser, string name, IDataStore dataStore, int accessLevel = 0)
            : this(errorLogger, CreateDataSource(configuration, errorLogger), dbExceptionParser, name, dataStore, accessLevel)
        {
        }

        private static IDataSource<TIdentifier> CreateDataSource(IDataSourceConfiguration configuration, IErrorLogger errorLogger)
        {
            var type = System.Reflection.Assembly.LoadFrom(configuration.Assembly).GetType(configuration.FullType, throwOnError: true)!;
            return (IDataSource<TIdentifier>)Activator.CreateInstance(type.MakeGenericType(typeof(TIdentifier)), configuration, errorLogger)!;
        }

        /// <summary>Adds the given columns to the source, when given, and loads the source's columns.</summary>
        public async Task AddColumns(IEnumerable<IColumnDefinition>? columnDefinitions = null)
        {
            if (columnDefinitions != null) await _dataSource.AddColumns(columnDefinitions);
            var columns = ((await _dataSource.GetColumns()) ?? Enumerable.Empty<IColumnDefinition>()).ToList();
            Columns = columns.Where(c => c.RequiredAccessLevelForRead <= AccessLevel).ToList();
            _hiddenColumnNames = columns.Where(c => c.RequiredAccessLevelForRead > AccessLevel).Select(c => c.Name).ToArray();
        }

        public void Register(DataListWorkflowTriggerBase workflowTrigger) => _workflowTriggers.Add(workflowTrigger);

        public async Task<IEnumerable<IDictionary<string, object>>> GetAll() => Readable(await _dataSource.GetAll());

        public async Task<IEnumerable<IDictionary<string, object>>> GetAll(DataListItemsFilter filter) => Readable(await _dataSource.GetWithFilter(filter));

        /// <summary>With a cache duration above zero, a result read within that time is given again.</summary>
        public async Task<IEnumerable<IDictionary<string, object>>> GetAll(string fieldName, object fieldValue, TimeSpan? cacheDuration = null)
        {
            var key = (fieldName, fieldValue);
            if (cacheDuration > TimeSpan.Zero && _cache.TryGetValue(key, out var hit) && DateTime.UtcNow - hit.At < cacheDuration)
                return hit.Rows;

            var rows = Readable(await _dataSource.GetAll(fieldName, fieldValue));
            if (cacheDuration > TimeSpan.Zero) _cache[key] = (DateTime.UtcNow, rows);
            return rows;
        }

        public async Task<IDictionary<string, object>?> GetFirstBy(string fieldName, object fieldValue) => Readable(await _dataSource.GetFirstBy(fieldName, fieldValue));

        public async Task<IDictionary<string, object>?> ReadItem(TIdentifier id) => Readable(await _dataSource.Read(id));

        public TColumn? GetFirstOrDefaultColumn<TColumn>(string columnName) where TColumn : IColumnDefinition =>
            Columns.OfType<TColumn>().FirstOrDefault(c => c.Name == columnName || c.SimplifiedName == columnName);

        /// <summary>Updates the item with this id when it exists, else creates it under this id.</summary>
        public Task<TIdentifier> UpsertItem(TIdentifier id, IDictionary<string, object> item) => Write(async () =>
        {
            if (await _dataSource.Read(id) != null)
            {
                await _dataSource.Update(id, item);
                return id;
            }
            var idColumn = Columns.GetColumnDefinitionForSimplifiedName(Compliance.StandardColumns.IDColumnName, true)?.Name ?? Compliance.StandardColumns.IDColumnName;
            item[idColumn] = id!;
            return await _dataSource.Create(item);
        });

        public Task DeleteItem(TIdentifier id) => Write(async () => { await _dataSource.Delete(id); return id; });

        public Task DeleteItems(string itemsQuery) => Write(async () => { await _dataSource.Delete(itemsQuery); return default(TIdentifier)!; });

        private async Task<TIdentifier> Write(Func<Task<TIdentifier>> write)
        {
            try
            {
                return await write();
            }
            catch (Exception ex)
            {
                _errorLogger?.AddToErrorLog(ex, $"Writing to data list '{Name}' failed", LogMetaData.Create(DataStore?.TenantCode));
                _dbExceptionParser.ParseAndRaise(ex);
                throw;
            }
            finally
            {
                _cache.Clear();
            }
        }

        private IDictionary<string, object>? Readable(IDictionary<string, object>? row)
        {
            if (row == null) return null;
            foreach (var hidden in _hiddenColumnNames) row.Remove(hidden);
            return row;
        }

        private IEnumerable<IDictionary<string, object>> Readable(IEnumerable<IDictionary<string, object>> rows) =>
            rows?.Select(r => Readable(r)!).ToList();
    }
}
