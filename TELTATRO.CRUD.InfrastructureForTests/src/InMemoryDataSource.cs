/*
 * Keeps a data list in memory: a column list acts as the schema, and a dictionary maps each
 * identifier to a record holding values only for known columns. Create and BulkCreate pass each
 * item through SafeClone, which drops keys that match no column, rejects non-simple values and
 * adds an "_id" column if none exists. SetItemId then fills in or generates the identifier. The
 * list-based constructor goes through AddNewRecord and UpdateRecord instead. Reads return clones
 * rather than the stored dictionaries, while Update writes back key by key. Filtered counts and
 * lists compile the filter's where expression over clones and share the same every-Nth sampling.
 */
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.Core.DataSource;
using TELTATRO.CRUD.Core.Extensions;
using TELTATRO.Data.Core.Dictionaries;
using TELTATRO.Data.Core.QueryParameters;
using TELTATRO.Common.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace TELTATRO.CRUD.InfrastructureForTests
{
    public class InMemoryDataSource<TIdentifier> : IDataSource<TIdentifier>, IColumnOperations
    {
        /// <summary>
        /// Returned by ToString; stays null when the list-based constructor is used.
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// Set only by the configuration constructor and null otherwise.
        /// </summary>
        private readonly IErrorLogger _errorLogger;
        
        /// <summary>
        /// Schema of the list: records keep only values stored under these column names, and the id
        /// column is looked up here by its simplified name "_id".
        /// </summary>
        private readonly List<IColumnDefinition> _columns = new List<IColumnDefinition>();
        /// <summary>
        /// Stored records keyed by identifier; the public read methods hand out clones of these
        /// dictionaries.
        /// </summary>
        private readonly IDictionary<TIdentifier, IDictionary<string, object>> _records = new Dictionary<TIdentifier, IDictionary<string, object>>();
        /// <summary>
        /// Highest int identifier seen so far, including ids given by callers; a generated int id
        /// is always one more than this.
        /// </summary>
        private int _integerID;

        public string DataListName { get; }
        public bool CanCreateColumns { get; }
        public bool IsFriendlyIDRequired { get; }
        /// <summary>
        /// Chains to the connection-string constructor with column creation allowed and friendly
        /// ids not required, so configured columns and items are loaded before the logger is
        /// assigned.
        /// </summary>
        public InMemoryDataSource(IDataSourceConfiguration configuration, IErrorLogger errorLogger) : this(
                configuration.ConnectionString,
                true,
                false)
        {
            _errorLogger = errorLogger;
        }

        public InMemoryDataSource(IEnumerable<IColumnDefinition> columns,
            IEnumerable<IDictionary<string, object>> items,
            string dataListName)
        {
            // AddColumns throws if two of these columns share a simplified name. Columns go in
            // before the default "_id" column, so a caller-supplied id column takes precedence and
            // SafeAddColumn skips the string-typed default.
            if (columns != null)
                AddColumns(columns).Wait();

            SafeAddColumn(ColumnDefinitionFactory.GetColumnDefinition(
                "_id", typeof(string), 
                true, 1000L));

            // Items are added after the columns because AddNewRecord keeps only values whose key
            // matches a column name.
            if (items != null)
            {
                foreach (var item in items)
                    AddNewRecord(item);
            }

            DataListName = dataListName;
        }

        /// <summary>
        /// Reads DataListName, ColumnSpecifications and Items from the connection string and skips
        /// any key that is missing or blank. No "_id" column is added here; SafeClone adds one
        /// typed as TIdentifier when the first item is created.
        /// </summary>
        public InMemoryDataSource(string connectionString, bool canCreateColumns, bool isFriendlyIDRequired)
        {
            _connectionString = connectionString;
            CanCreateColumns = canCreateColumns;
            IsFriendlyIDRequired = isFriendlyIDRequired;

            var builder = new DbConnectionStringBuilder
            {
                ConnectionString = connectionString
            };

            // A missing key leaves null, which Convert.ToString turns into an empty name.
            builder.TryGetValue("DataListName", out var tmpDataListName);
            DataListName = Convert.ToString(tmpDataListName);

            if (builder.ContainsKey("ColumnSpecifications"))
            {
                var columnSpecificationsJson = builder["ColumnSpecifications"]?.ToString();

                if (!string.IsNullOrWhiteSpace(columnSpecificationsJson))
                {
                    var columns = JsonConvert.DeserializeObject<IEnumerable<ColumnSpecification>>(columnSpecificationsJson);
                    if (columns != null)
                    {
                        var columnDefinitions = new List<IColumnDefinition>();
                        // Order numbers start at 1 and follow the order of the JSON array.
                        var orderNumber = 1;

                        foreach (var column in columns)
                            columnDefinitions.Add(
                                ColumnDefinitionFactory.GetColumnDefinition(column.Name, column.Type,
                                    column.IsRequired, column.MaxLengthAtDataSource, orderNumber++));

                        AddColumns(columnDefinitions).Wait();
                    }
                }
            }   

            // Items are loaded after the columns because Create drops every value whose key
            // matches no column.
            if (!builder.ContainsKey("Items"))
                return;

            var itemsJson = builder["Items"]?.ToString();

            if (string.IsNullOrWhiteSpace(itemsJson))
                return;

            var items = JsonConvert.DeserializeObject<IEnumerable<IDictionary<string, object>>>(itemsJson);

            if (items == null)
                return;

            // A repeated id among the items makes Create throw, which ends construction.
            foreach (var item in items)
                Create(item).Wait();
        }

        public override string ToString()
        {
            return _connectionString;
        }

        /// <summary>
        /// Silently keeps an existing column with the same simplified name instead of throwing as
        /// AddColumns does.
        /// </summary>
        private void SafeAddColumn(IColumnDefinition columnDefinition)
        {
            if (!_columns.Exists(c => c.SimplifiedName == columnDefinition.SimplifiedName))
                _columns.Add(columnDefinition);
        }

        /// <summary>
        /// Ensures the id column holds a usable identifier and returns it typed. An empty string id
        /// becomes a new GUID string, and an empty GUID becomes a new GUID. An int id of 0 takes
        /// the next counter value, and any other type throws. The "_id" column must already exist,
        /// which SafeClone guarantees when it runs first.
        /// </summary>
        private TIdentifier SetItemId(IDictionary<string, object> safeItem)
        {
            var idColumnName = _columns.GetColumnDefinitionForSimplifiedName("_id").Name;
            TIdentifier identifier = default;

            if (typeof(TIdentifier) == typeof(string))
            {
                var tmpID = safeItem.GetSafeStringValue(idColumnName);

                if (string.IsNullOrEmpty(tmpID))
                    tmpID = Guid.NewGuid().ToString();

                safeItem[idColumnName] = tmpID;
            } else if (typeof(TIdentifier) == typeof(Guid))
            {
                var guidID = safeItem.GetSafeGuidValue(idColumnName);

                if (guidID.GetValueOrDefault() == default(Guid))
                    guidID = Guid.NewGuid();

                if (!guidID.HasValue)
                    throw new Exception("Should not be here ... guidID should not be null at this point");
                
                safeItem[idColumnName] = guidID.Value;
            } else if(typeof(TIdentifier) == typeof(int))
            {
                var intID = safeItem.GetSafeIntValue(idColumnName);

                // Example: ids 5 and then 0 arrive; 5 raises the counter to 5, so the 0 becomes 6
                // and cannot collide with 5.
                if (intID == 0) 
                    intID = ++_integerID;
                _integerID = Math.Max(_integerID, intID);

                safeItem[idColumnName] = intID;
            } else
                throw new Exception($"Unsupported ID type: {typeof(TIdentifier)}");

            
            // Reads the value back to obtain it as TIdentifier; each branch above stores a value
            // of exactly that type.
            if (safeItem[idColumnName] is TIdentifier tmpTypedValue)
                identifier = tmpTypedValue;
            else
                throw new Exception("Should not have gotten here");

            return identifier;
        }

        /// <summary>
        /// Builds a new dictionary holding only the values of known columns, or returns null for
        /// null input. Because it also creates the "_id" column when it is absent, Create relies on
        /// it running before SetItemId.
        /// </summary>
        private IDictionary<string, object> SafeClone(IDictionary<string, object> original)
        {
            if (original == null)
                return null;

            var cloned = new Dictionary<string, object>();
            if (!_columns.Exists(x => x.SimplifiedName == "_id"))
                _columns.Add(ColumnDefinitionFactory.GetColumnDefinition("_id", typeof(TIdentifier), true, 1000L));

            foreach (var column in _columns)
            {
                // Keys with no matching column are dropped, and columns absent from the input stay
                // absent rather than becoming null entries.
                if (!original.ContainsKey(column.Name))
                    continue;

                var value = original[column.Name];
                if (value != null)
                {
                    var type = value.GetType();
                    if (!IsSimpleType(type))
                        throw new Exception("Unsupported type " + type.FullName);
                }

                cloned[column.Name] = value;
            }

            return cloned;
        }

        /// <summary>
        /// Decides which values a record may hold; SafeClone and UpdateRecord throw for any
        /// non-null value whose runtime type fails this check.
        /// </summary>
        private static bool IsSimpleType(Type type)
        {
            return
                type.IsPrimitive ||
                new[]
                    {
                        typeof(Enum),
                        typeof(string),
                        typeof(decimal),
                        typeof(DateTime),
                        typeof(DateTimeOffset),
                        typeof(TimeSpan),
                        typeof(Guid)
                    }.Contains(type) ||
                Convert.GetTypeCode(type) != TypeCode.Object ||
                (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>) && IsSimpleType(type.GetGenericArguments()[0]));
        }

        /// <summary>
        /// Copies known columns and generates an id only when the "_id" value is null. An id of
        /// another type, such as the string "7" when TIdentifier is int, is parsed by
        /// GenericValueConverter, and an unparseable id throws. The typed id is written back under
        /// "_id", and Dictionary.Add throws on a duplicate.
        /// </summary>
        private string AddNewRecord(IDictionary<string, object> item)
        {
            var @record = new Dictionary<string, object>();
            UpdateRecord(item, @record);
            // An item without an id gets a new one, as Create gives it.
            var idObject = @record.GetSafeObjectValue("_id") ?? SetItemId(@record);
            TIdentifier typedId;

            if (idObject is TIdentifier)
            {
                typedId = (TIdentifier)idObject;
            } else if (!GenericValueConverter.TryParse(idObject.ToString(), out typedId))
            {
                throw new Exception($"Invalid id value for type: {typeof(TIdentifier)}, id: {idObject}");
            }

            @record.Upsert("_id", typedId);
            _records.Add(typedId, @record);

            return typedId.ToString();
        }

        /// <summary>
        /// Copies values of known columns from item into the record, with the same simple-type
        /// check as SafeClone; other keys are ignored.
        /// </summary>
        private void UpdateRecord(IDictionary<string, object> item, IDictionary<string, object> @record)
        {
            foreach (var column in _columns)
            {
                if (item.ContainsKey(column.Name))
                {
                    var value = item[column.Name];
                    if (value != null)
                    {
                        var type = value.GetType();
                        if (!IsSimpleType(type))
                            throw new Exception("Unsupported type " + type.FullName);
                    }

                    @record[column.Name] = value;
                }
            }
        }

        /// <summary>
        /// Sorts clones of every record by the value under orderByColumn, then applies offset and
        /// limit.
        /// </summary>
        public async Task<IEnumerable<IDictionary<string, object>>> GetAll(int? offset = null, int? limit = null, string orderByColumn = "_id", bool useDescendingOrder = false)
        {
            IEnumerable<IDictionary<string, object>> values = _records.Values.Select(SafeClone);
            values = useDescendingOrder
                ? values.OrderByDescending(x => x.GetSafeObjectValue(orderByColumn))
                : values.OrderBy(x => x.GetSafeObjectValue(orderByColumn));

            // Example: with 10 records, offset 2 and limit 3 return the 3rd to 5th records in sort
            // order.
            if (offset != null)
                values = values.Skip(offset.Value);

            if (limit != null)
                values = values.Take(limit.Value);

            // The query is deferred, so cloning and sorting happen when the caller enumerates it,
            // against the records present at that time.
            return await Task.FromResult(values);
        }


        /// <summary>
        /// Both arguments null returns all records, while a null name with a value returns null.
        /// Otherwise a record matches when its value equals fieldValue by CompareTo, which needs a
        /// comparable row value and a null fieldValue or one of the same runtime type. Any other
        /// case compares the string forms.
        /// </summary>
        public async Task<IEnumerable<IDictionary<string, object>>> GetAll(string fieldName, object fieldValue)
        {
            if (fieldName == null && fieldValue == null)
                return await this.GetAll(null, null);

            if (fieldName == null)
                return null;

            var results = _records.Values.Where(x =>
                {
                    var rowValue = x.GetSafeObjectValue(fieldName);

                    // Example: a row value of int 5 and a fieldValue of "5" differ in type, so the
                    // string forms "5" and "5" are compared and match.
                    if (rowValue is IComparable && (fieldValue == null || rowValue.GetType() == fieldValue.GetType()))
                    {
                        var compareValue = ((IComparable)rowValue).CompareTo(fieldValue);
                        return compareValue == 0;
                    }
                    else
                        return x.GetSafeStringValue(fieldName) == Convert.ToString(fieldValue);
                }
            ).Select(SafeClone);

            return await Task.FromResult(results);
        }

        public async Task<int> GetCount()
        {
            var results = await this.GetAll();
            return results.Count();
        }

        /// <summary>
        /// With no filter expressions this counts every record and skips the Nth sampling because
        /// of the early return.
        /// </summary>
        public async Task<int> GetCount(DataListItemsFilter dataListItemsFilter)
        {
            var results = new List<IDictionary<string, object>>();

            if (dataListItemsFilter?.ExpressionGroup?.Expressions == null || dataListItemsFilter.ExpressionGroup.Expressions.Length == 0)
            {
                return await this.GetCount();
            } else
            {
                // The where expression is compiled and run over clones, so the result list is
                // independent of later changes to the store.
                var copyOfRecords = _records.Values.Select(SafeClone).ToList(); // Copying to allow changes while iterating

                var whereExpression = dataListItemsFilter.GetWhereExpression();

                results = copyOfRecords.Where(whereExpression.Compile()).ToList();
            }

            if (dataListItemsFilter.GetEveryNthRecord > 1)
            {
                // We want only rows of which the [row number - 1] is divisible by [dataListItemsFilter.GetEveryNthRecord] without remainder
                var newResults = new List<IDictionary<string, object>>();

                // Keeps indices 0, n, 2n and so on; for example, 7 matches with n = 3 keep indices
                // 0, 3 and 6, giving a count of 3.
                for (var i = 0; i < results.Count; i += dataListItemsFilter.GetEveryNthRecord) newResults.Add(results[i]);

                results = newResults;
            }

            return results.Count;
        }

        /// <summary>
        /// Uses the same matching rule as the field-based GetAll and returns a clone of the first
        /// record the dictionary yields, or null when nothing matches.
        /// </summary>
        public async Task<IDictionary<string, object>> GetFirstBy(string fieldName, object fieldValue)
        {
            var result = _records.Values.FirstOrDefault(x =>
                {
                    var rowValue = x.GetSafeObjectValue(fieldName);

                    if (rowValue is IComparable && (fieldValue == null || rowValue.GetType() == fieldValue.GetType()))
                    {
                        var compareValue = ((IComparable)rowValue).CompareTo(fieldValue);
                        return compareValue == 0;
                    }
                    else
                        return x.GetSafeStringValue(fieldName) == Convert.ToString(fieldValue);
                }
            );

            return await Task.FromResult(SafeClone(result));
        }

        /// <summary>
        /// An unknown id gives null rather than throwing.
        /// </summary>
        public async Task<IDictionary<string, object>> Read(TIdentifier id)
        {
            if (!_records.ContainsKey(id))
                return null;

            var result = SafeClone(_records[id]);
            return await Task.FromResult(result);
        }

        public async Task<IEnumerable<IDictionary<string, object>>> GetWithFilter(DataListItemsFilter dataListItemsFilter, string[] selectColumns = null)
        {
            var results = new List<IDictionary<string, object>>();

            // Without expressions the records come sorted by "_id"; filtered results keep the
            // dictionary's order.
            if (dataListItemsFilter?.ExpressionGroup?.Expressions == null || dataListItemsFilter.ExpressionGroup.Expressions.Length == 0)
            {
                results = (await this.GetAll()).ToList();
            } else
            {
                var copyOfRecords = _records.Values.Select(SafeClone).ToList(); // Copying to allow changes while iterating

                var whereExpression = dataListItemsFilter.GetWhereExpression();

                results = copyOfRecords.Where(whereExpression.Compile()).ToList();
            }

            if (dataListItemsFilter?.GetEveryNthRecord > 1)
            {
                // We want only rows of which the [row number - 1] is divisible by [dataListItemsFilter.GetEveryNthRecord] without remainder
                var newResults = new List<IDictionary<string, object>>();

                // Samples the same way as GetCount, so the count and the list agree for the same
                // filter.
                for (var i = 0; i < results.Count; i += dataListItemsFilter.GetEveryNthRecord) newResults.Add(results[i]);

                results = newResults;
            }

            return results;
        }

        /// <summary>
        /// Sorting applies only in the no-expression branch. Paging comes after the every-Nth
        /// sampling: 10 records with n = 2 leave 5, and offset 1 with limit 2 then returns the
        /// records at original indices 2 and 4.
        /// </summary>
        public async Task<IEnumerable<IDictionary<string, object>>> GetWithFilter(DataListItemsFilter dataListItemsFilter, int offset, int limit, string orderByColumn = "_id", bool useDescendingOrder = false)
        {
            var results = new List<IDictionary<string, object>>();

            if (dataListItemsFilter?.ExpressionGroup?.Expressions == null || dataListItemsFilter.ExpressionGroup.Expressions.Length == 0)
            {
                results = (await this.GetAll(null, null, orderByColumn, useDescendingOrder)).ToList();
            } else
            {
                var copyOfRecords = _records.Values.Select(SafeClone).ToList(); // Copying to allow changes while iterating

                var whereExpression = dataListItemsFilter.GetWhereExpression();

                results = copyOfRecords.Where(whereExpression.Compile()).ToList();
            }

            if (dataListItemsFilter?.GetEveryNthRecord > 1)
            {
                // We want only rows of which the [row number - 1] is divisible by [dataListItemsFilter.GetEveryNthRecord] without remainder
                var newResults = new List<IDictionary<string, object>>();

                for (var i = 0; i < results.Count; i += dataListItemsFilter.GetEveryNthRecord) newResults.Add(results[i]);

                results = newResults;
            }

            return results.Skip(offset).Take(limit);
        }

        public Task<IEnumerable<IDictionary<string, object>>> GetUnionAllWithFilter(DataListItemsFilter[] dataListItemsFilters,
            string[] selectColumns = null)
        {
            // Union queries always throw here.
            throw new NotSupportedException();
        }

        /// <summary>
        /// The stored record is the clone, not the caller's dictionary, so later edits to item do
        /// not reach the store.
        /// </summary>
        public async Task<TIdentifier> Create(IDictionary<string, object> item)
        {
            var safeItem = SafeClone(item);
            var id = SetItemId(safeItem);

            // An existing id throws and nothing is stored.
            if (_records.ContainsKey(id))
                throw new Exception($"ID already exists: {id}");

            _records.Add(id, safeItem);
            return await Task.FromResult(id);
        }

        /// <summary>
        /// Items are stored one at a time, so if a later item has a duplicate id the exception
        /// leaves the earlier items in place.
        /// </summary>
        public Task<TIdentifier[]> BulkCreate(IEnumerable<IDictionary<string, object>> newItems)
        {
            var idList = new List<TIdentifier>();

            foreach (var tmpItem in newItems)
            {
                var safeItem = SafeClone(tmpItem);
                var id = SetItemId(safeItem);

                if (_records.ContainsKey(id))
                    throw new Exception($"ID already exists: {id}");

                _records.Add(id, safeItem);
                idList.Add(id);
            }

            return Task.FromResult(idList.ToArray());
        }

        public async Task Update(TIdentifier id, IDictionary<string, object> item)
        {
            if (!_records.ContainsKey(id))
                throw new Exception($"Item not found {id}");

            // A null or empty item changes nothing, but an unknown id still throws first.
            if (item == null || item.Keys.Count == 0)
                return;

            var safeItem = SafeClone(item);
            var idColumnName = _columns.GetColumnDefinitionForSimplifiedName("_id").Name;
            // Removing the id column keeps the record's key and its "_id" value in step.
            safeItem.Remove(idColumnName);

                // Only the given known columns are overwritten; other stored values stay
                // unchanged.
                foreach (var key in safeItem.Keys)
                _records[id][key] = safeItem[key];

            await Task.CompletedTask;
        }

        public async Task Delete(TIdentifier id)
        {
            // Deleting an unknown id does nothing.
            if (_records.ContainsKey(id))
                _records.Remove(id);

            await Task.CompletedTask;
        }

        /// <summary>
        /// Removes every record whatever the query text is.
        /// </summary>
        public async Task Delete(string itemsQuery)
        {
            _records.Clear();
            await Task.CompletedTask;
        }

        public async Task<IEnumerable<IColumnDefinition>> GetColumns()
        {
            // Returns a new list, so callers cannot add to the schema through it.
            return await Task.FromResult(_columns.ToList());
        }

        /// <summary>
        /// Throws on the first column whose simplified name already exists; columns earlier in the
        /// same call stay added.
        /// </summary>
        public async Task AddColumns(IEnumerable<IColumnDefinition> columnDefinitions)
        {
            foreach (var columnDefinition in columnDefinitions)
            {
                if (_columns.GetColumnDefinitionForSimplifiedName(columnDefinition.SimplifiedName, true) != null)
                    throw new Exception("Column with simplified name " + columnDefinition.SimplifiedName + " already exists.");

                _columns.Add(columnDefinition);
            }

            await Task.CompletedTask;
        }

    }
}
