/*
 * Gives one MySQL table a create, read, update, delete, count and raw SQL interface, returning
 * each row as a dictionary keyed by column definition name. The schema and table come from the
 * configuration's connection string. Column metadata is loaded once from INFORMATION_SCHEMA into
 * _columns, and methods that map names or build column lists call GetColumnDefinitions first. Most
 * statements are built as arguments to a MySQL CONCAT assigned to @SqlCmd, which is then prepared,
 * executed and deallocated, so backtick-quoted schema, table and column names can be passed in as
 * ordinary command parameters. Every call opens its own connection, and most public methods
 * rethrow any failure inside an exception that names the table.
 */
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.Core.DataSource;
using TELTATRO.CRUD.Core.Extensions;
using TELTATRO.Data.Core.Dictionaries;
using TELTATRO.Data.Core.QueryParameters;
using MySqlConnector;
using NodaTime;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TELTATRO.Common.Logging;

namespace TELTATRO.CRUD.MySql
{
    /// <summary>
    /// TIdentifier decides how ids are handled: int means the server assigns the id, while string
    /// and Guid mean a new Guid is generated when the caller supplies none (see SetItemId and
    /// Create).
    /// </summary>
    public class MySqlDataSource<TIdentifier>: IDataSource<TIdentifier>
    {
        /// <summary>
        /// Cache of the table's columns in ordinal order. It is null until the first
        /// GetColumnDefinitions call. An empty result is loaded again on every call, because the
        /// guard there checks Any().
        /// </summary>
        private IEnumerable<ColumnInformation> _columns;
        private readonly IErrorLogger _errorLogger;

		/// <summary>
		/// Column creation is not supported here, and AddColumns does nothing to match.
		/// </summary>
		public bool CanCreateColumns => false;

		public bool IsFriendlyIDRequired => false;
		/// <summary>
		/// Set in the constructor, either from the part before the dot in TableName or from the
		/// Database entry of the inner MySQL connection string.
		/// </summary>
		public string SchemaName { get; }
        public string TableName { get; }
        /// <summary>
        /// The MySQL connection string taken from the DatabaseConnectionString key of the
        /// configuration string. Every command opens its own connection with it, and ToString
        /// returns it.
        /// </summary>
        protected internal string DatabaseConnectionString { get; }

        public MySqlDataSource(IDataSourceConfiguration configuration, IErrorLogger errorLogger)
        {
            _errorLogger = errorLogger;

			// The configuration string is parsed as plain key/value pairs holding two entries,
			// DatabaseConnectionString and TableName. A missing key leaves the out value null, and
			// Convert.ToString turns that into an empty string.
			var connectionStringBuilder = new System.Data.Common.DbConnectionStringBuilder();
            connectionStringBuilder.ConnectionString = configuration.ConnectionString;
            connectionStringBuilder.TryGetValue("DatabaseConnectionString", out object connectionString_result);
            DatabaseConnectionString = Convert.ToString(connectionString_result);
            connectionStringBuilder.TryGetValue("TableName", out object tableName_result);
            string tableName = Convert.ToString(tableName_result);
            if(string.IsNullOrEmpty(tableName))
            {
                // A missing or empty TableName key stops construction here, before any connection
                // is made.
                throw new Exception("Table name must be included in the connection string.  Use MySqlDataSourceConfiguration to build the connection string");
            }            
            // Example: "orders" keeps the table name as given and takes the schema from the
            // connection string's Database. "shop.orders" gives schema "shop" and table "orders".
            // With more than one dot, only the first two parts are used, so "a.b.c" gives schema
            // "a" and table "b".
            if(!tableName.Contains("."))
            {
                TableName = tableName;
                // If the inner connection string has no Database entry, SchemaName is empty and
                // the later schema-qualified queries get an empty schema name.
                var builder = new MySqlConnectionStringBuilder(DatabaseConnectionString);
                SchemaName = builder.Database;
            }
            else
            {
                string[] tableNameParts = tableName?.Split('.');
                SchemaName = tableNameParts[0];
                TableName = tableNameParts[1];
            }
        }

        /// <summary>
        /// Loads the column metadata if needed and projects each entry to its ColumnDefinition. The
        /// order is the table's ordinal order.
        /// </summary>
        public async Task<IEnumerable<IColumnDefinition>> GetColumns()
        {
            try
            {
                await GetColumnDefinitions();
                return _columns?.Select(x => x.ColumnDefinition);
            }
			catch (Exception ex)
            {
				throw new Exception($"Error! {ex.Message}  DataList: {this.TableName}", ex);
			}
        }

        public Task AddColumns(IEnumerable<IColumnDefinition> columnDefinitions)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// A null offset or limit becomes 0, which PrepareLimitStatement treats as no LIMIT at all.
        /// A new filter is passed because the private GetWithFilter throws on null.
        /// </summary>
        public Task<IEnumerable<IDictionary<string, object>>> GetAll(int? offset = null, int? limit = null,
            string orderByColumn="_id", bool useDescendingOrder = false)
        {
            return GetWithFilter(new DataListItemsFilter(), offset ?? 0, limit ?? 0, orderByColumn: orderByColumn,
                useDescendingOrder: useDescendingOrder);
        }

        /// <summary>
        /// Returns every row where one column equals a value. fieldName must match a column
        /// definition name, otherwise "Column not found" is thrown. The database column name stored
        /// with that definition is what goes into the SQL.
        /// </summary>
        public async Task<IEnumerable<IDictionary<string, object>>> GetAll(string fieldName, object fieldValue)
        {
            try
            {
                await GetColumnDefinitions();
                var cancellationToken = new CancellationToken();
                var columnDefinition = _columns?.FirstOrDefault(x => x.ColumnDefinition?.Name == fieldName);
                if (columnDefinition == null)
                {
                    throw new Exception("Column not found " + fieldName);
                }
                List<IDictionary<string, object>> result = new();
                using (var connection = new MySqlConnection(DatabaseConnectionString))
                using (var command = connection.CreateCommand())
                {
                    // Identifiers cannot be bound as plain parameters, so the SELECT text is
                    // assembled inside MySQL and then prepared. QUOTE turns the bound value into a
                    // quoted literal. For a null value, QUOTE gives the bare word NULL, and "=
                    // NULL" matches no rows.
                    command.CommandText = "SET @SqlCmd :=CONCAT('SELECT * FROM ',@schemaName,'.',@tableName,' WHERE ',@fieldName,'=', QUOTE(@fieldValue)); PREPARE dynamic_statement FROM @SqlCmd; EXECUTE dynamic_statement; DEALLOCATE PREPARE dynamic_statement; ";
                    // The backticks are added here because CONCAT inserts these parameter values
                    // into the statement text exactly as given.
                    command.Parameters.AddWithValue("@tableName", "`"+this.TableName+"`");
                    command.Parameters.AddWithValue("@schemaName", "`"+this.SchemaName+"`");
                    command.Parameters.AddWithValue("@fieldName", "`"+ columnDefinition.Name + "`");
                    command.Parameters.AddWithValue("@fieldValue", fieldValue);
                    await connection.OpenAsync(cancellationToken);
                    // SequentialAccess requires columns to be read in order. ReadRecord reads them
                    // all at once with GetValues, which meets that requirement.
                    using (var reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess, cancellationToken))
                    {
                        // Resolved once per result set and shared by every row that ReadRecord
                        // builds.
                        string[] columnNamesInQueryResult = GetColumnNamesInQueryResult(reader);
                        while (await reader.ReadAsync(cancellationToken))
                        {
                            var item = ReadRecord(columnNamesInQueryResult, reader);
                            result.Add(item);
                        }
                    }
                }
                return result;
            }
			catch (Exception ex)
            {
				throw new Exception($"Error! {ex.Message}  DataList: {this.TableName}", ex);
			}
        }

        /// <summary>
        /// Counts the whole table without column metadata, so it does not call
        /// GetColumnDefinitions.
        /// </summary>
        public async Task<int> GetCount()
        {
            var cancellationToken = new CancellationToken();
            using (var connection = new MySqlConnection(DatabaseConnectionString))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SET @SqlCmd :=CONCAT('SELECT COUNT(*) FROM ',@schemaName,'.',@tableName); PREPARE dynamic_statement FROM @SqlCmd; EXECUTE dynamic_statement; DEALLOCATE PREPARE dynamic_statement; ";
                command.Parameters.AddWithValue("@tableName", "`" + this.TableName + "`");
                command.Parameters.AddWithValue("@schemaName", "`"+this.SchemaName + "`");
                await connection.OpenAsync(cancellationToken);
                return Convert.ToInt32(await command.ExecuteScalarAsync(cancellationToken));
            }
        }

        /// <summary>
        /// Counts the rows the filter would return. When GetEveryNthRecord is above 1, sampling is
        /// counted by integer division rather than by running the row_number query.
        /// </summary>
        public async Task<int> GetCount(DataListItemsFilter dataListItemsFilter)
        {
            // Fast path: no sampling and no expressions means a plain table count, with no
            // metadata load and no WHERE clause to build.
            if(dataListItemsFilter.GetEveryNthRecord <= 1 && (dataListItemsFilter.ExpressionGroup == null || dataListItemsFilter.ExpressionGroup.Expressions == null || dataListItemsFilter.ExpressionGroup.Expressions.Length == 0))
            {
                return await GetCount();
            }
            await GetColumnDefinitions();
            var cancellationToken = new CancellationToken();
            var whereResult = dataListItemsFilter.GetWhereClause(_columns);
            // Expressions can still produce an empty WHERE string, so this is checked again after
            // the clause is built.
            if (string.IsNullOrWhiteSpace(whereResult.WhereString))
            {
                if (dataListItemsFilter.GetEveryNthRecord <= 1)
                {
                    return await GetCount();
                }

                // Example: 10 rows sampled every 3rd gives 10 / 3 = 3. This matches the rows
                // numbered 3, 6 and 9 that the row_number % 3 = 0 query would keep.
                return await GetCount() / dataListItemsFilter.GetEveryNthRecord;
            }
            // Schema and table parameters come first. The filter's own parameters are appended
            // after them, and they must not reuse those two names.
            var sqlParams = new List<MySqlParameter>()
            {
                new MySqlParameter("@schemaName","`" +SchemaName+ "`"),
                new MySqlParameter("@tableName", "`" + TableName+"`")
            };
            sqlParams.AddRange(whereResult.GetMySqlParameters());
            using (var connection = new MySqlConnection(DatabaseConnectionString))
            using (var command = connection.CreateCommand())
            {
                command.Parameters.AddRange(sqlParams.ToArray());
                // WhereString is spliced into the CONCAT argument list after ' WHERE ', so it has
                // to be a sequence of valid CONCAT arguments that refer to the parameters returned
                // by GetMySqlParameters.
                command.CommandText = "SET @SqlCmd :=CONCAT('SELECT COUNT(*) FROM ',@schemaName,'.',@tableName,' WHERE '," +
                    whereResult.WhereString+ ");" +
                    "PREPARE dynamic_statement FROM @SqlCmd; EXECUTE dynamic_statement; DEALLOCATE PREPARE dynamic_statement; ";
                await connection.OpenAsync(cancellationToken);
                var count = Convert.ToInt32(await command.ExecuteScalarAsync());
                // Same integer division as the no-WHERE case, applied to the filtered count.
                return dataListItemsFilter.GetEveryNthRecord > 1
                    ? count / dataListItemsFilter.GetEveryNthRecord
                    : count;
            }
        }

        
        /// <summary>
        /// Like GetAll(fieldName, fieldValue), but stops at the first row. With LIMIT 1 and no
        /// ORDER BY, the server decides which matching row that is.
        /// </summary>
        public async Task<IDictionary<string, object>?> GetFirstBy(string fieldName, object fieldValue)
        {
            try
            {
                await GetColumnDefinitions();
                var cancellationToken = new CancellationToken();
                var columnDefinition = _columns?.FirstOrDefault(x => x.ColumnDefinition?.Name == fieldName);
                if (columnDefinition == null)
                {
                    throw new Exception("Column not found " + fieldName);
                }
                using (var connection = new MySqlConnection(DatabaseConnectionString))
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SET @SqlCmd :=CONCAT('SELECT * FROM ',@schemaName,'.',@tableName,' WHERE ',@fieldName,'=', QUOTE(@fieldValue),' LIMIT 1'); PREPARE dynamic_statement FROM @SqlCmd; EXECUTE dynamic_statement; DEALLOCATE PREPARE dynamic_statement; ";
                    command.Parameters.AddWithValue("@tableName", "`" + this.TableName + "`");
                    command.Parameters.AddWithValue("@schemaName", "`" + this.SchemaName + "`");
                    command.Parameters.AddWithValue("@fieldName", "`"+columnDefinition.Name+"`");
                    command.Parameters.AddWithValue("@fieldValue", fieldValue);
                    await connection.OpenAsync(cancellationToken);
                    using (var reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess, cancellationToken))
                    {
                        string[] columnNamesInQueryResult = GetColumnNamesInQueryResult(reader);
                        if(await reader.ReadAsync(cancellationToken))
                        {
                            return ReadRecord(columnNamesInQueryResult, reader);
                        }
                        // Returns null when nothing matches, instead of throwing.
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error! {ex.Message}  DataList: {this.TableName}", ex);
            }
        }

        /// <summary>
        /// Paged and ordered overload that selects all columns. It passes null for selectColumns,
        /// which becomes "*".
        /// </summary>
        public Task<IEnumerable<IDictionary<string, object>>> GetWithFilter(DataListItemsFilter dataListItemsFilter,
            int offset, int limit, string orderByColumn="_id", bool useDescendingOrder = false)
        {
            return GetWithFilter(dataListItemsFilter, selectColumns: null, offset, limit, orderByColumn, useDescendingOrder);
        }

        /// <summary>
        /// Column-selecting overload with no paging. Offset and limit of 0 produce no LIMIT clause,
        /// and ordering falls back to the private method's default of _id.
        /// </summary>
        public Task<IEnumerable<IDictionary<string, object>>> GetWithFilter(DataListItemsFilter dataListItemsFilter, string[] selectColumns = null)
        {
            return GetWithFilter(dataListItemsFilter, selectColumns, 0, 0);
        }

        /// <summary>
        /// Runs several filters as one UNION ALL statement on a single connection. There is no
        /// paging and no outer ORDER BY, so rows come back in whatever order the server produces
        /// for the combined query.
        /// </summary>
        public async Task<IEnumerable<IDictionary<string, object>>> GetUnionAllWithFilter(DataListItemsFilter[] dataListItemsFilters, string[] selectColumns = null)
        {
            await GetColumnDefinitions();
            var cancellationToken = new CancellationToken();
            var allQueries = new List<string>();
            // build where query
            var allSqlParamsValues = new List<MySqlParameter>()
            {
                new MySqlParameter("@schemaName","`" +SchemaName+ "`"),
                new MySqlParameter("@tableName","`" + this.TableName+"`")
            };

            // A null selectColumns means "*". Otherwise, names that match no database column name
            // in _columns are silently dropped.
            var colsToSelect = selectColumns == null
                ? new[] { "*" }
                : selectColumns.OrEmpty().Where(c => _columns.Any(x => x.Name == c)).ToArray();

            // When one filter samples, every branch numbers its rows, so that all give the same columns; a
            // filter that does not sample keeps every row.
            var sampled = dataListItemsFilters.Any(f => f.GetEveryNthRecord > 1);
            // Each filter becomes one branch: a quoted SELECT fragment in CONCAT-argument form,
            // added to allQueries.
            for (int j = 0; j < dataListItemsFilters.Length; j++)
            {
                var dataListItemsFilter = dataListItemsFilters[j];
                var selectColumn = PrepareSelectColumns(colsToSelect);
                const string rowNumberColumn = "__rowNumber";
                var escapedRowNumberColumn = MySqlIdentifierHelper.EscapeColumnOrTableName(rowNumberColumn);
                var everyNthRecordOrderingColumnName = MySqlIdentifierHelper.EscapeColumnOrTableName(dataListItemsFilter.GetEveryNthRecordOrderingColumnName);
                // With an explicit column list, __rowNumber is added to every branch once any
                // filter samples. This keeps the column count of the UNION ALL branches equal.
                if (selectColumn != "*" && sampled)
                {
                    selectColumn = selectColumn + "," + escapedRowNumberColumn;
                }
                var sqlText = "";
                // The branch index is passed to GetWhereClause together with the columns. Its
                // returned parameters are merged below by name.
                var whereResult = dataListItemsFilter.GetWhereClause(j, _columns);
                if (string.IsNullOrWhiteSpace(whereResult.WhereString))
                {
                    // Once any filter samples, every branch takes the row_number path. Math.Max(1,
                    // n) makes a non-sampling filter use % 1 = 0, which keeps every row. Example:
                    // n = 3 keeps rows numbered 3, 6, 9, while n = 0 or 1 keeps them all. Each
                    // derived table gets its own alias foo_j.
                    if (sampled)
                    {
                        // Nth select is 
                        //// select [selectColumns] from (SELECT row_number() over(order by <NthOrderColumn>) as __rowNumber,<tableName>.* FROM @schemaName.@tableName) foo_j where foo_j.__rowNumber % <nth> = 0
                        sqlText = $"'select {selectColumn} from (SELECT row_number() over(order by {everyNthRecordOrderingColumnName}) as {escapedRowNumberColumn},',@tableName,'.* FROM ',@schemaName,'.',@tableName,') foo_{j} where foo_{j}.{escapedRowNumberColumn} % {Math.Max(1, dataListItemsFilter.GetEveryNthRecord)} = 0'";
                    }
                    else
                    {
                        // Only reached when no filter samples. It produces a plain SELECT over the
                        // whole table.
                        sqlText = $"'SELECT {selectColumn} FROM ',@schemaName,'.',@tableName";
                    }

                    allQueries.Add(sqlText);
                }
                else // where clause present
                {
                    // A parameter whose name is already collected is skipped. If two branches use
                    // the same name, the value from the first one is bound.
                    foreach (var sqlParam in whereResult.GetMySqlParameters())
                    {
                        if (!allSqlParamsValues.Exists(x => x.ParameterName == sqlParam.ParameterName))
                            allSqlParamsValues.Add(sqlParam);
                    }

                    if (sampled)
                    {
                        // The WHERE is applied inside the derived table before numbering, so
                        // sampling counts only matching rows, ordered by the Nth-record ordering
                        // column.
                        sqlText = $"'SELECT {selectColumn} FROM ( " +     // 1. data select
                                  $"SELECT row_number() over(order by {everyNthRecordOrderingColumnName} ) as {escapedRowNumberColumn},',@tableName,'.* FROM ',@schemaName,'.',@tableName,' WHERE ',{whereResult.WhereString},' ORDER BY {everyNthRecordOrderingColumnName}) as foo_{j} WHERE foo_{j}.{escapedRowNumberColumn} % {Math.Max(1, dataListItemsFilter.GetEveryNthRecord)} = 0'";
                    }
                    else
                    {
                        sqlText = $"'SELECT {selectColumn} FROM ',@schemaName,'.',@tableName,' WHERE '," + whereResult.WhereString;
                    }
                    
                    allQueries.Add(sqlText);
                }
            }

            using (var connection = new MySqlConnection(DatabaseConnectionString))
            using (var command = connection.CreateCommand())
            {
                command.Parameters.AddRange(allSqlParamsValues.ToArray());
                // Branches are joined with the CONCAT arguments ,' UNION ALL ',. For example,
                // branches A and B become CONCAT(A,' UNION ALL ',B), which builds one statement to
                // prepare.
                command.CommandText = $"SET @SqlCmd :=CONCAT({String.Join(",' UNION ALL ',",allQueries)}); \n" +
                                      $"PREPARE dynamic_statement FROM @SqlCmd; \n" +
                                      $"EXECUTE dynamic_statement; \n" +
                                      $"DEALLOCATE PREPARE dynamic_statement; \n";

                await connection.OpenAsync(cancellationToken);
                // In a UNION ALL, the result columns take their names from the first branch.
                // GetColumnNamesInQueryResult maps those names once for all rows.
                using (var reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess, cancellationToken))
                {
                    string[] columnNamesInQueryResult = GetColumnNamesInQueryResult(reader);
                    var result = new List<IDictionary<string, object>>();
                    while (await reader.ReadAsync(cancellationToken))
                    {
                        var item = ReadRecord(columnNamesInQueryResult, reader);
                        result.Add(item);
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Reads one row by id. The id column is found by the SimplifiedName "_id" and referred to
        /// by its database name. Returns null when no row matches.
        /// </summary>
        public async Task<IDictionary<string, object>?> Read(TIdentifier id)
        {
            try
            {
                await GetColumnDefinitions();
                var cancellationToken = new CancellationToken();
                var idColumn = _columns.FirstOrDefault(x => x.ColumnDefinition.SimplifiedName == "_id");
                if (idColumn == null)
                {
                    throw new Exception("Required column _id not found");
                }
                Dictionary<string, object> item = null;
                using (var connection = new MySqlConnection(DatabaseConnectionString))
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SET @SqlCmd :=CONCAT('SELECT * FROM ',@schemaName,'.',@tableName,' WHERE ',@IDName,'=', QUOTE(@IDValue),' LIMIT 1'); PREPARE dynamic_statement FROM @SqlCmd; EXECUTE dynamic_statement; DEALLOCATE PREPARE dynamic_statement; ";
                    command.Parameters.AddWithValue("@tableName", "`" + this.TableName + "`");
                    command.Parameters.AddWithValue("@schemaName", "`" + this.SchemaName + "`");
                    command.Parameters.AddWithValue("@IDName", "`" + idColumn.Name + "`");
                    // The id is bound as a value and passed through QUOTE inside the built
                    // statement, so it reaches the WHERE as a quoted literal.
                    command.Parameters.AddWithValue("@IDValue", id);
                    await connection.OpenAsync(cancellationToken);
                    using (var reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess, cancellationToken))
                    {
                        string[] columnNamesInQueryResult = GetColumnNamesInQueryResult(reader);
                        if (await reader.ReadAsync(cancellationToken))
                        {
                           item = ReadRecord(columnNamesInQueryResult, reader);
                        }
                    }
                }
                return item;
            }
			catch (Exception ex)
            {
				throw new Exception($"Error! {ex.Message}  DataList: {this.TableName}", ex);
			}
        }

        /// <summary>
        /// Inserts one row and returns its id. newItem is changed in place by SetItemId before the
        /// insert.
        /// </summary>
        public async Task<TIdentifier> Create(IDictionary<string, object> newItem)
        {
            try
            {
                await GetColumnDefinitions();
                var cancellationToken = new CancellationToken();
                var idColumnInformation = _columns?.FirstOrDefault(x => x.ColumnDefinition?.SimplifiedName == "_id");
                if (idColumnInformation == null)
                {
                    throw new Exception("Required column _id not found");
                }
                // Fills or clears the id entry in the caller's dictionary, depending on
                // TIdentifier, before the column loop reads it.
                SetItemId(idColumnInformation, newItem);
                using (var connection = new MySqlConnection(DatabaseConnectionString))
                using (var command = connection.CreateCommand())
                {
                    // Two lists of CONCAT arguments are built side by side. Example with two
                    // columns: 'INSERT INTO
                    // ',@schemaName,'.',@tableName,'(',@ColumnName_0,',',@ColumnName_1,')' and '
                    // VALUES(',QUOTE(@ColumnValue_0),',',QUOTE(@ColumnValue_1),')'.
                    var sqlBuilderInsert = new StringBuilder("'INSERT INTO ',@schemaName,'.',@tableName,'(',");
                    var sqlBuilderValues = new StringBuilder(" 'VALUES(',");
                    int sqlParameterCounter = 0;
                    // The loop walks _columns, not newItem, so keys that match no column
                    // definition name are ignored. Only present keys become columns. For an int
                    // TIdentifier, the _id entry is present and null, so it is sent as NULL.
                    foreach (var column in _columns)
                    {
                        if (newItem.ContainsKey(column.ColumnDefinition.Name))
                        {
                            var value = newItem[column.ColumnDefinition.Name];
                            // DateTime.MinValue is treated as "no date" and stored as NULL, the
                            // same rule that Update and BulkCreate apply.
                            if(value is DateTime)
                            {
                                var val = (DateTime)value;
                                if(val == DateTime.MinValue)
                                {
                                    value = DBNull.Value;
                                }
                            }
                            command.Parameters.AddWithValue($"@ColumnName_{sqlParameterCounter}", "`" +column.Name+"`");
                            // A null value is bound as DBNull. QUOTE of a NULL parameter yields
                            // the bare word NULL, not a quoted string.
                            command.Parameters.AddWithValue($"@ColumnValue_{sqlParameterCounter}", value ?? DBNull.Value);

                            // The first parameter must not be preceded with a comma
                            if (sqlParameterCounter > 0)
                            {
                                sqlBuilderInsert.Append(",',',");
                                sqlBuilderValues.Append(",',',");
                            }
                            // Names and values share the same counter suffix, so @ColumnName_k and
                            // @ColumnValue_k always refer to the same column.
                            sqlBuilderInsert.Append($"@ColumnName_{sqlParameterCounter}");

                            //Add quote on Values
                            if (column.DataType == "bit" && value != null)
                            {
                                // A non-null value for a bit column is inserted unquoted. Every
                                // other type, and a null bit value, goes through QUOTE.
                                sqlBuilderValues.Append($"@ColumnValue_{sqlParameterCounter}");
                            }
                            else
                            {
                                sqlBuilderValues.Append($"QUOTE(@ColumnValue_{sqlParameterCounter})");
                            }

                            sqlParameterCounter++;
                        }
                    }

                    // If none of newItem's keys matched a column, this throws before any
                    // connection is opened.
                    if (sqlParameterCounter == 0)
                    {
                        throw new Exception("No data to insert");
                    }

                    command.Parameters.AddWithValue("@tableName", "`" + this.TableName + "`");
                    command.Parameters.AddWithValue("@schemaName", "`" + this.SchemaName + "`");

                    // Closes both the column list and the values list with a literal ')'.
                    sqlBuilderInsert.Append(",')'");
                    sqlBuilderValues.Append(",')'");
                    command.CommandText = $"SET @SqlCmd :=CONCAT({sqlBuilderInsert},{sqlBuilderValues}); " + "PREPARE dynamic_statement FROM @SqlCmd; EXECUTE dynamic_statement; DEALLOCATE PREPARE dynamic_statement; ";

                    await connection.OpenAsync(cancellationToken);
                    await command.ExecuteNonQueryAsync(cancellationToken);
                    // LAST_INSERT_ID is tracked per connection, so it has to run on this same open
                    // connection right after the insert. The parameters are cleared because this
                    // query uses none.
                    if (typeof(TIdentifier) == typeof(int))
                    {
                        // The auto-increment id that the server gave the new row.
                        command.Parameters.Clear();
                        command.CommandText = "SELECT LAST_INSERT_ID()";
                        return (TIdentifier)(object)Convert.ToInt32(await command.ExecuteScalarAsync(cancellationToken));
                    }
                    // For string and Guid ids, returns the value SetItemId generated or the one
                    // the caller supplied. A direct cast is used, so a stored value of a different
                    // type throws and is wrapped below.
                    return (TIdentifier)newItem[idColumnInformation.ColumnDefinition.Name];
                }
            }
			catch (Exception ex)
			{
				throw new Exception($"Error! {ex.Message}  DataList: {this.TableName}", ex);
			}
        }

        /// <summary>
        /// Inserts many rows with MySqlBulkCopy inside one transaction. Every dictionary is changed
        /// by SetItemId, and ids are returned in input order.
        /// </summary>
        public async Task<TIdentifier[]> BulkCreate(IEnumerable<IDictionary<string, object>> newItems)
        {
            try
            {
                await GetColumnDefinitions();
                var cancellationToken = new CancellationToken();
                var columnsArray = _columns?.ToArray();
                var idColumnInformation = _columns?.FirstOrDefault(x => x.ColumnDefinition?.SimplifiedName == "_id");
                if (idColumnInformation == null)
                {
                    throw new Exception("Required column _id not found");
                }

                var newItemsList = newItems.ToList();
                // Throws when the list is empty or the first item has no keys. Later items are not
                // checked this way.
                if (!newItemsList.OrEmpty().Any() || newItemsList.First().Keys.Count == 0)
                {
                    throw new Exception("Could not create empty records");
                }

                var dataTable = new DataTable();
                foreach (var newItem in newItemsList)
                {
                    SetItemId(idColumnInformation, newItem);

                    // The DataTable columns are built once, from all of _columns. DataColumn does
                    // not accept Nullable<T>, so nullable types are unwrapped. For example, int?
                    // becomes int, and DBNull still marks missing values.
                    if (dataTable.Columns.Count == 0)
                    {
                        var dataColumns = columnsArray!.Select(c => new DataColumn(c.Name, Nullable.GetUnderlyingType(c.ColumnDefinition.Type) ?? c.ColumnDefinition.Type)).ToArray();
                        dataTable.Columns.AddRange(dataColumns);
                    }

                    DataRow dataRow = dataTable.NewRow();
                    foreach (var column in columnsArray)
                    {
                        // Every column gets a value in every row. Missing keys, nulls and
                        // DateTime.MinValue all become DBNull.
                        var value = newItem.TryGetValue(column.ColumnDefinition.Name, out var v) ? v : DBNull.Value;
                        if (value is DateTime val && val == DateTime.MinValue)
                        {
                            value = DBNull.Value;
                        }
                        dataRow[column.Name] = value ?? DBNull.Value;
                    }

                    dataTable.Rows.Add(dataRow);
                }

                using (var connection = new MySqlConnection(DatabaseConnectionString))
                {
                    await connection.OpenAsync(cancellationToken);

                    using (var transaction = connection.BeginTransaction())
                    {
                        // The destination is backtick-quoted here directly in C#, because bulk
                        // copy does not go through the CONCAT/PREPARE path.
                        var bulkCopy = new MySqlBulkCopy(connection, transaction)
                        {
                            DestinationTableName = $"`{SchemaName}`.`{TableName}`"
                        };
                        await bulkCopy.WriteToServerAsync(dataTable, cancellationToken);

                        // Commits only after the whole DataTable is written. An exception before
                        // this point disposes the transaction without committing.
                        await transaction.CommitAsync(cancellationToken);

                        // Ids are read back from the caller's dictionaries. Unlike Create, no
                        // LAST_INSERT_ID query is made, so for int ids the values are whatever
                        // SetItemId left there.
                        return newItemsList.Select(x => SafeDictionaryValues.GetSafeObjectValue<TIdentifier>(x, idColumnInformation.ColumnDefinition.Name)).ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error! {ex.Message}  DataList: {this.TableName}", ex);
            }
        }

        /// <summary>
        /// Prepares the id entry of a new item. A string id is read as a Guid, and when that gives
        /// no value or Guid.Empty, a new Guid is written as its string form. A Guid id gets a new
        /// Guid under the same rule. An int id is always set to null.
        /// </summary>
        private static void SetItemId(ColumnInformation idColumnInformation, IDictionary<string, object> newItem)
        {
            if (typeof(TIdentifier) == typeof(string))
            {
                var value = SafeDictionaryValues.GetSafeGuidValue(newItem, idColumnInformation.ColumnDefinition.Name).GetValueOrDefault();
                if (value == default)
                {
                    newItem[idColumnInformation.ColumnDefinition.Name] = Guid.NewGuid().ToString();
                }
            }
            if (typeof(TIdentifier) == typeof(Guid))
            {
                Guid value = SafeDictionaryValues.GetSafeGuidValue(newItem, idColumnInformation.ColumnDefinition.Name).GetValueOrDefault();
                if (value == default)
                {
                    newItem[idColumnInformation.ColumnDefinition.Name] = Guid.NewGuid();
                }
            }
            if (typeof(TIdentifier) == typeof(int))
            {
                //on MySQL, primary key _id is auto increment, don't try to insert ID for insert
                newItem[idColumnInformation.ColumnDefinition.Name] = null;
            }
        }

        /// <summary>
        /// Updates the given keys of one row. The _id column and columns with a negative
        /// ColumnNumber are never written.
        /// </summary>
        public async Task Update(TIdentifier id, IDictionary<string, object> updatedItem)
        {
            try
            {
                await GetColumnDefinitions();
                var cancellationToken = new CancellationToken();
                var idColumnInformation = _columns.FirstOrDefault(x=>x.ColumnDefinition.SimplifiedName == "_id");
                if (idColumnInformation == null)
                {
                    throw new Exception("Required column _id not found");
                }
                using (var connection = new MySqlConnection(DatabaseConnectionString))
                using (var command = connection.CreateCommand())
                {
                    // Example for keys name and qty: CONCAT('UPDATE ',@schemaName,'.',@tableName,'
                    // SET ',@ColumnName_0,' = ',QUOTE(@ColumnValue_0),',',@ColumnName_1,' =
                    // ',QUOTE(@ColumnValue_1),' WHERE ',@IDName,' = ', QUOTE(@IDValue)).
                    var sqlBuilder = new StringBuilder("CONCAT('UPDATE ',@schemaName,'.',@tableName,' SET ',");
                    int sqlParameterCounter = 0;
                    foreach (var column in _columns)
                    {
                        if (column.ColumnDefinition.SimplifiedName != "_id" 
                            && updatedItem.ContainsKey(column.ColumnDefinition.Name)
                            && column.ColumnDefinition.ColumnNumber >= 0)
                        {
                            // DateTime.MinValue becomes NULL, and null becomes DBNull, the same as
                            // in Create.
                            var value = updatedItem[column.ColumnDefinition.Name];
                            if (value is DateTime)
                            {
                                var val = (DateTime)value;
                                if (val == DateTime.MinValue)
                                {
                                    value = DBNull.Value;
                                }
                            }
                            command.Parameters.AddWithValue($"@ColumnName_{sqlParameterCounter}", "`" + column.Name + "`");
                            command.Parameters.AddWithValue($"@ColumnValue_{sqlParameterCounter}", value ?? DBNull.Value);

                            // The first parameter must not be preceded with a comma
                            if (sqlParameterCounter > 0)
                            {
                                sqlBuilder.Append(",',',");
                            }
                            if(column.DataType == "bit" && value != null)
                            {
                                // A non-null bit value is assigned unquoted. All other types, and
                                // a null bit value, go through QUOTE.
                                sqlBuilder.Append($"@ColumnName_{sqlParameterCounter},' = ',@ColumnValue_{sqlParameterCounter}");
                            }
                            else
                            {
                                sqlBuilder.Append($"@ColumnName_{sqlParameterCounter},' = ',QUOTE(@ColumnValue_{sqlParameterCounter})");
                            }
                            

                            sqlParameterCounter++;
                        }
                    }

                    // Unlike Create, which throws when no key matches, Update just returns without
                    // opening a connection.
                    if (sqlParameterCounter == 0)
                    {
                        // No data to update.
                        return;
                    }

                    //add id at the end
                    sqlBuilder.Append(",' WHERE ',@IDName,' = ', QUOTE(@IDValue))");
                    // The parameters are added after the command text. That is fine, because they
                    // are only bound when the command executes.
                    command.CommandText = $"SET @SqlCmd :={sqlBuilder}; " + "PREPARE dynamic_statement FROM @SqlCmd; EXECUTE dynamic_statement; DEALLOCATE PREPARE dynamic_statement; ";

                    command.Parameters.AddWithValue("@tableName", "`" + this.TableName + "`");
                    command.Parameters.AddWithValue("@schemaName", "`" + this.SchemaName + "`");
                    command.Parameters.AddWithValue("@IDName", "`" + idColumnInformation.Name + "`");
                    command.Parameters.AddWithValue("@IDValue", id);

                    await connection.OpenAsync(cancellationToken);
                    await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
			catch (Exception ex)
			{
				throw new Exception($"Error! {ex.Message}  DataList: {this.TableName}", ex);
			}
        }

        /// <summary>
        /// Deletes the row whose id column equals id. The id is QUOTEd inside the built statement,
        /// as in Read.
        /// </summary>
        public async Task Delete(TIdentifier id)
        {
            try
            {
                await GetColumnDefinitions();
                var cancellationToken = new CancellationToken();
                var idColumnInformation = _columns.FirstOrDefault(x => x.ColumnDefinition.SimplifiedName == "_id");
                if (idColumnInformation == null)
                {
                    throw new Exception("Required column _id not found");
                }
                using (var connection = new MySqlConnection(DatabaseConnectionString))
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SET @SqlCmd :=CONCAT('DELETE FROM ',@schemaName,'.',@tableName,' WHERE ',@IDName,'=', QUOTE(@IDValue)); PREPARE dynamic_statement FROM @SqlCmd; EXECUTE dynamic_statement; DEALLOCATE PREPARE dynamic_statement; ";
                    command.Parameters.AddWithValue("@tableName", "`" + this.TableName + "`");
                    command.Parameters.AddWithValue("@schemaName", "`" + this.SchemaName + "`");
                    command.Parameters.AddWithValue("@IDName", "`" + idColumnInformation.Name + "`");
                    command.Parameters.AddWithValue("@IDValue", id);
                    await connection.OpenAsync(cancellationToken);
                    await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
			catch (Exception ex)
			{
				throw new Exception($"Error! {ex.Message}  DataList: {this.TableName}", ex);
			}
        }

        /// <summary>
        /// Deletes every row whose id appears in the id column of the rows returned by itemsQuery.
        /// The text of itemsQuery is inserted into the statement exactly as written. It must
        /// produce a column with the id column's database name.
        /// </summary>
        public async Task Delete(string itemsQuery)
        {
            try
            {
                await GetColumnDefinitions();
                var cancellationToken = new CancellationToken();
                var idColumnInformation = _columns.FirstOrDefault(x => x.ColumnDefinition.SimplifiedName == "_id");
                if (idColumnInformation == null)
                    throw new Exception("Required column _id not found");

                using (var connection = new MySqlConnection(DatabaseConnectionString))
                using (var command = connection.CreateCommand())
                {
                    // Wrapping itemsQuery in the derived table t lets it read the same table that
                    // is being deleted from. MySQL rejects that in a direct subquery of a DELETE.
                    command.CommandText = $"DELETE FROM `{SchemaName}`.`{TableName}` WHERE `{idColumnInformation.Name}` IN "
                        + $"(SELECT `{idColumnInformation.Name}` FROM ({itemsQuery}) as t)";
                    await connection.OpenAsync(cancellationToken);
                    await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error! {ex.Message}  DataList: {this.TableName}", ex);
            }
        }

		/// <summary>
		/// Core of all filtered reads. It builds a SELECT, optionally sampled by row number, adds
		/// ORDER BY and LIMIT, and returns the rows as dictionaries. A null filter throws.
		/// </summary>
		private async Task<IEnumerable<IDictionary<string, object>>> GetWithFilter(DataListItemsFilter dataListItemsFilter, 
            string[]? selectColumns, int offset, int limit, string orderByColumn="_id",
            bool useDescendingOrder = false)
        {
            if (dataListItemsFilter == null)
            {
                throw new Exception("DataListItemsFilter is missing");
            }
            await GetColumnDefinitions();
            var cancellationToken = new CancellationToken();
            // build where query
            var allSqlParams = new List<MySqlParameter>()
            {
                new MySqlParameter("@schemaName","`" +SchemaName+ "`"),
                new MySqlParameter("@tableName", "`" + TableName+"`")
            };

            // A null selectColumns means "*". Otherwise, only names matching a database column
            // name in _columns are kept.
            var colsToSelect = selectColumns == null
                ? new[] { "*" }
                : selectColumns.OrEmpty().Where(c => _columns.Any(x => x.Name == c)).ToArray();

            var tableSelectColumn = PrepareSelectColumns(colsToSelect);
            const string rowNumberColumn = "__rowNumber";
            // With an explicit column list and sampling, __rowNumber is added so the outer select
            // can read it from the derived table.
            if (tableSelectColumn != "*" && dataListItemsFilter.GetEveryNthRecord > 1)
            {
                tableSelectColumn = tableSelectColumn + "," + MySqlIdentifierHelper.EscapeColumnOrTableName(rowNumberColumn);
            }

            string sqlText = "";
            var whereResult = dataListItemsFilter.GetWhereClause(_columns);

            var everyNthRecordOrderingColumnName = MySqlIdentifierHelper.EscapeColumnOrTableName(dataListItemsFilter.GetEveryNthRecordOrderingColumnName);
            var escapedRowNumberColumn = MySqlIdentifierHelper.EscapeColumnOrTableName(rowNumberColumn);
            if (string.IsNullOrWhiteSpace(whereResult.WhereString))
            {
                // Example: GetEveryNthRecord = 4 over 10 rows keeps rows 4 and 8 in the ordering
                // column's order. Values of 0 or 1 skip numbering entirely.
                if (dataListItemsFilter.GetEveryNthRecord > 1)
                {
                    // Nth select is 
                    //// select [selectColumns] from (SELECT row_number() over(order by <NthOrderColumn>) as __rowNumber,<tableName>.* FROM @schemaName.@tableName) foo where foo.__rowNumber % <nth> = 0
                    sqlText = $"'select {tableSelectColumn} " +
                              $"from (SELECT row_number() over(order by {everyNthRecordOrderingColumnName}) as {escapedRowNumberColumn},',@tableName,'.* FROM ',@schemaName,'.',@tableName,') foo where foo.{escapedRowNumberColumn} % {dataListItemsFilter.GetEveryNthRecord} = 0'";
                }
                else
                {
                    sqlText = $"'SELECT {tableSelectColumn} FROM ',@schemaName,'.',@tableName";
                }
            }
            else
            {
                // The filter's parameters are needed only when a WHERE clause exists, so they are
                // added only on this branch.
                allSqlParams.AddRange(whereResult.GetMySqlParameters());

                if (dataListItemsFilter.GetEveryNthRecord > 1)
                {
                    // The WHERE is applied before numbering, so every Nth matching row is taken,
                    // not every Nth row of the table.
                    sqlText = $"'SELECT {tableSelectColumn} FROM ( " +     // 1. data select
                              $"SELECT row_number() over(order by {everyNthRecordOrderingColumnName} ) as {escapedRowNumberColumn},',@tableName,'.* FROM ',@schemaName,'.',@tableName,' WHERE ',{whereResult.WhereString},' ORDER BY {everyNthRecordOrderingColumnName}) as foo" +
                              $" WHERE foo.{escapedRowNumberColumn} % {dataListItemsFilter.GetEveryNthRecord} = 0'";
                }
                else
                {
                    sqlText = $"'SELECT {tableSelectColumn} FROM ',@schemaName,'.',@tableName,' WHERE '," + whereResult.WhereString;
                }
            }

            // Gives an empty string when offset and limit are both 0, so no LIMIT is added.
            var limitVal = PrepareLimitStatement(offset, limit);
            var escapedOrderByColumn = MySqlIdentifierHelper.EscapeColumnOrTableName(orderByColumn);
            // The ORDER BY is added after the whole select, including around the sampled derived
            // table. orderByColumn is escaped but not checked against _columns. Example: offset
            // 20, limit 10, descending gives ORDER BY <column> desc LIMIT 20,10.
            var sortingText = $"' ORDER BY {escapedOrderByColumn} {(useDescendingOrder? "desc":"")} {limitVal} '";

            using (var connection = new MySqlConnection(DatabaseConnectionString))
            using (var command = connection.CreateCommand())
            {
                command.Parameters.AddRange(allSqlParams.ToArray());
                // The select text and the sorting text are joined into one CONCAT and run through
                // the same prepare, execute and deallocate sequence.
                command.CommandText = $"SET @SqlCmd :=CONCAT({sqlText},{sortingText}); \n" +
                                      $"PREPARE dynamic_statement FROM @SqlCmd; \n" +
                                      $"EXECUTE dynamic_statement; \n" +
                                      $"DEALLOCATE PREPARE dynamic_statement; \n";

                await connection.OpenAsync(cancellationToken);
                using (var reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess, cancellationToken))
                {
                    string[] columnNamesInQueryResult = GetColumnNamesInQueryResult(reader);
                    var result = new List<IDictionary<string, object>>();
                    while (await reader.ReadAsync(cancellationToken))
                    {
                        var item = ReadRecord(columnNamesInQueryResult, reader);
                        result.Add(item);
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Loads the column metadata for SchemaName.TableName unless _columns already holds at
        /// least one entry.
        /// </summary>
        private async Task GetColumnDefinitions()
        {
            if (_columns != null && _columns.Any())
            {
                return;
            }
            var cancellationToken = new CancellationToken();
            var columns = new List<ColumnInformation>();
            using var connection = new MySqlConnection(DatabaseConnectionString);
            using var command = connection.CreateCommand();
            // Here the names are compared as string values in INFORMATION_SCHEMA, so they are
            // bound without backticks.
            command.CommandText = "SELECT c.COLUMN_NAME,c.ORDINAL_POSITION, c.DATA_TYPE, c.IS_NULLABLE,c.CHARACTER_MAXIMUM_LENGTH, c.NUMERIC_PRECISION ,c.NUMERIC_SCALE" +
                " FROM INFORMATION_SCHEMA.COLUMNS as c WHERE table_name = @tableName AND table_schema = @schemaName ORDER BY c.ORDINAL_POSITION";
            command.Parameters.AddWithValue("@tableName", TableName);
            command.Parameters.AddWithValue("@schemaName", SchemaName);
            await connection.OpenAsync(cancellationToken);
            using (var reader = await command.ExecuteReaderAsync(cancellationToken))
            {
                while (await reader.ReadAsync(cancellationToken))
                {
                    // counter walks the SELECT list by position, so the reads below must stay in
                    // the same order as the selected columns.
                    int counter = -1;
                    string columnName = reader.GetString(++counter);
                    int columnPosition = reader.GetInt32(++counter);
                    string sqlDataType = reader.GetString(++counter);
                    bool isNullable = reader.GetString(++counter) == "YES";
                    long? characterMaxLength = null;
                    if (!reader.IsDBNull(++counter))
                    {
                        // CHARACTER_MAXIMUM_LENGTH is null for non-character types and can exceed
                        // the int range, so it is converted to long.
                        characterMaxLength = Convert.ToInt64(reader.GetValue(counter));
                    }
                    byte? numericPrecision = null;
                    // Precision and scale are null for non-numeric types, which leaves these bytes
                    // null.
                    if (!reader.IsDBNull(++counter))
                    {
                        numericPrecision = reader.GetByte(counter);
                    }
                    byte? numericScale = null;
                    if (!reader.IsDBNull(++counter))
                    {
                        numericScale = Convert.ToByte(reader.GetInt32(counter));
                    }
                    // The data type and nullability decide the CLR type of the column definition.
                    // ColumnNumber comes from the ordinal position.
                    var columnType = GetColumnType(sqlDataType, isNullable);
                    var columnDefinition = ColumnDefinitionFactory.GetColumnDefinition(columnName, columnType, !isNullable, characterMaxLength,
                        columnPosition);
                    columns.Add(new ColumnInformation(columnName, sqlDataType, isNullable, characterMaxLength, numericPrecision,
                        numericScale, columnDefinition));
                };
            }
            // Assigned only after every row has been read. If the query fails, _columns stays as
            // it was, and the next call tries again.
            _columns = columns;
        }

        /// <summary>
        /// Maps a MySQL DATA_TYPE name to a CLR type. Value types become nullable when the column
        /// is nullable. Every tinyint counts as bool. float maps to double. date maps to the
        /// NodaTime LocalDate whatever its nullability. Any type not listed maps to object.
        /// </summary>
        private Type GetColumnType(string sqlDataType, bool isNullable)
        {
            switch (sqlDataType)
            {
                case "bigint":
                    return isNullable ? typeof(long?) : typeof(long);
                case "binary":
                    return typeof(byte[]);
                case "bit":
                    return isNullable ? typeof(bool?) : typeof(bool);
                case "blob":
                    return typeof(byte[]);
                case "char":
                    return typeof(string);
                case "date":
                    return typeof(LocalDate);
                case "datetime":
                    return isNullable ? typeof(DateTime?) : typeof(DateTime);
                case "decimal":
                    return isNullable ? typeof(decimal?) : typeof(decimal);
                case "double":
                    return isNullable ? typeof(double?) : typeof(double);
                case "float":
                    return isNullable ? typeof(double?) : typeof(double);
                case "int":
                    return isNullable ? typeof(int?) : typeof(int);
                case "json":
                    return typeof(string);
                case "longblob":
                    return typeof(byte[]);
                case "longtext":
                    return typeof(string);
                case "mediumblob":
                    return typeof(byte[]);
                case "smallint":
                    return isNullable ? typeof(short?) : typeof(short);
                case "text":
                    return typeof(string);
                case "time":
                    return isNullable ? typeof(TimeSpan?) : typeof(TimeSpan);
                case "timestamp":
                    return isNullable ? typeof(DateTime?) : typeof(DateTime);
                case "tinyint":
                    return isNullable ? typeof(bool?) : typeof(bool);
                case "varbinary":
                    return typeof(byte[]);
                case "varchar":
                    return typeof(string);
                case "mediumtext":
                    return typeof(string);
                default:
                    return typeof(object);
            }
        }

        /// <summary>
        /// Negative offset or limit throws. Example: offset 5, limit 0 gives " LIMIT
        /// 5,9223372036854775807", which means "from row 5 onward". Offset 0, limit 10 gives "
        /// LIMIT 0,10".
        /// </summary>
        private static String PrepareLimitStatement(int offset, int limit)
        {
            if (offset < 0 || limit < 0)
            {
                throw new Exception("'offset' and 'limit' could not be negative");
            }
            string limitText = "";
            if (offset > 0 || limit > 0)
            {
                limitText = $" LIMIT {offset},{((limit > 0) ? limit.ToString() : Int64.MaxValue.ToString())}";
            }
            return limitText;
        }

        /// <summary>
        /// A single "*" is passed through unchanged. Any other list has each name escaped and is
        /// joined with commas.
        /// </summary>
        private static string PrepareSelectColumns(IEnumerable<string> columns)
        {
            var colsList = columns.ToList();
            if (colsList.Count == 1 && colsList[0] == "*")
                return "*";
            return String.Join(",", colsList.Select(c => MySqlIdentifierHelper.EscapeColumnOrTableName(c)));
        }

        /// <summary>
        /// Maps each result column to its column definition name, in result order. __rowNumber
        /// keeps its own name. A result column that matches no database column name leaves a null
        /// entry.
        /// </summary>
        private string[] GetColumnNamesInQueryResult(DbDataReader reader)
        {
            var arr = new string[reader.FieldCount];
            for (int i = 0; i < reader.FieldCount; i++)
            {
                var dbColumnName = reader.GetName(i);
                if (dbColumnName == "__rowNumber")
                {
                    arr[i] = "__rowNumber";
                    continue;
                }
                var dataListColumnInformation = _columns.FirstOrDefault(x => x.Name == dbColumnName);
                if (dataListColumnInformation != null)
                {
                    arr[i] = dataListColumnInformation.ColumnDefinition.Name;
                }
            }
            return arr;
        }

        /// <summary>
        /// Builds a case-insensitive dictionary from the current row. Dictionary.Add throws on a
        /// null key, which comes from an unmapped result column. It also throws on a duplicate name
        /// that differs only by case.
        /// </summary>
        private Dictionary<string, Object> ReadRecord(string[] columnNamesInQueryResult, DbDataReader reader)
        {
            // The set of boolean column names is rebuilt on every call, that is, once per row. bit
            // and tinyint columns are both treated as boolean.
            var booleanColumnNames = _columns.Where(x => x.DataType == "bit" || x.DataType == "tinyint")
                .Select(x => x.ColumnDefinition.Name).ToHashSet();
            Object[] values = new Object[reader.FieldCount];
            reader.GetValues(values);
            var item = new Dictionary<string, object>(reader.FieldCount, StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                var columnName = columnNamesInQueryResult[i];
                // DBNull becomes null, so the type checks below never see DBNull.
                item.Add(columnName, DBNull.Value == values[i] ? null : values[i]);
                if(item[columnName] is DateTime)
                {
                    var dt = (DateTime)item[columnName];
                    // Only the Kind is changed to Utc. The clock value stays as the server
                    // returned it.
                    item[columnName] = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                }
                else if(item[columnName] is decimal)
                {
                    var d = (decimal)item[columnName];
                    // Example: 12.500m becomes 12.5m, and 3.000m becomes 3m. The numeric value is
                    // unchanged.
                    item[columnName] = d / 1.0000000000000000000000000000m; // removes trailing zeros
                }
                else
                {
                    // boolean source data is stored in a bit (1 or 0) in MYSQL - so we will convert it back here - as BIT and TINYINT are the same in MYSQL
                    if (booleanColumnNames.Contains(columnName))
                    {
                        var value = item[columnName];
                        // Any nonzero value becomes true and zero becomes false. A null value
                        // stays null.
                        if (value != null) item[columnName] = Convert.ToBoolean(value);
                    }
                }
            }
            return item;
        }

        public override string ToString()
        {
            return this.DatabaseConnectionString;
        }

        /// <summary>
        /// Runs raw statements in one transaction. Statements starting with "select", in any case
        /// and with no leading whitespace, run as a scalar and record -1. All others record their
        /// affected row count. The scalars array holds only the select results, in order, so its
        /// indexes do not line up with the statement indexes.
        /// </summary>
        public async Task<(int[] numAffectedRecords, object[] scalars)> ExecuteSQL(string[] sqlStatements, int commandTimeout = 30)
        {
            int[] numAffectedRecords = new int[sqlStatements.Length];
            var scalarResults = new List<object>();

            using (var connection = new MySqlConnection(DatabaseConnectionString))
            {
                await connection.OpenAsync();

                var myTrans = await connection.BeginTransactionAsync();
                // Declared outside the loop so the catch can report which statement failed. If i
                // equals the number of statements, the failure happened during the commit.
                var i = 0;
                try
                {
                    for (i = 0; i < sqlStatements.Length; i++)
                    {
                        using (var command = connection.CreateCommand())
                        {

                            command.Transaction = myTrans;
                            command.CommandText = sqlStatements[i];
                            command.CommandTimeout = commandTimeout;
                            // Only the first column of the first row is kept from each select.
                            if (sqlStatements[i].ToLower().StartsWith("select"))
                            {
                                var scalar = await command.ExecuteScalarAsync();
                                scalarResults.Add(scalar);
                                numAffectedRecords[i] = -1; 
                            }
                            else
                            {
                                numAffectedRecords[i] = await command.ExecuteNonQueryAsync();
                            }
                        }
                    }

                    await myTrans.CommitAsync();
                }
                catch (Exception ex)
                {
                    try
                    {
                        // Logs the failing statement before rolling back. The rollback still runs
                        // when no logger was given.
                        this._errorLogger?.AddToErrorLog(ex, $"Error running SQL statement on table '{TableName}': {(i < sqlStatements.Length ? sqlStatements[i] : "COMMIT")} \r\n\r\n{ex.Message}", "Please check the parameters, accessibility to the database and try again.");
                        await myTrans.RollbackAsync();
                    }
                    catch (MySqlConnector.MySqlException exRollback)
                    {
                        // This catch block will handle any errors that may have occurred
                        // on the server that would cause the rollback to fail, such as
                        // a closed connection.
                        if (myTrans.Connection != null)
                        {
                            this._errorLogger?.AddToErrorLog(ex, $"An exception of type {exRollback.GetType()} was encountered while attempting to roll back the transaction.  Error was: {exRollback.Message}");
                        }
                    }
                    // Rethrows the original exception with its stack trace, without the table-name
                    // wrapping used by the other methods.
                    throw;
                }
                finally
                {
                    // The connection is closed whether the statements succeed or fail, before the
                    // using block disposes it.
                    await connection.CloseAsync();
                }
                return (numAffectedRecords, scalarResults.ToArray());
            }
        }
    }
}
