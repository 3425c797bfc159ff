/*
 * Maps one SQL Server table or view onto dictionary records keyed by column definition names.
 * Every query path first calls FillColumnDefinitions, which reads the column layout once from
 * sys.columns and INFORMATION_SCHEMA and caches it in Columns. That cache supplies the quoted
 * database names, the T-SQL type declarations for sp_executesql parameters, and the mapping from
 * result column names back to record keys. Statements are built as text in a T-SQL variable, with
 * identifiers passed through quotename and values bound as typed parameters. Rows come back
 * through GetColumnNamesInQueryResult and ReadRecord, and writes fill ids through SetItemId before
 * inserting.
 */
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.Core.DataSource;
using TELTATRO.CRUD.Core.Extensions;
using TELTATRO.Data.Core.Dictionaries;
using TELTATRO.Data.Core.QueryParameters;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.Common.Logging;
using System.Data;
using System.Data.Common;
using System.Text;
using Microsoft.Data.SqlClient;
using NodaTime;

#pragma warning disable CS8625

namespace TELTATRO.CRUD.SQL
{
    /// <summary>
    /// TIdentifier decides how SetItemId fills the _id column: string and Guid ids get a new Guid
    /// when empty, and int ids are left null for the database to assign. Columns is cached on first
    /// use and never refreshed, so a change to the table's layout is only seen by a new instance.
    /// </summary>
    public class SQLDataSource<TIdentifier> : IDataSource<TIdentifier>, IRepository<TIdentifier>, IColumnOperations
    {
        /// <summary>
        /// Alias for the row_number() column added by every-Nth sampling. It is not one of the
        /// table's Columns, so GetColumnNamesInQueryResult and GetOrderByColumnSql pass it through
        /// by name instead of looking it up.
        /// </summary>
        private const string ROW_NUMBER_COLUMN_NAME = "__rowNumber";

        private readonly IErrorLogger _errorLogger;
        /// <summary>
        /// Schema and table reach the dynamic SQL only as parameters wrapped in quotename; the bulk
        /// copy destination quotes them the same way.
        /// </summary>
        protected readonly string _schemaName;
        protected readonly string _tableName;

        /// <summary>
        /// Always false, so AddColumns returns a completed task and its throw is never reached.
        /// </summary>
        public bool CanCreateColumns { get { return false; } }

        public bool IsFriendlyIDRequired { get { return false; } }

        /// <summary>
        /// Null until FillColumnDefinitions runs. After that it holds every column in ordinal
        /// position order, and the insert, update, bulk copy and result mapping all depend on that
        /// order.
        /// </summary>
        internal ColumnInformation[] Columns { get; private set; }

        /// <summary>
        /// The configured connection string is only a key/value container. Both the table name and
        /// the real database connection string are read out of it, and the outer string itself is
        /// never used to connect.
        /// </summary>
        public SQLDataSource(IDataSourceConfiguration configuration, IErrorLogger errorLogger)
        {
            _errorLogger = errorLogger;

            var connectionStringBuilder = new DbConnectionStringBuilder()
            {
                ConnectionString = configuration.ConnectionString
            };

            connectionStringBuilder.TryGetValue("TableName", out var tableNameObj);

            // When the TableName key is absent, tableNameObj stays null and Convert.ToString of a
            // null object gives an empty string. That empty string is what triggers the exception
            // below.
            string fullTableNameWithoutDatabase = Convert.ToString(tableNameObj);

            if (string.IsNullOrEmpty(fullTableNameWithoutDatabase))
            {
                throw new Exception("Table name must be included in the connection string.  Use SQLDataSourceConfiguration to build the connection string");
            }

            // A name without a dot goes into the dbo schema. With a dot, the first segment is the
            // schema and the second is the table; for example, "sales.Orders" gives schema "sales"
            // and table "Orders".
            if (!fullTableNameWithoutDatabase.Contains("."))
            {
                _schemaName = "dbo";
                _tableName = fullTableNameWithoutDatabase;
            }
            else
            {
                var parts = fullTableNameWithoutDatabase?.Split('.');
                _schemaName = parts[0];
                _tableName = parts[1];
            }

            // The connection string used for every query is stored separately under its own key.
            // If that key is missing, the value becomes an empty string.
            connectionStringBuilder.TryGetValue("DatabaseConnectionString", out var databaseConnectionStringObj);
            DatabaseConnectionString = Convert.ToString(databaseConnectionStringObj);
        }

        /// <summary>
        /// Loads the layout if it is not cached yet and returns only the column definitions, in
        /// ordinal order. Failures are logged and rethrown wrapped with the table name, the same
        /// pattern most public methods here follow.
        /// </summary>
        public async Task<IEnumerable<IColumnDefinition>> GetColumns()
        {
            try
            {
                await FillColumnDefinitions();
                return Columns?.Select(x => x.ColumnDefinition);
            }
            catch (Exception ex)
            {
                _errorLogger?.AddToErrorLog(ex);
                throw new Exception("Error! " + ex.Message + "  DataList: " + _tableName, ex);
            }
        }

        public Task AddColumns(IEnumerable<IColumnDefinition> columnDefinitions)
        {
            if (!CanCreateColumns)
            {
                return Task.CompletedTask;
            }

            throw new NotSupportedException("Adding columns is not supported by this data source.");
        }

        /// <summary>
        /// Unfiltered listing through the filtered path with an empty filter. A null offset becomes
        /// 0 and a null limit becomes 0, and PrepareOffsetFetchStatement treats a limit of 0 as no
        /// fetch clause, so every row from the offset on is returned.
        /// </summary>
        public Task<IEnumerable<IDictionary<string, object>>> GetAll
            (int? offset = null,
            int? limit = null,
            string orderByColumn = "_id",
            bool useDescendingOrder = false)
        {
            return GetWithFilter(new DataListItemsFilter(), offset: offset ?? 0, limit: limit ?? 0, orderByColumn: orderByColumn, useDescendingOrder: useDescendingOrder);
        }

        /// <summary>
        /// Returns every row whose column equals fieldValue. fieldName is matched against the
        /// column definition name, and the database name of the matched column is what gets quoted
        /// into the statement.
        /// </summary>
        public async Task<IEnumerable<IDictionary<string, object>>> GetAll(string fieldName, object fieldValue)
        {
            try
            {
                await FillColumnDefinitions();

                // A default token is never cancelled, so the awaits below always run until they
                // complete or fail.
                CancellationToken cancellationToken = new CancellationToken();

                // An unknown field name throws here, before any connection is opened.
                var columnInformation = Columns?.FirstOrDefault(x => x.ColumnDefinition?.Name == fieldName);

                if (columnInformation == null)
                {
                    throw new Exception("Column not found " + fieldName);
                }

                var result = new List<IDictionary<string, object>>();

                using (var connection = new SqlConnection(DatabaseConnectionString))
                using (var command = connection.CreateCommand())
                {
                    // The outer batch builds the select in @SqlCmd, quoting schema, table and
                    // field with quotename. sp_executesql then runs it with the value bound to
                    // @FieldValueVariable, declared in @ExecParams with the column's own T-SQL
                    // type so the comparison uses the column's type.
                    command.CommandText = $@"
                            declare @SqlCmd nvarchar(max) =
                                'select * from ' + quoteName(@SchemaName) + '.' + quotename(@TableName)
                                + ' where ' + quotename(@FieldName) + ' = @FieldValueVariable;'
                            exec sp_executesql @SqlCmd, @ExecParams, @FieldValueVariable = @FieldValue;";
                    command.Parameters.AddWithValue("@SchemaName", _schemaName);
                    command.Parameters.AddWithValue("@TableName", _tableName);
                    command.Parameters.AddWithValue("@FieldName", columnInformation.Name);
                    command.Parameters.AddWithValue("@FieldValue", fieldValue);
                    command.Parameters.AddWithValue("@ExecParams", $"@FieldValueVariable {columnInformation.DataTypeDeclaration}");
                    await connection.OpenAsync(cancellationToken);
                    // SequentialAccess is compatible with ReadRecord because ReadRecord reads all
                    // fields of a row in one GetValues call, in column order.
                    using (var reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess, cancellationToken))
                    {
                        // The name mapping is computed once per result set and reused for every
                        // row.
                        var columnNamesInQueryResult = GetColumnNamesInQueryResult(reader);
                        while (await reader.ReadAsync(cancellationToken))
                        {
                            var record = ReadRecord(columnNamesInQueryResult, reader);
                            result.Add(record);
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                _errorLogger?.AddToErrorLog(ex);
                throw new Exception("Error! " + ex.Message + "  DataList: " + _tableName, ex);
            }
        }

        /// <summary>
        /// Counts every row of the table with no filter. The cast holds because count(*) returns an
        /// int.
        /// </summary>
        public async Task<int> GetCount()
        {
            CancellationToken cancellationToken = new CancellationToken();
            using (var connection = new SqlConnection(DatabaseConnectionString))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = $@"
                        declare @SqlCmd nvarchar(max) = 'select count(*) from ' + quoteName(@SchemaName) + '.' + quotename(@TableName)
                        exec sp_executesql @SqlCmd;";
                command.Parameters.AddWithValue("@SchemaName", _schemaName);
                command.Parameters.AddWithValue("@TableName", _tableName);
                await connection.OpenAsync(cancellationToken);
                return (int)await command.ExecuteScalarAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Counts rows that match the filter's where clause; every-Nth sampling keeps one row in N.
        /// It falls back to the plain count twice: before building the where clause when
        /// there are no expressions and no sampling, and again when the expressions produce an
        /// empty WhereString.
        /// </summary>
        public async Task<int> GetCount(DataListItemsFilter dataListItemsFilter)
        {
            if (dataListItemsFilter.GetEveryNthRecord <= 1 && (dataListItemsFilter.ExpressionGroup?.Expressions == null || dataListItemsFilter.ExpressionGroup.Expressions.Length == 0))
            {
                return await GetCount();
            }

            await FillColumnDefinitions();

            var cancellationToken = new CancellationToken();
            var whereClause = dataListItemsFilter.GetWhereClause(Columns);

            // if no expressions came out, we can do a normal count
            if (string.IsNullOrWhiteSpace(whereClause.WhereString))
            {
                if (dataListItemsFilter.GetEveryNthRecord <= 1)
                {
                    return await GetCount();
                }

                return await GetCount() / dataListItemsFilter.GetEveryNthRecord;
            }

            // GetParameters returns three parts. The first is the value assignments to append to
            // the sp_executesql call, the second is the declarations joined into @ExecParams, and
            // the third is the SqlParameters that carry the actual values on the outer command.
            var (variablesValues, variablesDeclaration, sqlParameters) = whereClause.GetParameters();

            // The schema, table and @ExecParams parameters are added next to the where clause
            // parameters. All of them must be on the same command, because the outer batch refers
            // to each of them.
            var sqlParams = new List<SqlParameter>(sqlParameters)
            {
                new SqlParameter("@SchemaName", _schemaName),
                new SqlParameter("@TableName", _tableName),
                new SqlParameter("@ExecParams", string.Join(",", variablesDeclaration))
            };

            using var connection = new SqlConnection(DatabaseConnectionString);
            using var command = connection.CreateCommand();
            command.Parameters.AddRange(sqlParams.ToArray());

            // sp_executesql needs a comma after @ExecParams only when value assignments follow it.
            var comma = (new List<string>(variablesValues)).Count > 0 ? ", " : "";

            // A long where text is cut into pieces. Each piece is declared as its own
            // nvarchar(max) variable and the variables are added back together inside @SqlCmd; for
            // example, three pieces give @st0, @st1 and @st2, summed as @st0 + @st1 + @st2.
            var splitStatements = SplitWhereClauseToStatements(whereClause);
            var splitDeclarationRows = string.Join(";\n\n", splitStatements.Select((q, index) => $"declare @st{index} nvarchar(max) = {q}"));
            string splitSumVariablesSum = string.Join(" + ", splitStatements.Select((q, index) => $"@st{index}"));

            // The final text declares the piece variables, builds the count statement from the
            // quoted table plus the pieces, and runs it with the declared parameters and their
            // values.
            command.CommandText = $@"
                            {splitDeclarationRows}
                            declare @SqlCmd nvarchar(max) =
                                'select count(*) from ' + quoteName(@SchemaName) + '.' + quotename(@TableName) + {splitSumVariablesSum}
                            exec sp_executesql @SqlCmd, @ExecParams{comma}{string.Join(",", variablesValues)};";
            await connection.OpenAsync(cancellationToken);
            var count = (int)await command.ExecuteScalarAsync();
            return dataListItemsFilter.GetEveryNthRecord > 1
                ? count / dataListItemsFilter.GetEveryNthRecord
                : count;
        }

        /// <summary>
        /// Same lookup as GetAll by field, but limited to top 1. It returns null when nothing
        /// matches, and without an ORDER BY the query does not fix which matching row comes back.
        /// </summary>
        public async Task<IDictionary<string, object>> GetFirstBy(string fieldName, object fieldValue)
        {
            try
            {
                await FillColumnDefinitions();

                CancellationToken cancellationToken = new CancellationToken();

                var columnInformation = Columns?.FirstOrDefault(x => x.ColumnDefinition?.Name == fieldName);

                if (columnInformation == null)
                {
                    throw new Exception("Column not found " + fieldName);
                }

                using (var connection = new SqlConnection(DatabaseConnectionString))
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = $@"
                            declare @SqlCmd nvarchar(max) =
                                'select top 1 * from ' + quoteName(@SchemaName) + '.' + quotename(@TableName)
                                + ' where ' + quotename(@FieldName) + ' = @FieldValueVariable;'
                            exec sp_executesql @SqlCmd, @ExecParams, @FieldValueVariable = @FieldValue;";
                    command.Parameters.AddWithValue("@SchemaName", _schemaName);
                    command.Parameters.AddWithValue("@TableName", _tableName);
                    command.Parameters.AddWithValue("@FieldName", columnInformation.Name);
                    command.Parameters.AddWithValue("@FieldValue", fieldValue);
                    // The value variable takes the column's declared type, so the comparison
                    // inside sp_executesql uses the column's own type.
                    command.Parameters.AddWithValue("@ExecParams", $"@FieldValueVariable {columnInformation.DataTypeDeclaration}");
                    await connection.OpenAsync(cancellationToken);
                    using (var reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess, cancellationToken))
                    {
                        var columnNamesInQueryResult = GetColumnNamesInQueryResult(reader);
                        if (await reader.ReadAsync(cancellationToken))
                        {
                            return ReadRecord(columnNamesInQueryResult, reader);
                        }

                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                _errorLogger?.AddToErrorLog(ex);
                throw new Exception("Error! " + ex.Message + "  DataList: " + _tableName, ex);
            }
        }

        /// <summary>
        /// Public paging overload. It passes null for selectColumns, so every column is selected.
        /// </summary>
        public Task<IEnumerable<IDictionary<string, object>>> GetWithFilter(DataListItemsFilter dataListItemsFilter,
            int offset,
            int limit,
            string orderByColumn = "_id", bool useDescendingOrder = false)
        {
            return GetWithFilter(dataListItemsFilter, null, offset, limit, orderByColumn, useDescendingOrder);
        }

        /// <summary>
        /// Non-paging overload. An offset of 0 with a limit of 0 returns every matching row,
        /// ordered ascending by _id.
        /// </summary>
        public Task<IEnumerable<IDictionary<string, object>>> GetWithFilter(DataListItemsFilter dataListItemsFilter, string[] selectColumns = null)
        {
            return GetWithFilter(dataListItemsFilter, selectColumns, 0, 0, "_id", false);
        }

        public async Task<IEnumerable<IDictionary<string, object>>> GetUnionAllWithFilter(DataListItemsFilter[] dataListItemsFilters, string[] selectColumns = null)
        {
            await FillColumnDefinitions();

            var branchSelects = new List<string>();
            var splitRows = new List<string>();
            var paramsDeclaration = new List<string>();
            var paramsValues = new List<string>();
            var sqlParams = new List<SqlParameter>
            {
                new SqlParameter("@SchemaName", _schemaName),
                new SqlParameter("@TableName", _tableName)
            };

            // A null selectColumns means every column. Requested names that are not database
            // column names in the layout are dropped.
            var selectColumnsTmp = selectColumns == null
                    ? new[] { "*" }
                    : selectColumns.OrEmpty().Where(c => Columns.Any(x => x.Name == c));

            // When one filter samples, every branch numbers its rows, so that all give the same columns; a
            // filter that does not sample keeps every row.
            var sampled = dataListItemsFilters.Any(f => f.GetEveryNthRecord > 1);
            for (int queryNo = 0; queryNo < dataListItemsFilters.Length; queryNo++)
            {
                var dataListItemsFilter = dataListItemsFilters[queryNo];
                var selectList = string.Join(",", selectColumnsTmp); // need a columns per iteration so we can add __rowNumber properly

                // With an explicit column list, a numbered branch also returns __rowNumber. With *
                // the inner select's row_number column is already included.
                if (selectList != "*" && sampled)
                {
                    selectList += $",{ROW_NUMBER_COLUMN_NAME}";
                }

                string query = "";

                var whereClause = dataListItemsFilter.GetWhereClause(queryNo, Columns);

                if (string.IsNullOrWhiteSpace(whereClause.WhereString))
                {
                    if (sampled)
                    {
                        // row_number() numbers rows from 1 in the order of the sampling column,
                        // and the modulo keeps rows N, 2N, 3N and so on; for example, N = 3 over
                        // 10 rows keeps rows 3, 6 and 9. The derived table alias includes queryNo
                        // so each union branch has its own name.
                        query = $"'select {selectList} from (SELECT row_number() over(order by {GetOrderByColumnSql(dataListItemsFilter.GetEveryNthRecordOrderingColumnName)}) as {ROW_NUMBER_COLUMN_NAME}, * FROM '+ quoteName(@SchemaName) + '.' + quotename(@TableName) +') foo_{queryNo} where foo_{queryNo}.{ROW_NUMBER_COLUMN_NAME} % {Math.Max(1, dataListItemsFilter.GetEveryNthRecord)} = 0'";
                    }
                    else
                    {
                        query =
                            "'select " + selectList + " from ' + quoteName(@SchemaName) + '.' + quotename(@TableName)";

                    }
                    // Filters without a where clause add their select and no parameters or piece
                    // variables.
                    branchSelects.Add(query);
                }
                else
                {
                    // The parameters of several filters are merged into one call. Declarations and
                    // values are appended in filter order so the two lists stay aligned.
                    var (variablesValues, variablesDeclaration, sqlParameters) = whereClause.GetParameters();

                    foreach (var sqlParameter in sqlParameters)
                    {
                        // A parameter name already present is added only once, so each name is
                        // bound a single time on the command.
                        if (!sqlParams.Exists(x => x.ParameterName == sqlParameter.ParameterName))
                        {
                            sqlParams.Add(sqlParameter);
                        }
                    }

                    paramsDeclaration.AddRange(variablesDeclaration);
                    paramsValues.AddRange(variablesValues);

                    var splitStatements = SplitWhereClauseToStatements(whereClause);
                    // Piece variables are named with both the query number and the piece index, so
                    // filter 1, piece 0 becomes @st_1_0.
                    var splitDeclarationRows = string.Join(";\n", splitStatements.Select((q, index) => $"declare @st_{queryNo}_{index} nvarchar(max) = {q}"));
                    string splitSumVariablesSum = string.Join(" + ", splitStatements.Select((q, index) => $"@st_{queryNo}_{index}"));

                    splitRows.Add(splitDeclarationRows);

                    if (sampled)
                    {
                        // Here row_number() runs after the where clause filters the table, so the
                        // sample keeps every Nth matching row, not every Nth row of the table.
                        query = $"'select {selectList} from (select row_number() over(order by {GetOrderByColumnSql(dataListItemsFilter.GetEveryNthRecordOrderingColumnName)}) as {ROW_NUMBER_COLUMN_NAME}, * from ' + quoteName(@SchemaName) + '.' + quotename(@TableName) + {splitSumVariablesSum} + ') foo_{queryNo}\r\n" +
                                                                $"                                 where foo_{queryNo}.{ROW_NUMBER_COLUMN_NAME} % {Math.Max(1, dataListItemsFilter.GetEveryNthRecord)} = 0'";
                    }
                    else
                    {
                        query =
                            "'select " + selectList + " from ' + quoteName(@SchemaName) + '.' + quotename(@TableName) + " +
                            splitSumVariablesSum;
                    }

                    branchSelects.Add(query);
                }

            }

            // @ExecParams joins the declarations of all filters into one list.
            sqlParams.Add(new SqlParameter("@ExecParams", string.Join(",", paramsDeclaration)));

            using var connection = new SqlConnection(DatabaseConnectionString);
            using var command = connection.CreateCommand();
            string comma = paramsValues.Count > 0 ? ", " : "";
            command.Parameters.AddRange(sqlParams.ToArray());

            // The piece declarations come first, then @SqlCmd joins the branch selects with UNION
            // ALL. The union has no ORDER BY, so rows come back in whatever order the server
            // produces.
            command.CommandText = $"{string.Join(";\n", splitRows)}; \n" +
                                  $"declare @SqlCmd nvarchar(max) = {string.Join("\n+ ' UNION ALL '+\n ", branchSelects)}; \n" +
                                  $"exec sp_executesql @SqlCmd, @ExecParams{comma}{string.Join(",", paramsValues)};";

            var cancellationToken = new CancellationToken();
            await connection.OpenAsync(cancellationToken);
            using var reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess, cancellationToken);
            // A UNION takes its result column names from the first branch, so the first branch
            // decides the record keys.
            var columnNamesInQueryResult = GetColumnNamesInQueryResult(reader);
            var result = new List<IDictionary<string, object>>();
            while (await reader.ReadAsync(cancellationToken))
            {
                var record = ReadRecord(columnNamesInQueryResult, reader);
                result.Add(record);
            }

            return result;
        }

        /// <summary>
        /// Inserts one record and returns the value stored under the id key, or for int ids the one
        /// the identity column gave. Only keys that match a column definition name are inserted
        /// and other keys are ignored. The dictionary is changed in place, because SetItemId writes
        /// the id into it.
        /// </summary>
        public async Task<TIdentifier> Create(IDictionary<string, object> newItem)
        {
            try
            {
                await FillColumnDefinitions();

                CancellationToken cancellationToken = new CancellationToken();

                // The id column is found by SimplifiedName, not by name, and an insert cannot run
                // without it.
                var idColumnInformation = Columns?.FirstOrDefault(x => x.ColumnDefinition?.SimplifiedName == "_id");

                if (idColumnInformation == null)
                {
                    throw new Exception("Required column _id not found");
                }

                SetItemId(idColumnInformation, newItem);

                using (var connection = new SqlConnection(DatabaseConnectionString))
                using (var command = connection.CreateCommand())
                {
                    var commandTextBuilder = new StringBuilder();
                    var columnNamesList = new List<string>();
                    var columnValuesList = new List<string>();
                    var columnValuesVariablesDeclarationRows = new List<string>();
                    var sqlParameterValuesUpdateRowsList = new List<string>();

                    commandTextBuilder.Append(@"
declare @SqlCmd nvarchar(max) =
    'insert into ' + quoteName(@SchemaName) + '.' + quotename(@TableName) + ' (");

                    var numberOfColumnsAdded = 0;
                    foreach (var columnInformation in Columns)
                    {
                        // Columns are walked in layout order, so generated parameter numbers
                        // follow that order and skip columns that are missing from the item.
                        // An int id left null by SetItemId is not inserted: the identity column gives it.
                        if (newItem.TryGetValue(columnInformation.ColumnDefinition.Name, out var columnValue)
                            && !(columnInformation == idColumnInformation && columnValue == null))
                        {
                            // DateTime.MinValue is stored as NULL. Update and BulkCreate apply the
                            // same rule.
                            if (columnValue is DateTime && (DateTime)columnValue == DateTime.MinValue)
                            {
                                columnValue = DBNull.Value;
                            }

                            // Each included column gets three numbered names. @cN carries the
                            // column name into quotename, @vN carries the value on the outer
                            // command, and @vvN is the typed variable inside sp_executesql. For
                            // example, the first column yields @c0, @v0 and @vv0, with @vv0
                            // declared in @ExecParams and bound by @vv0=@v0.
                            var tsqlColumnNameVariableName = BuildFakeColumnNameTSQLVariable(numberOfColumnsAdded);
                            var tsqlColumnValueVariableName = BuildFakeColumnValueTSQLVariable(numberOfColumnsAdded);
                            var tsqlColumnValueValueVariable = BuildFakeColumnValueVariableTSQLVariable(numberOfColumnsAdded);
                            command.Parameters.AddWithValue(tsqlColumnNameVariableName, columnInformation.Name);
                            // A null value is sent as DBNull.Value, so a null field inserts NULL.
                            command.Parameters.AddWithValue(tsqlColumnValueVariableName, columnValue ?? DBNull.Value);

                            // Each entry closes the current string literal, adds quotename of the
                            // name variable, and opens a new literal. The name is therefore quoted
                            // at run time inside the built statement.
                            columnNamesList.Add("'+quotename(" + tsqlColumnNameVariableName + ")+'");
                            columnValuesList.Add(tsqlColumnValueValueVariable);
                            columnValuesVariablesDeclarationRows.Add($"{tsqlColumnValueValueVariable} {columnInformation.DataTypeDeclaration}");
                            sqlParameterValuesUpdateRowsList.Add($"{tsqlColumnValueValueVariable}={tsqlColumnValueVariableName}");

                            numberOfColumnsAdded++;
                        }
                    }

                    // When no key of the item matches a column, the method throws here, before the
                    // connection opens.
                    if (numberOfColumnsAdded == 0)
                    {
                        throw new Exception("No data to insert");
                    }

                    commandTextBuilder.Append(columnNamesList.ToCsv());
                    commandTextBuilder.Append(@")
    values (");

                    commandTextBuilder.Append(columnValuesList.ToCsv());
                    // This closes the literal that holds the insert text, then passes every
                    // @vvN=@vN assignment to sp_executesql in the same order as their
                    // declarations.
                    commandTextBuilder.Append(@"); select scope_identity();';
exec sp_executesql @SqlCmd, @ExecParams,")
                        .Append(sqlParameterValuesUpdateRowsList.ToCsv())
                        .Append(';');

                    command.Parameters.AddWithValue("@SchemaName", _schemaName);
                    command.Parameters.AddWithValue("@TableName", _tableName);
                    command.Parameters.AddWithValue("@ExecParams", columnValuesVariablesDeclarationRows.ToCsv());
                    command.CommandText = commandTextBuilder.ToString();
                    await connection.OpenAsync(cancellationToken);
                    // scope_identity() runs in the same scope as the insert, so it gives the identity
                    // value of the new row (null for a table without an identity column).
                    var identity = await command.ExecuteScalarAsync(cancellationToken);
                    if (typeof(TIdentifier) == typeof(int))
                    {
                        return (TIdentifier)(object)Convert.ToInt32(identity);
                    }

                    return (TIdentifier)newItem[idColumnInformation.ColumnDefinition.Name];
                }
            }
            catch (Exception ex)
            {
                _errorLogger?.AddToErrorLog(ex);
                throw new Exception("Error! " + ex.Message + "  DataList: " + _tableName, ex);
            }
        }

        /// <summary>
        /// Inserts many records with SqlBulkCopy inside one transaction and returns their ids in
        /// input order. newItems is enumerated several times, for the checks, the rows and the
        /// returned ids, so it must yield the same dictionaries each time for the ids written by
        /// SetItemId to be returned.
        /// </summary>
        public async Task<TIdentifier[]> BulkCreate(IEnumerable<IDictionary<string, object>> newItems)
        {
            try
            {
                await FillColumnDefinitions();

                CancellationToken cancellationToken = new CancellationToken();
                
                var columns = Columns.ToArray();

                var idColumnInformation = Columns?.FirstOrDefault(x => x.ColumnDefinition?.SimplifiedName == "_id");

                if (idColumnInformation == null)
                {
                    throw new Exception("Required column _id not found");
                }

                // Only the first item's key count is checked. A later item with no matching keys
                // becomes a row of nulls.
                if (!newItems.OrEmpty().Any() || newItems.First().Keys.Count == 0)
                {
                    throw new Exception("Could not create empty records");
                }

                var dataTable = new DataTable();
                foreach (var newItem in newItems)
                {
                    SetItemId(idColumnInformation, newItem);

                    // The DataTable columns are created once, from the first item, for every table
                    // column. They use the underlying non-nullable type, because DataColumn
                    // handles nullability through DBNull and not through Nullable<T>.
                    if (dataTable.Columns.Count == 0)
                    {
                        var dataColumns = columns.Select(c => new DataColumn(c.Name, Nullable.GetUnderlyingType(c.ColumnDefinition.Type) ?? c.ColumnDefinition.Type));
                        dataTable.Columns.AddRange(dataColumns.ToArray());
                    }

                    var dataRow = dataTable.NewRow();
                    // Every table column gets a value in each row. A key that is missing from the
                    // item, or a null value, becomes DBNull.
                    foreach (var column in columns)
                    {
                        if (newItem.TryGetValue(column.ColumnDefinition.Name, out var v))
                        {
                            if (v is DateTime && (DateTime)v == DateTime.MinValue)
                            {
                                v = DBNull.Value;
                            }
                        }
                        else
                        {
                            v = DBNull.Value;
                        }

                        dataRow[column.Name] = v ?? DBNull.Value;
                    }

                    dataTable.Rows.Add(dataRow);
                }


                using (var connection = new SqlConnection(DatabaseConnectionString))
                {
                    await connection.OpenAsync(cancellationToken);
                    using (var transaction = connection.BeginTransaction())
                    using (var bulk = new SqlBulkCopy(connection, SqlBulkCopyOptions.CheckConstraints, transaction))
                    {
                        // The batch size shrinks as the column count grows, so each batch holds
                        // about 25000 values. With integer division, 10 columns give 2500 rows per
                        // batch and 40 columns give 625.
                        bulk.BatchSize = 25000 / Columns.Count();
                        // Schema and table are bracket-quoted like quotename does in the other
                        // statements, with ] doubled.
                        bulk.DestinationTableName = $"[{_schemaName.Replace("]", "]]")}].[{_tableName.Replace("]", "]]")}]";
                        // No ColumnMappings are set, so source columns map to destination columns
                        // by position. That matches because the DataTable columns were added in
                        // ordinal order from Columns.
                        await bulk.WriteToServerAsync(dataTable, cancellationToken);
                        await transaction.CommitAsync(cancellationToken);

                        // Return the id values; int ids come back as 0, as SqlBulkCopy does not report
                        // the values the identity column gave.
                        return newItems.Select(x => x.GetSafeObjectValue<TIdentifier>(idColumnInformation.ColumnDefinition.Name)).ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                _errorLogger?.AddToErrorLog(ex);
                throw new Exception("Error! " + ex.Message + "  DataList: " + _tableName, ex);
            }
        }

        /// <summary>
        /// For string and Guid ids, a value from which GetSafeGuidValue yields no Guid, or yields
        /// Guid.Empty, is replaced with a new Guid, as text for string. For int the id is always
        /// set to null so the identity column supplies it. Any other identifier type is left
        /// unchanged.
        /// </summary>
        private static void SetItemId(ColumnInformation idColumnInformation, IDictionary<string, object> newItem)
        {
            if (typeof(TIdentifier) == typeof(string)
                && newItem.GetSafeGuidValue(idColumnInformation.ColumnDefinition.Name, false).GetValueOrDefault() == Guid.Empty)
            {
                newItem[idColumnInformation.ColumnDefinition.Name] = Guid.NewGuid().ToString();
            }
            if (typeof(TIdentifier) == typeof(Guid) && newItem.GetSafeGuidValue(idColumnInformation.ColumnDefinition.Name, false).GetValueOrDefault() == Guid.Empty)
            {
                newItem[idColumnInformation.ColumnDefinition.Name] = Guid.NewGuid();
            }
            if (typeof(TIdentifier) == typeof(int))
            {
                //Auto-increment the primary key
                newItem[idColumnInformation.ColumnDefinition.Name] = null;
            }
        }

        /// <summary>
        /// Fetches one row by _id and returns null when none matches. Keys are definition names,
        /// and ReadRecord makes them case-insensitive.
        /// </summary>
        public async Task<IDictionary<string, object>> Read(TIdentifier id)
        {
            try
            {
                await FillColumnDefinitions();

                var cancellationToken = new CancellationToken();

                var idColumnInformation = Columns.FirstOrDefault(x => x.ColumnDefinition.SimplifiedName == "_id");

                if (idColumnInformation == null)
                {
                    throw new Exception("Required column _id not found");
                }

                Dictionary<string, object> item = null;

                using (var connection = new SqlConnection(DatabaseConnectionString))
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = @"
declare @SqlCmd nvarchar(max) =
    'select top 1 * from ' + quoteName(@SchemaName) + '.' + quotename(@TableName)
    + ' where ' + quotename(@IDName) + ' = @IDValueVariable;'
exec sp_executesql @SqlCmd, @ExecParams, @IDValueVariable = @IDValue;";
                    command.Parameters.AddWithValue("@SchemaName", _schemaName);
                    command.Parameters.AddWithValue("@TableName", _tableName);
                    command.Parameters.AddWithValue("@IDName", idColumnInformation.Name);
                    command.Parameters.AddWithValue("@IDValue", id);
                    // The id variable is declared with the id column's T-SQL type, so the lookup
                    // compares in that type.
                    command.Parameters.AddWithValue("@ExecParams", $"@IDValueVariable {idColumnInformation.DataTypeDeclaration}");
                    await connection.OpenAsync(cancellationToken);
                    using (var reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess, cancellationToken))
                    {
                        var columnNamesInQueryResult = GetColumnNamesInQueryResult(reader);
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
                _errorLogger?.AddToErrorLog(ex);
                throw new Exception("Error! " + ex.Message + "  DataList: " + _tableName, ex);
            }
        }

        /// <summary>
        /// Changes only the columns present in updatedItem. It skips _id, generated columns and
        /// those with a negative ColumnNumber. When nothing is left, no statement is sent and the
        /// method returns normally, and a missing row is not reported either.
        /// </summary>
        public async Task Update(TIdentifier id, IDictionary<string, object> updatedItem)
        {
            try
            {
                await FillColumnDefinitions();

                var cancellationToken = new CancellationToken();

                var idColumnInformation = Columns.FirstOrDefault(x => x.ColumnDefinition.SimplifiedName == "_id");
                if (idColumnInformation == null)
                {
                    throw new Exception("Required column _id not found");
                }

                using (var connection = new SqlConnection(DatabaseConnectionString))
                using (var command = connection.CreateCommand())
                {
                    var commandTextBuilder = new StringBuilder();
                    var columnNameList = new List<string>();
                    var columnValuesVariablesDeclarationRows = new List<string>();
                    var sqlParameterValuesList = new List<string>();

                    commandTextBuilder.Append(@"
declare @SqlCmd nvarchar(max) =
    'update ' + quoteName(@SchemaName) + '.' + quotename(@TableName) + ' set '");

                    var numberOfColumnsAdded = 0;
                    foreach (var columnInformation in Columns)
                    {
                        // The update list is built in layout order, and numberOfColumnsAdded
                        // numbers only the columns that are kept.
                        if (columnInformation.ColumnDefinition.SimplifiedName != "_id" &&
                            !columnInformation.ColumnDefinition.IsGenerated &&
                            updatedItem.TryGetValue(columnInformation.ColumnDefinition.Name, out object propertyValue) &&
                            columnInformation.ColumnDefinition.ColumnNumber >= 0)
                        {
                            if (propertyValue is DateTime && (DateTime)propertyValue == DateTime.MinValue)
                            {
                                propertyValue = DBNull.Value;
                            }

                            var tsqlColumnNameVariableName = BuildFakeColumnNameTSQLVariable(numberOfColumnsAdded);
                            var tsqlColumnValueVariableName = BuildFakeColumnValueTSQLVariable(numberOfColumnsAdded);
                            var tsqlColumnValueValueVariable = BuildFakeColumnValueVariableTSQLVariable(numberOfColumnsAdded);
                            command.Parameters.AddWithValue(tsqlColumnNameVariableName, columnInformation.Name);
                            command.Parameters.AddWithValue(tsqlColumnValueVariableName, propertyValue ?? DBNull.Value);

                            // "+quotename(" + tsqlColumnNameVariableName + ")+'" as an argument to string.Join works ugly because quotename requires a value
                            // so always declare the values rather at the top with potentinall ugly variable names
                            columnNameList.Add("+quotename(" + tsqlColumnNameVariableName + ")+'=" + tsqlColumnValueValueVariable);
                            columnValuesVariablesDeclarationRows.Add($"{tsqlColumnValueValueVariable} {columnInformation.DataTypeDeclaration}");
                            sqlParameterValuesList.Add($"{tsqlColumnValueValueVariable}={tsqlColumnValueVariableName}");

                            numberOfColumnsAdded++;
                        }
                    }

                    if (numberOfColumnsAdded > 0)
                    {
                        // The join of ,' reopens a literal after each assignment. For two columns,
                        // the built statement reads update [s].[t] set [A]=@vv0,[B]=@vv1 where
                        // [_id] = @IDValueVariable.
                        commandTextBuilder.Append(string.Join(",'", columnNameList));
                        commandTextBuilder.Append(@"
    where ' + quotename(@IDName) + ' = @IDValueVariable;';
exec sp_executesql @SqlCmd, @ExecParams, @IDValueVariable = @IDValue,")
                            .Append(sqlParameterValuesList.ToCsv())
                            .Append(';');

                        command.Parameters.AddWithValue("@SchemaName", _schemaName);
                        command.Parameters.AddWithValue("@TableName", _tableName);
                        command.Parameters.AddWithValue("@IDName", idColumnInformation.Name);
                        command.Parameters.AddWithValue("@IDValue", id);
                        // @ExecParams declares the id variable first, then each @vvN with its
                        // column type. The exec call binds them by name, so this order only has to
                        // match the declarations.
                        command.Parameters.AddWithValue("@ExecParams", $"@IDValueVariable {idColumnInformation.DataTypeDeclaration}," + columnValuesVariablesDeclarationRows.ToCsv());
                        command.CommandText = commandTextBuilder.ToString();
                        await connection.OpenAsync(cancellationToken);
                        await command.ExecuteNonQueryAsync(cancellationToken);
                    }
                }
            }
            catch (Exception ex)
            {
                _errorLogger?.AddToErrorLog(ex);
                throw new Exception("Error! " + ex.Message + "  DataList: " + _tableName, ex);
            }
        }


        /// <summary>
        /// The three helpers take the count of columns added so far, not the column's ordinal.
        /// Generated names therefore run without gaps from 0 within one statement.
        /// </summary>
        private static string BuildFakeColumnNameTSQLVariable(int columnIndex)
        {
            return $"@c{columnIndex}";
        }

        private static string BuildFakeColumnValueTSQLVariable(int columnIndex)
        {
            return $"@v{columnIndex}";
        }

        private static string BuildFakeColumnValueVariableTSQLVariable(int columnIndex)
        {
            return $"@vv{columnIndex}";
        }

        /// <summary>
        /// Wraps the given select in a CTE and deletes through it, so itemsQuery must be a single
        /// select that SQL Server accepts as an updatable CTE over one table. The text is placed
        /// into the command as it is.
        /// </summary>
        public async Task Delete(string itemsQuery)
        {
            try
            {
                await FillColumnDefinitions();

                CancellationToken cancellationToken = new CancellationToken();

                using (var connection = new SqlConnection(DatabaseConnectionString))
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = ";WITH cte AS (" + itemsQuery + ") DELETE from cte;";
                    await connection.OpenAsync(cancellationToken);
                    await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
            catch (Exception ex)
            {
                _errorLogger?.AddToErrorLog(ex);
                throw new Exception("Error! " + ex.Message + "  DataList: " + _tableName, ex);
            }
        }

        /// <summary>
        /// Deletes the row whose _id equals id. Zero matching rows is not treated as an error.
        /// </summary>
        public async Task Delete(TIdentifier id)
        {
            try
            {
                await FillColumnDefinitions();

                CancellationToken cancellationToken = new CancellationToken();

                var idColumnInformation = Columns.FirstOrDefault(x => x.ColumnDefinition.SimplifiedName == "_id");
                if (idColumnInformation == null)
                {
                    throw new Exception("Required column _id not found");
                }

                using (var connection = new SqlConnection(DatabaseConnectionString))
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = @"
declare @SqlCmd nvarchar(max) =
    'delete from ' + quoteName(@SchemaName) + '.' + quotename(@TableName)
    + ' where ' + quotename(@IDName) + ' = @IDValueVariable;'
exec sp_executesql @SqlCmd, @ExecParams, @IDValueVariable = @IDValue;";
                    command.Parameters.AddWithValue("@SchemaName", _schemaName);
                    command.Parameters.AddWithValue("@TableName", _tableName);
                    command.Parameters.AddWithValue("@IDName", idColumnInformation.Name);
                    command.Parameters.AddWithValue("@IDValue", id);
                    command.Parameters.AddWithValue("@ExecParams", $"@IDValueVariable {idColumnInformation.DataTypeDeclaration}");
                    await connection.OpenAsync(cancellationToken);
                    await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
            catch (Exception ex)
            {
                _errorLogger?.AddToErrorLog(ex);
                throw new Exception("Error! " + ex.Message + "  DataList: " + _tableName, ex);
            }
        }

        /// <summary>
        /// Queries the layout only while Columns is null. A table or view that is not found gives
        /// an empty array, which is cached too, so later lookups report missing columns instead of
        /// querying again.
        /// </summary>
        internal async Task FillColumnDefinitions()
        {
            if (Columns == null)
            {
                Columns = await GetColumnDefinitions();
            }
        }

        /// <summary>
        /// Joins sys.columns to sys.objects, limited to user tables ('U') and views ('V') in the
        /// given schema. It also joins INFORMATION_SCHEMA.COLUMNS for type name, nullability,
        /// length, precision and scale, ordered by ordinal position.
        /// </summary>
        internal async Task<ColumnInformation[]> GetColumnDefinitions()
        {
            CancellationToken cancellationToken = new CancellationToken();
            var columns = new List<ColumnInformation>();

            using (var connection = new SqlConnection(DatabaseConnectionString))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
SELECT 
	col.name, col.is_computed, col.is_identity, info.ORDINAL_POSITION, info.DATA_TYPE, info.IS_NULLABLE, info.CHARACTER_MAXIMUM_LENGTH, info.NUMERIC_PRECISION, info.NUMERIC_SCALE
FROM 
	sys.columns AS col 
	INNER JOIN sys.objects AS tbl ON tbl.object_id = col.object_id AND tbl.name = @TableName AND (tbl.type = 'U' OR tbl.type = 'V')
	INNER JOIN sys.schemas as schemas ON schemas.schema_id = tbl.schema_id and schemas.name = @SchemaName 
	INNER JOIN INFORMATION_SCHEMA.COLUMNS AS info ON info.TABLE_NAME = tbl.name AND info.COLUMN_NAME = col.name and info.TABLE_SCHEMA = @SchemaName
ORDER BY 
	info.ORDINAL_POSITION";

                command.Parameters.AddWithValue("@TableName", _tableName);
                command.Parameters.AddWithValue("@SchemaName", _schemaName);
                await connection.OpenAsync(cancellationToken);
                using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    while (await reader.ReadAsync(cancellationToken))
                    {
                        // ord is incremented before each read, so fields are read in select-list
                        // order from 0 to 8. A column added to the select needs a read at the
                        // matching point.
                        int ord = -1;
                        var name = reader.GetString(++ord);
                        var isComputed = reader.GetBoolean(++ord);
                        var isIdentity = reader.GetBoolean(++ord);
                        var ordinalPosition = reader.GetInt32(++ord);
                        var dataType = reader.GetString(++ord);
                        var isNullable = reader.GetString(++ord) == "YES";
                        // CHARACTER_MAXIMUM_LENGTH is an int and is -1 for max types, and it is
                        // widened to long here. NUMERIC_PRECISION is a tinyint and NUMERIC_SCALE
                        // is an int, which is why they are read with different getters.
                        long? characterMaxLength = reader.IsDBNull(++ord) ? null : Convert.ToInt64(reader.GetValue(ord));
                        byte? numericPrecision = reader.IsDBNull(++ord) ? null : reader.GetByte(ord);
                        byte? numericScale = reader.IsDBNull(++ord) ? null : Convert.ToByte(reader.GetInt32(ord));
                        var columnType = GetColumnType(dataType, isNullable);
                        // Computed and identity are passed together as one flag to the column
                        // definition, the flag Update checks through IsGenerated.
                        var columnDefinition = ColumnDefinitionFactory.GetColumnDefinition(name, columnType, !isNullable, characterMaxLength, ordinalPosition, isComputed || isIdentity);
                        columns.Add(new ColumnInformation(name, dataType, isNullable, characterMaxLength, numericPrecision, numericScale, columnDefinition));
                    }
                }
            }

            return columns.ToArray();
        }

        /// <summary>
        /// Builds one select with an optional where clause and optional sampling, then appends
        /// ORDER BY and OFFSET/FETCH and maps the rows. The ordering applies to the outer select,
        /// so sampled rows come back ordered by orderByColumn.
        /// </summary>
        private async Task<IEnumerable<IDictionary<string, object>>> GetWithFilter(DataListItemsFilter dataListItemsFilter, string[] selectColumns,
            int offset, int limit, string orderByColumn, bool useDescendingOrder)
        {
            await FillColumnDefinitions();

            CancellationToken cancellationToken = new CancellationToken();

            var selectColumnsTmp = selectColumns == null
                    ? new[] { "*" }
                    : selectColumns.OrEmpty().Where(c => Columns.Any(x => x.Name == c));
            var columns = string.Join(",", selectColumnsTmp);

            // With an explicit column list, sampling adds __rowNumber. With * the derived table
            // already includes it.
            if (columns != "*" && dataListItemsFilter.GetEveryNthRecord > 1)
            {
                columns += $",{ROW_NUMBER_COLUMN_NAME}";
            }

            string query = "";

            var whereClause = dataListItemsFilter.GetWhereClause(Columns);

            var splitRows = new List<string>();
            var paramsDeclaration = new List<string>();
            var paramsValues = new List<string>();
            var sqlParams = new List<SqlParameter>
            {
                new SqlParameter("@SchemaName", _schemaName),
                new SqlParameter("@TableName", _tableName)
            };

            if (string.IsNullOrWhiteSpace(whereClause.WhereString))
            {
                if (dataListItemsFilter.GetEveryNthRecord > 1)
                {
                    // The modulo filter keeps every Nth row by the sampling order; for example, N
                    // = 4 keeps rows 4, 8 and 12.
                    query = $"'select {columns} from (SELECT row_number() over(order by {GetOrderByColumnSql(dataListItemsFilter.GetEveryNthRecordOrderingColumnName)}) as {ROW_NUMBER_COLUMN_NAME}, * FROM '+ quoteName(@SchemaName) + '.' + quotename(@TableName) +') foo where foo.{ROW_NUMBER_COLUMN_NAME} % {dataListItemsFilter.GetEveryNthRecord} = 0'";
                }
                else
                {
                    query =
                        "'select " + columns + " from ' + quoteName(@SchemaName) + '.' + quotename(@TableName)";
                }
            }
            else
            {
                // The where clause values, parameters and declarations are carried into the exec
                // call, the command and @ExecParams.
                var (variablesValues, variablesDeclaration, parameters) = whereClause.GetParameters();
                paramsValues.AddRange(variablesValues);
                sqlParams.AddRange(parameters);
                paramsDeclaration.AddRange(variablesDeclaration);

                var splitStatements = SplitWhereClauseToStatements(whereClause);
                var splitDeclarationRows = string.Join(";\n", splitStatements.Select((q, index) => $"declare @st_{index} nvarchar(max) = {q}"));
                string splitSumVariablesSum = string.Join(" + ", splitStatements.Select((q, index) => $"@st_{index}"));

                splitRows.Add(splitDeclarationRows);


                if (dataListItemsFilter.GetEveryNthRecord > 1)
                {
                    // row_number() is computed over the filtered rows, so the sample keeps every
                    // Nth matching row.
                    query = $"'select {columns} from (select row_number() over(order by {GetOrderByColumnSql(dataListItemsFilter.GetEveryNthRecordOrderingColumnName)}) as {ROW_NUMBER_COLUMN_NAME}, * from ' + quoteName(@SchemaName) + '.' + quotename(@TableName) + {splitSumVariablesSum} + ') foo\r\n" +
                                                            $"                                 where foo.{ROW_NUMBER_COLUMN_NAME} % {dataListItemsFilter.GetEveryNthRecord} = 0'";
                }
                else
                {
                    query = "'select " + columns + " from ' + quoteName(@SchemaName) + '.' + quotename(@TableName) + " +
                            splitSumVariablesSum;
                }
            }

            sqlParams.Add(new SqlParameter("@ExecParams", string.Join(",", paramsDeclaration)));

            string offsetStatement = PrepareOffsetFetchStatement(offset, limit);
            // T-SQL requires an ORDER BY for OFFSET, which is why the order clause is always
            // present. With offset 20, limit 10 and descending on _id, it reads ORDER BY [_id]
            // desc offset 20 rows fetch next 10 rows only.
            string orderClause = $"' ORDER BY {GetOrderByColumnSql(orderByColumn)} {(useDescendingOrder ? "desc" : "")} {offsetStatement} '";

            using var connection = new SqlConnection(DatabaseConnectionString);
            using var command = connection.CreateCommand();
            string comma = paramsValues.Count > 0 ? ", " : "";
            command.Parameters.AddRange(sqlParams.ToArray());

            // The piece declarations are followed by @SqlCmd, which is the select plus the order
            // literal, and then the exec with the matching parameters.
            command.CommandText = $"{string.Join(";\n", splitRows)}; \n" +
                                  $"declare @SqlCmd nvarchar(max) = {query}+{orderClause}; \n" +
                                  $"exec sp_executesql @SqlCmd, @ExecParams{comma}{string.Join(",", paramsValues)};";

            await connection.OpenAsync(cancellationToken);
            using var reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess, cancellationToken);
            var columnNamesInQueryResult = GetColumnNamesInQueryResult(reader);
            var result = new List<IDictionary<string, object>>();
            while (await reader.ReadAsync(cancellationToken))
            {
                var record = ReadRecord(columnNamesInQueryResult, reader);
                result.Add(record);
            }

            return result;
        }

        /// <summary>
        /// Accepts the row-number alias, then a database column name, then a definition name, in
        /// that order. It returns the name in brackets with ] doubled, and then doubles single
        /// quotes because the result sits inside a T-SQL string literal; for example, O'Brien]x
        /// becomes [O''Brien]]x].
        /// </summary>
        private string GetOrderByColumnSql(string columnName)
        {
            string dbColumnName = columnName == ROW_NUMBER_COLUMN_NAME
                ? ROW_NUMBER_COLUMN_NAME
                : (Columns?.FirstOrDefault(x => x.Name == columnName)
                   ?? Columns?.FirstOrDefault(x => x.ColumnDefinition?.Name == columnName))?.Name;

            if (dbColumnName == null)
            {
                throw new Exception("Column not found " + columnName);
            }

            return ("[" + dbColumnName.Replace("]", "]]") + "]").Replace("'", "''");
        }

        /// <summary>
        /// The offset clause is always emitted, and a limit of 0 adds no fetch clause, so all rows
        /// after the offset are returned. For example, (0, 0) gives just offset 0 rows, and
        /// negative values throw.
        /// </summary>
        private static string PrepareOffsetFetchStatement(int offset, int limit)
        {
            if (offset < 0 || limit < 0)
            {
                throw new Exception("'offset' and 'limit' could not be negative");
            }

            string result = $" offset {offset} rows ";
            if (limit > 0)
            {
                result += $" fetch next {limit} rows only ";
            }

            return result;
        }
        
        /// <summary>
        /// Maps INFORMATION_SCHEMA DATA_TYPE names to CLR types, and value types become nullable
        /// when the column is. date always maps to NodaTime LocalDate, string and byte[] types
        /// ignore nullability, and any unlisted type name falls back to object.
        /// </summary>
        private Type GetColumnType(string sqlDataType, bool isNullable)
        {
            switch (sqlDataType)
            {
                case "bigint": return isNullable ? typeof(long?) : typeof(long);
                case "binary": return typeof(byte[]);
                case "bit": return isNullable ? typeof(bool?) : typeof(bool);
                case "char": return typeof(string);
                case "date": return typeof(LocalDate);
                case "datetime":
                case "datetime2": return isNullable ? typeof(DateTime?) : typeof(DateTime);
                case "datetimeoffset": return isNullable ? typeof(DateTimeOffset?) : typeof(DateTimeOffset);
                case "decimal": return isNullable ? typeof(decimal?) : typeof(decimal);
                case "filestream": return typeof(byte[]);
                case "float": return isNullable ? typeof(double?) : typeof(double);
                case "image": return typeof(byte[]);
                case "int": return isNullable ? typeof(int?) : typeof(int);
                case "money": return isNullable ? typeof(decimal?) : typeof(decimal);
                case "nchar":
                case "ntext": return typeof(string);
                case "numeric": return isNullable ? typeof(decimal?) : typeof(decimal);
                case "nvarchar": return typeof(string);
                case "real": return isNullable ? typeof(float?) : typeof(float);
                case "rowversion": return typeof(byte[]);
                case "smalldatetime": return isNullable ? typeof(DateTime?) : typeof(DateTime);
                case "smallint": return isNullable ? typeof(short?) : typeof(short);
                case "smallmoney": return isNullable ? typeof(decimal?) : typeof(decimal);
                case "text": return typeof(string);
                case "time": return isNullable ? typeof(TimeSpan?) : typeof(TimeSpan);
                case "timestamp": return typeof(byte[]);
                case "tinyint": return isNullable ? typeof(byte?) : typeof(byte);
                case "uniqueidentifier": return isNullable ? typeof(Guid?) : typeof(Guid);
                case "varbinary": return typeof(byte[]);
                case "xml":
                case "varchar": return typeof(string);
            }
            return typeof(object);
        }

        /// <summary>
        /// Wraps the where text in a T-SQL literal. When that literal is longer than 2000
        /// characters, it is cut at + signs into chunks that are later held in separate
        /// nvarchar(max) variables, and rejoining them with + rebuilds the same expression.
        /// </summary>
        private static List<string> SplitWhereClauseToStatements(SQLCommandWhereClause whereClause)
        {
            List<string> splitStatements = new List<string>();

            var whereStatement = $"' where {whereClause.WhereString}'";

            if (whereStatement.Length > 2000)
            {
                var queue = new Queue<string>(whereStatement.Split('+'));

                while (queue.Count > 0)
                {
                    var list = new List<string>();
                    int length = 0;
                    // A chunk keeps taking pieces until its length passes 2000, so it can go over
                    // by its last piece. For example, pieces of 1500, 800 and 300 characters give
                    // chunks of 1500+800 and 300.
                    while (length <= 2000 && queue.Count > 0)
                    {
                        var statement = queue.Dequeue();
                        list.Add(statement);
                        length += statement.Length;
                    }

                    splitStatements.Add(string.Join("+", list));
                }
            }
            else
            {
                splitStatements.Add(whereStatement);
            }

            return splitStatements;
        }

        /// <summary>
        /// Maps each result column to its definition name so records use the same keys as the
        /// layout. __rowNumber passes through, and a name not in the layout leaves a null entry.
        /// </summary>
        private string[] GetColumnNamesInQueryResult(SqlDataReader reader)
        {
            var columnNames = new string[reader.FieldCount];
            for (int i = 0; i < reader.FieldCount; i++)
            {
                var dbColumnName = reader.GetName(i);

                if (dbColumnName == ROW_NUMBER_COLUMN_NAME)
                {
                    columnNames[i] = ROW_NUMBER_COLUMN_NAME;
                }
                else
                {
                    var column = Columns.FirstOrDefault(x => x.Name == dbColumnName);
                    if (column != null)
                    {
                        columnNames[i] = column.ColumnDefinition.Name;
                    }
                }
            }

            return columnNames;
        }

        /// <summary>
        /// Reads all fields in one GetValues call, which suits SequentialAccess, and turns DBNull
        /// into null. DateTime values are marked UTC without changing their clock value.
        /// </summary>
        private Dictionary<string, object> ReadRecord(string[] columnNamesInQueryResult, SqlDataReader reader)
        {
            object[] values = new object[reader.FieldCount];
            reader.GetValues(values);

            var record = new Dictionary<string, object>(reader.FieldCount, StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                record.Add(columnNamesInQueryResult[i], DBNull.Value == values[i] ? null : values[i]);

                if (record[columnNamesInQueryResult[i]] is DateTime dateValue)
                {
                    record[columnNamesInQueryResult[i]] = DateTime.SpecifyKind(dateValue, DateTimeKind.Utc);
                }
                else if (record[columnNamesInQueryResult[i]] is decimal decimalValue)
                {
                    // Dividing by 1 with 28 decimal places removes trailing zeros from the
                    // decimal's scale without changing its value. For example, 12.5000 read from a
                    // decimal(18,4) column becomes 12.5.
                    record[columnNamesInQueryResult[i]] = decimalValue / 1.0000000000000000000000000000m;
                }
            }
            return record;
        }

        /// <summary>
        /// Returns the inner database connection string, the one used to open connections.
        /// </summary>
        public override string ToString()
        {
            return DatabaseConnectionString;
        }

        internal string DatabaseConnectionString { get; }

        /// <summary>
        /// Runs the statements in order on one connection inside one transaction and commits only
        /// after all of them succeed. A failure is logged, rolled back and thrown again.
        /// </summary>
        public async Task<(int[] numAffectedRecords, object[] scalarResults)> ExecuteSQL(string[] sqlStatements, int commandTimeout = 30)
        {
            var numAffectedRecords = new int[sqlStatements.Length];

            var scalarResults = new List<object>();

            await using var connection = new SqlConnection(DatabaseConnectionString);

            await connection.OpenAsync();

            var myTrans = await connection.BeginTransactionAsync();

            // i is declared outside the try so the catch can name the statement that failed.
            int i = 0;
            try
            {
                for (i = 0; i < sqlStatements.Length; i++)
                {
                    await using var command = connection.CreateCommand();

                    // BeginTransactionAsync returns a DbTransaction, but SqlCommand.Transaction
                    // takes a SqlTransaction, so the cast is needed.
                    command.Transaction = (SqlTransaction)myTrans;

                    command.CommandText = sqlStatements[i];
                    command.CommandTimeout = commandTimeout;

                    // A statement whose text starts with select, in any case, runs as a scalar
                    // query. Leading whitespace is not trimmed before the check.
                    if (sqlStatements[i].ToLower().StartsWith("select"))
                    {
                        var result = await command.ExecuteScalarAsync();
                        scalarResults.Add(result);
                        // -1 marks a select slot, and its value goes into scalarResults in
                        // statement order. For example, an insert, a select and an update give
                        // counts [n, -1, m] and one scalar.
                        numAffectedRecords[i] = -1;
                    }
                    else
                    {
                        numAffectedRecords[i] = await command.ExecuteNonQueryAsync();
                    }
                }

                await myTrans.CommitAsync();
            }
            catch (Exception ex)
            {

                try
                {
                    _errorLogger?.AddToErrorLog(ex, $"Error running SQL statement on table '{_tableName}': {(i < sqlStatements.Length ? sqlStatements[i] : "COMMIT")} \r\n\r\n{ex.Message}", "Please check the parameters, accessibility to the database and try again.", LogMetaData.None);
                    await myTrans.RollbackAsync();
                }
                catch (SqlException sqlEx)
                {
                    // A transaction whose Connection is null has already been ended by the server.
                    // The rollback error is logged only while the transaction still has a
                    // connection.
                    if (myTrans.Connection != null)
                    {
                        _errorLogger?.AddToErrorLog(ex, $"An exception of type {sqlEx.GetType()} was encountered while attempting to roll back the transaction.  Error was: {sqlEx.Message}", LogMetaData.None);
                    }
                }
                throw;
            }
            finally
            {
                // The connection is closed whether the statements succeeded or not, and await
                // using also disposes it when the method ends.
                await connection.CloseAsync();
            }

            return (numAffectedRecords, scalarResults.ToArray());
        }
    }
}
