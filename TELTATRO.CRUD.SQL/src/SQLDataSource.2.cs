/*
 * Reads and writes rows of one SQL Server table or view, whose schema and name come from the
 * connection string, as dictionaries keyed by column definition name. Almost every statement is
 * built as a T-SQL batch that assembles a dynamic statement in @SqlCmd, with schema, table and
 * column names passed as parameters and spliced in through quotename, and values passed to
 * sp_executesql as variables declared with each column's own type. Column metadata is loaded
 * lazily by FillColumnDefinitions and cached in Columns; it supplies those type declarations,
 * checks requested field and select names, and maps result column names back to definition names.
 * Filtered reads take their condition text and parameters from the filter's where clause, cut into
 * chunks by SplitWhereClauseToStatements, and ReadRecord normalizes each row.
 */
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.Core.DataSource;
using TELTATRO.CRUD.Core.Exceptions;
using TELTATRO.CRUD.Core.Extensions;
using TELTATRO.Data.Core.Dictionaries;
using TELTATRO.Data.Core.QueryParameters;
using TELTATRO.Common.Extensions;
using Microsoft.Data.SqlClient;
using NodaTime;
using System.Data;
using System.Text;
using TELTATRO.Common.Logging;
using System.Data.Common;

#pragma warning disable S2077

namespace TELTATRO.CRUD.SQL;

public class SQLDataSource<TIdentifier> : IDataSource<TIdentifier>, IColumnOperations
{
    /// <summary>
    /// Optional; every logging call goes through ?. so a null logger just skips logging.
    /// </summary>
    private readonly IEventLogger? _eventLogger;
    /// <summary>
    /// "dbo" unless the configured table name carries a schema before a dot.
    /// </summary>
    protected readonly string _schemaName;
    protected readonly string _tableName;

    /// <summary>
    /// Columns cannot be added through this source; AddColumns does nothing to match.
    /// </summary>
    public bool CanCreateColumns => false;
    public bool IsFriendlyIDRequired => false;

    /// <summary>
    /// Gets the database connection string, derived from the formal connection string.
    /// </summary>
    internal string DatabaseConnectionString { get; }

    /// <summary>
    /// Null until FillColumnDefinitions first runs; nothing here reloads it afterwards, so later
    /// schema changes are not seen by this instance.
    /// </summary>
    internal ColumnInformation[]? Columns { get; private set; }

    /// <summary>
    /// The configured connection string is read as key/value pairs: TableName names the table and
    /// DatabaseConnectionString holds the string used to open connections.
    /// </summary>
    public SQLDataSource(IDataSourceConfiguration configuration, IEventLogger? eventLogger)
    {
        _eventLogger = eventLogger;

        var dbConnStringBuilder = new DbConnectionStringBuilder
        {
            ConnectionString = configuration.ConnectionString
        };
        // The result of the lookup is ignored; a missing key leaves tn null, and Convert.ToString
        // turns that into an empty string, which the check below rejects.
        dbConnStringBuilder.TryGetValue("TableName", out var tn);
        string tableName = Convert.ToString(tn);
        if (string.IsNullOrEmpty(tableName))
        {
            throw new Exception("Table name must be included in the connection string.  Use SQLDataSourceConfiguration to build the connection string");
        }

        // Example: "Orders" gives dbo.Orders and "sales.Orders" gives schema sales and table
        // Orders; with more dots only the first two parts are used.
        if (!tableName.Contains("."))
        {
            _schemaName = "dbo";
            _tableName = tableName;
        }
        else
        {
            var parts = tableName?.Split('.');
            _schemaName = parts![0];
            _tableName = parts![1];
        }

        dbConnStringBuilder.TryGetValue("DatabaseConnectionString", out var dbc);
        // A missing key gives an empty string here, so the failure only shows once a connection is
        // opened.
        DatabaseConnectionString = Convert.ToString(dbc);
    }

    /// <summary>
    /// Loads metadata on first use and returns the column definitions in ordinal order.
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
                _eventLogger?.AddToErrorLog(ex);
            // Errors are logged, then rethrown wrapped with the table name, keeping the original
            // as the inner exception; most public methods here follow this pattern.
            throw new Exception("Error! " + ex.Message + "  DataList: " + _tableName, ex);
        }
    }

    /// <summary>
    /// Intentionally does nothing, in line with CanCreateColumns being false.
    /// </summary>
    public Task AddColumns(IEnumerable<IColumnDefinition> columnDefinitions)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Null offset and limit become 0, and a limit of 0 adds no FETCH clause, so GetAll() with no
    /// arguments returns every row ordered by _id.
    /// </summary>
    public Task<IEnumerable<IDictionary<string, object>>?> GetAll(int? offset = null, int? limit = null, string orderByColumn = "_id", bool useDescendingOrder = false)
    {
        return GetWithFilter(new DataListItemsFilter(), null, offset.GetValueOrDefault(), limit.GetValueOrDefault(), orderByColumn, useDescendingOrder);
    }

    /// <summary>
    /// Returns every row whose column equals the value; fieldName is matched against the definition
    /// name, while the query uses the database column name.
    /// </summary>
    public async Task<IEnumerable<IDictionary<string, object>>?> GetAll(string fieldName, object fieldValue)
    {
        try
        {
            await FillColumnDefinitions();

            // A default token, which is never canceled.
            var cancellationToken = (new CancellationToken());

            var fieldColumnInformation = Columns?.FirstOrDefault(x => x.ColumnDefinition?.Name == fieldName);
            if (fieldColumnInformation == null)
            {
                throw new Exception("Column not found " + fieldName);
            }

            var result = new List<IDictionary<string, object>>();

            using (var connection = new SqlConnection(DatabaseConnectionString))
            {
                using (var command = connection.CreateCommand())
                {
                    // Schema, table and field names reach the dynamic text only through quotename
                    // on parameters, and the value reaches it as @FieldValueVariable, declared in
                    // @ExecParams and assigned from @FieldValue.
                    command.CommandText = @"
                            declare @SqlCmd nvarchar(max) =
                                'select * from ' + quoteName(@SchemaName) + '.' + quotename(@TableName)
                                + ' where ' + quotename(@FieldName) + ' = @FieldValueVariable;'
                            exec sp_executesql @SqlCmd, @ExecParams, @FieldValueVariable = @FieldValue;";

                    command.Parameters.AddWithValue("@SchemaName", _schemaName);
                    command.Parameters.AddWithValue("@TableName", _tableName);
                    command.Parameters.AddWithValue("@FieldName", fieldColumnInformation.Name);
                    command.Parameters.AddWithValue("@FieldValue", fieldValue);
                    // The variable is declared with the column's own type, so the comparison is
                    // done in that type, e.g. "@FieldValueVariable int" for an int column.
                    command.Parameters.AddWithValue("@ExecParams", "@FieldValueVariable " + fieldColumnInformation.DataTypeDeclaration);

                    await connection.OpenAsync(cancellationToken);
                    // Sequential access requires columns to be read in order; ReadRecord reads
                    // each row at once with GetValues, which keeps that order.
                    using (var reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess, cancellationToken))
                    {
                        // Names are mapped once per result set and reused for every row.
                        var columnNamesInQueryResult = GetColumnNamesInQueryResult(reader);
                        while (await reader.ReadAsync(cancellationToken))
                        {
                            var item = ReadRecord(columnNamesInQueryResult, reader);

                            result.Add(item);
                        }
                    }
                }
            }

            return result;
        }
        catch (Exception ex)
        {
            {
                _eventLogger?.AddToErrorLog(ex);
            }
            throw new Exception("Error! " + ex.Message + "  DataList: " + _tableName, ex);
        }
    }

    /// <summary>
    /// Counts all rows without a filter; this method has no logging wrapper, so errors reach the
    /// caller unchanged.
    /// </summary>
    public async Task<int> GetCount()
    {
        var cancellationToken = (new CancellationToken());

        using (var connection = new SqlConnection(DatabaseConnectionString))
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                        declare @SqlCmd nvarchar(max) = 'select count(*) from ' + quoteName(@SchemaName) + '.' + quotename(@TableName)
                        exec sp_executesql @SqlCmd;";

                command.Parameters.AddWithValue("@SchemaName", _schemaName);
                command.Parameters.AddWithValue("@TableName", _tableName);

                await connection.OpenAsync(cancellationToken);

                // count(*) returns an int in T-SQL, so the cast of the scalar holds.
                return (int)await command.ExecuteScalarAsync(cancellationToken);
            }
        }
    }

    /// <summary>
    /// Counts rows matching the filter, and when sampling every Nth row, counts only the sampled
    /// rows.
    /// </summary>
    public async Task<int> GetCount(DataListItemsFilter dataListItemsFilter)
    {
        // With no sampling and no expressions the plain count is used and no metadata is loaded.
        if (dataListItemsFilter.GetEveryNthRecord <= 1
            && (dataListItemsFilter.ExpressionGroup?.Expressions == null || dataListItemsFilter.ExpressionGroup.Expressions.Length == 0))
        {
            return await GetCount();
        }

        await FillColumnDefinitions();

        var cancellationToken = new CancellationToken();

        var whereClause = dataListItemsFilter.GetWhereClause(Columns!);

        // Expressions may still give no text, for example when every nested group is empty;
        // without sampling this also falls back to the plain count.
        if (string.IsNullOrWhiteSpace(whereClause.WhereString) && dataListItemsFilter.GetEveryNthRecord <= 1)
        {
            return await GetCount();
        }

        var parameters = whereClause.GetParameters();
        // The where clause parameters come first, followed by schema, table and the comma-joined
        // variable declarations that sp_executesql receives as @ExecParams.
        var sqlParameters = new List<SqlParameter>(parameters.SqlParameters)
        {
            new SqlParameter("@SchemaName", _schemaName),
            new SqlParameter("@TableName", _tableName),
            new SqlParameter("@ExecParams", string.Join(",", parameters.VariablesDeclaration))
        };

        using (var connection = new SqlConnection(DatabaseConnectionString))
        {
            using (var command = connection.CreateCommand())
            {
                command.Parameters.AddRange(sqlParameters.ToArray());

                // The comma is written only when there are variable assignments, so the exec line
                // ends cleanly when the filter has none.
                var comma = new List<string>(parameters.VariablesValues).Count > 0 ? ", " : "";

                // When only sampling applies, the where text is the empty literal '' so the
                // concatenation below stays valid.
                var whereClauseStatements = string.IsNullOrWhiteSpace(whereClause.WhereString) ? new List<string> { "''" } : SplitWhereClauseToStatements(whereClause);
                // Each chunk goes into its own nvarchar(max) variable; two chunks give "declare
                // @st0 … = …;" and "declare @st1 … = …", and the condition becomes "@st0 + @st1".
                var statementsDeclarations = string.Join(";\n\n", whereClauseStatements.Select((q, index) => (string)$"declare @st{index} nvarchar(max) = {q}"));
                var finalWhereClause = string.Join(" + ", whereClauseStatements.Select((q, index) => (string)$"@st{index}"));
                // Sampling numbers the filtered rows by the ordering column and counts those whose
                // number is divisible by N. Example: N = 3 over 10 matching rows keeps rows 3, 6
                // and 9, so the count is 3.
                var countSource = dataListItemsFilter.GetEveryNthRecord > 1
                    ? $"'select count(*) from (select row_number() over(order by {QuoteIdentifier(dataListItemsFilter.GetEveryNthRecordOrderingColumnName)}) as __rowNumber from ' + quoteName(@SchemaName) + '.' + quotename(@TableName) + {finalWhereClause} + ') foo where foo.__rowNumber % {dataListItemsFilter.GetEveryNthRecord} = 0'"
                    : $"'select count(*) from ' + quoteName(@SchemaName) + '.' + quotename(@TableName) + {finalWhereClause}";

                command.CommandText = (string)$@"
                            {statementsDeclarations}
                            declare @SqlCmd nvarchar(max) =
                                {countSource}
                            exec sp_executesql @SqlCmd, @ExecParams{comma}{string.Join(",", parameters.VariablesValues)};";

                await connection.OpenAsync(cancellationToken);

                // Unlike the other calls here, no cancellation token is passed to this one.
                return (int)await command.ExecuteScalarAsync();
            }
        }
    }

    /// <summary>
    /// Returns the first matching row, or null when no row matches or the reader yields nothing.
    /// </summary>
    public async Task<IDictionary<string, object>?> GetFirstBy(string fieldName, object fieldValue)
    {
        try
        {
            await FillColumnDefinitions();

            var cancellationToken = (new CancellationToken());

            // The field must be a known column; otherwise this throws before any connection is
            // opened.
            var fieldColumnInformation = Columns?.FirstOrDefault(x => x.ColumnDefinition?.Name == fieldName);
            if (fieldColumnInformation == null)
            {
                throw new Exception("Column not found " + fieldName);
            }

            using (var connection = new SqlConnection(DatabaseConnectionString))
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = @"
                            declare @SqlCmd nvarchar(max) =
                                'select top 1 * from ' + quoteName(@SchemaName) + '.' + quotename(@TableName)
                                + ' where ' + quotename(@FieldName) + ' = @FieldValueVariable;'
                            exec sp_executesql @SqlCmd, @ExecParams, @FieldValueVariable = @FieldValue;";

                    command.Parameters.AddWithValue("@SchemaName", _schemaName);
                    command.Parameters.AddWithValue("@TableName", _tableName);
                    command.Parameters.AddWithValue("@FieldName", fieldColumnInformation.Name);
                    command.Parameters.AddWithValue("@FieldValue", fieldValue);
                    command.Parameters.AddWithValue("@ExecParams", "@FieldValueVariable " + fieldColumnInformation.DataTypeDeclaration);

                    await connection.OpenAsync(cancellationToken);
                    using (var reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess, cancellationToken))
                    {
                        var columnNamesInQueryResult = GetColumnNamesInQueryResult(reader);
                        if (await reader.ReadAsync(cancellationToken))
                        {
                            var item = ReadRecord(columnNamesInQueryResult, reader);

                            return item;
                        }
                    }
                }
            }

            return null;
        }
        catch (Exception ex)
        {
                _eventLogger?.AddToErrorLog(ex);
            throw new Exception("Error! " + ex.Message + "  DataList: " + _tableName, ex);
        }
    }

    /// <summary>
    /// Paged filtered read with all columns; it forwards to the private overload with no column
    /// list.
    /// </summary>
    public Task<IEnumerable<IDictionary<string, object>>?> GetWithFilter(DataListItemsFilter dataListItemsFilter, int offset, int limit, string orderByColumn = "_id", bool useDescendingOrder = false)
    {
        return GetWithFilter(dataListItemsFilter, null, offset, limit, orderByColumn, useDescendingOrder);
    }

    /// <summary>
    /// Reads all matching rows (offset 0, no limit) with the chosen columns, ordered by _id.
    /// </summary>
    public Task<IEnumerable<IDictionary<string, object>>?> GetWithFilter(DataListItemsFilter dataListItemsFilter, string[]? selectColumns = null)
    {
        return GetWithFilter(dataListItemsFilter, selectColumns, 0, 0, "_id", false);
    }

    /// <summary>
    /// Runs one select per filter and joins them with UNION ALL in a single dynamic statement, so
    /// the result is the rows of all filters in one list, duplicates kept.
    /// </summary>
    public async Task<IEnumerable<IDictionary<string, object>>?> GetUnionAllWithFilter(DataListItemsFilter[] dataListItemsFilters, string[]? selectColumns = null)
    {
        await FillColumnDefinitions();

        var queries = new List<string>();
        var whereStatementDeclaration = new List<string>();
        var variablesDeclaration = new List<string>();
        var variablesValues = new List<string>();
        var sqlParameters = new List<SqlParameter>
        {
            new SqlParameter("@SchemaName", _schemaName),
            new SqlParameter("@TableName", _tableName)
        };

        // Requested columns unknown to the metadata are dropped; a null list selects "*".
        var validSelectedColumns = selectColumns?.OrEmpty().Where(c => Columns.Any(x => x.Name == c)) ?? new[] { "*" };

        // When one filter samples, every branch numbers its rows, so that all give the same columns; a
        // filter that does not sample keeps every row.
        var sampled = dataListItemsFilters.Any(f => f.GetEveryNthRecord > 1);
        for (int queryNo = 0; queryNo < dataListItemsFilters.Length; queryNo++)
        {
            var dataListItemsFilter = dataListItemsFilters[queryNo];
            var columsToBeSelected = string.Join(",", validSelectedColumns);
            // Example: selecting ["Name"] while any filter samples gives "Name,__rowNumber", so
            // every branch returns the same columns as the sampled ones.
            if (columsToBeSelected != "*" && sampled)
            {
                columsToBeSelected += ",__rowNumber";
            }
            var sqlQuery = "";
            // The filter's index is the query number, so its value variables get a suffix distinct
            // from the other branches, e.g. @Price_ValueVariable_1_1 for the second filter's first
            // expression.
            var whereClause = dataListItemsFilter.GetWhereClause(queryNo, Columns);

            if (string.IsNullOrWhiteSpace(whereClause.WhereString))
            {
                // The Math.Max keeps the modulus at least 1; a non-sampling filter gets "% 1 = 0",
                // which every row meets.
                if (sampled)
                    sqlQuery = $"'select {columsToBeSelected} from (SELECT row_number() over(order by {QuoteIdentifier(dataListItemsFilter.GetEveryNthRecordOrderingColumnName)}) as {"__rowNumber"}, * FROM '+ quoteName(@SchemaName) + '.' + quotename(@TableName) +') foo_{queryNo} where foo_{queryNo}.{"__rowNumber"} % {Math.Max(1, dataListItemsFilter.GetEveryNthRecord)} = 0'";
                else
                {
                    sqlQuery = $"'select {columsToBeSelected} from " + "' + quoteName(@SchemaName) + '.' + quotename(@TableName)";
                }
                queries.Add(sqlQuery);
                continue;
            }

            // Parameters already added by an earlier filter are skipped by name, so a column-name
            // parameter used by several filters appears once in the command.
            var parameters = whereClause.GetParameters();

            foreach (var sqlParameter in parameters.SqlParameters)
            {
                if (!sqlParameters.Exists(x => x.ParameterName == sqlParameter.ParameterName))
                {
                    sqlParameters.Add(sqlParameter);
                }
            }

            // Declarations and assignments are collected from every filter and passed together in
            // the one exec call.
            variablesDeclaration.AddRange(parameters.VariablesDeclaration);
            variablesValues.AddRange(parameters.VariablesValues);

            var whereClauseStatements = SplitWhereClauseToStatements(whereClause);
            // Chunk variables are named @st_{query}_{chunk}, e.g. @st_1_0, so branches do not
            // redeclare each other's variables.
            var statementsDeclarations = string.Join(";\n", whereClauseStatements.Select((q, index) => (string)$"declare @st_{queryNo}_{index} nvarchar(max) = {q}"));
            var finalWhereClause = string.Join(" + ", whereClauseStatements.Select((q, index) => (string)$"@st_{queryNo}_{index}"));

            whereStatementDeclaration.Add(statementsDeclarations);

            // The derived table alias carries the query number so each branch's subquery has its
            // own name.
            if (sampled)
                sqlQuery =
                    $"'select {columsToBeSelected} from (" +
                    $"select row_number() over(order by {QuoteIdentifier(dataListItemsFilter.GetEveryNthRecordOrderingColumnName)}) as {"__rowNumber"}, * from '" +
                    $" + quoteName(@SchemaName) + '.' + quotename(@TableName) + {finalWhereClause}" +
                    $" + ') foo_{queryNo}\r\n" +
                    $" where foo_{queryNo}.{"__rowNumber"} % {Math.Max(1, dataListItemsFilter.GetEveryNthRecord)} = 0'";
            else
            {
                sqlQuery = $"'select {columsToBeSelected} from ' + quoteName(@SchemaName) + '.' + quotename(@TableName) + " + finalWhereClause;
            }

            queries.Add(sqlQuery);
        }

        // Added after the loop so that @ExecParams holds the declarations of every filter.
        sqlParameters.Add(new SqlParameter("@ExecParams", string.Join(",", variablesDeclaration)));

        var cancellationToken = new CancellationToken();

        using (var connection = new SqlConnection(DatabaseConnectionString))
        {
            using (var command = connection.CreateCommand())
            {
                var comma = variablesValues.Count > 0 ? ", " : "";
                command.Parameters.AddRange(sqlParameters.ToArray());
                // The batch declares all chunk variables, builds @SqlCmd as the branch queries
                // joined by ' UNION ALL ', then runs it. Example with two filters: 'select * from
                // …' + ' UNION ALL ' + 'select * from … ' + @st_1_0.
                command.CommandText = $"{string.Join(";\n", whereStatementDeclaration)}; \n" +
                                      $"declare @SqlCmd nvarchar(max) = {string.Join($"\n+ ' UNION ALL '+\n ", queries)}; \n" +
                                      $"exec sp_executesql @SqlCmd, @ExecParams{comma}{string.Join(",", variablesValues)};";

                await connection.OpenAsync(cancellationToken);

                using (var reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess, cancellationToken))
                {
                    var columnNamesInQueryResult = GetColumnNamesInQueryResult(reader);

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
    }

    /// <summary>
    /// Inserts one row from the dictionary and returns its identifier; for int identifiers the new
    /// identity is also written back into newItem.
    /// </summary>
    public async Task<TIdentifier> Create(IDictionary<string, object> newItem)
    {
        try
        {
            await FillColumnDefinitions();

            var cancellationToken = (new CancellationToken());

            var idColumnInformation = Columns?.FirstOrDefault(x => x.ColumnDefinition?.SimplifiedName == "_id");
            if (idColumnInformation == null)
            {
                throw new Exception("Required column _id not found");
            }

            // Runs before the column loop so that a generated Guid or string id is included in the
            // insert.
            SetItemId(idColumnInformation, newItem);

            using (var connection = new SqlConnection(DatabaseConnectionString))
            {
                using (var command = connection.CreateCommand())
                {
                    var commandText = new StringBuilder();
                    commandText.Append(@"
declare @SqlCmd nvarchar(max) =
    'insert into ' + quoteName(@SchemaName) + '.' + quotename(@TableName) + ' ('");

                    var columnVariables = new StringBuilder();
                    var columnVariableAssignments = new StringBuilder();
                    var valuesText = new StringBuilder();
                    var i = 0;

                    // Loop over columns in DB list to build SQL query
                    foreach (var columnInformation in Columns!)
                    {
                        // Columns missing from the item and generated columns (computed or
                        // identity) are left out of the insert.
                        if (!newItem.ContainsKey(columnInformation.ColumnDefinition.Name) || columnInformation.ColumnDefinition.IsGenerated)
                        {
                            continue;
                        }

                        object newValue = newItem[columnInformation.ColumnDefinition.Name];
                        // DateTime.MinValue is stored as NULL, as is a null value.
                        if (newValue is DateTime dtNewValue && dtNewValue == DateTime.MinValue)
                        {
                            newValue = DBNull.Value;
                        }

                        // The index i suffixes each column's name parameter, value parameter and
                        // typed variable, keeping the three in step.
                        command.Parameters.AddWithValue($"@ColumnName_{i}", columnInformation.Name);
                        command.Parameters.AddWithValue($"@ColumnValue_{i}", newValue ?? DBNull.Value);

                        commandText.Append($" + quotename(@ColumnName_{i}) + ', '");
                        valuesText.Append($"@ColumnValueVariable_{i}, ");
                        // Each variable is declared with the column's own type, so values are
                        // converted by the server to that type.
                        columnVariables.Append($"@ColumnValueVariable_{i} {columnInformation.DataTypeDeclaration}, ");
                        columnVariableAssignments.Append($"@ColumnValueVariable_{i} = @ColumnValue_{i}, ");

                        i++;
                    }

                    // An item with no insertable column throws instead of sending an empty column
                    // list.
                    if (i == 0)
                    {
                        throw new Exception("No data to insert");
                    }

                    // These three trim the trailing ", " from their lists.
                    valuesText.Remove(valuesText.Length - 2, 2);
                    columnVariables.Remove(columnVariables.Length - 2, 2);
                    columnVariableAssignments.Remove(columnVariableAssignments.Length - 2, 2);
                    // Removes the last "+ ', '" separator so the column list ends right after the
                    // last quotename call.
                    commandText.Remove(commandText.Length - 6, 6);

                    // Example with columns A and B: 'insert into ' + … + ' (' +
                    // quotename(@ColumnName_0) + ', ' + quotename(@ColumnName_1) + ') values
                    // (@ColumnValueVariable_0, @ColumnValueVariable_1); select scope_identity();'.
                    commandText.Append(@" + ')
    values (");
                    commandText.Append(valuesText);
                    // The assignments follow @ExecParams, e.g. "@ColumnValueVariable_0 =
                    // @ColumnValue_0, @ColumnValueVariable_1 = @ColumnValue_1".
                    commandText.Append(@"); select scope_identity();';
exec sp_executesql @SqlCmd, @ExecParams,").Append(columnVariableAssignments).Append(';');

                    command.Parameters.AddWithValue("@SchemaName", _schemaName);
                    command.Parameters.AddWithValue("@TableName", _tableName);
                    command.Parameters.AddWithValue("@ExecParams", columnVariables.ToString());

                    command.CommandText = commandText.ToString();

                    await connection.OpenAsync(cancellationToken);
                    // scope_identity runs inside the same dynamic statement as the insert, so it
                    // returns the identity generated by that insert.
                    var insertedId = await command.ExecuteScalarAsync(cancellationToken);
                    if (typeof(TIdentifier) == typeof(int))
                    {
                        newItem[idColumnInformation.ColumnDefinition.Name] = Convert.ToInt32(insertedId);
                    }

                    // For string and Guid identifiers this returns the id placed by SetItemId or
                    // given by the caller.
                    return (TIdentifier)newItem[idColumnInformation.ColumnDefinition.Name];
                }
            }
        }
        catch (Exception ex)
        {
            {
                _eventLogger?.AddToErrorLog(ex);
            }
            throw new Exception("Error! " + ex.Message + "  DataList: " + _tableName, ex);
        }
    }

    /// <summary>
    /// Inserts all items in one transaction with SqlBulkCopy, checking constraints; it returns
    /// their ids, or null for int identifiers.
    /// </summary>
    public async Task<TIdentifier[]?> BulkCreate(IEnumerable<IDictionary<string, object>> newItems)
    {
        try
        {
            await FillColumnDefinitions();

            var cancellationToken = (new CancellationToken());

            var columns = Columns?.ToArray();
            var idColumnInformation = Columns?.FirstOrDefault(x => x.ColumnDefinition?.SimplifiedName == "_id");
            if (idColumnInformation == null)
            {
                throw new Exception("Required column _id not found");
            }

            // Throws when there are no items or the first item has no keys.
            if (!newItems.OrEmpty().Any() || newItems.First().Keys.Count == 0)
            {
                throw new Exception("Could not create empty records");
            }

            var dataTable = new DataTable();
            foreach (var newItem in newItems)
            {
                SetItemId(idColumnInformation, newItem);

                // The table's columns are created once, from the metadata in ordinal order, with
                // Nullable<> removed from each type because DataColumn does not take nullable
                // types; nulls travel as DBNull.
                if (dataTable.Columns.Count == 0)
                {
                    var dataColumns = columns.Select(c => new DataColumn(c.Name, Nullable.GetUnderlyingType(c.ColumnDefinition.Type) ?? c.ColumnDefinition.Type)).ToArray();
                    dataTable.Columns.AddRange(dataColumns);
                }

                var newRow = dataTable.NewRow();
                foreach (var columnInformation in columns)
                {
                    // Every metadata column gets a value in every row: absent keys and
                    // DateTime.MinValue become DBNull.
                    if (newItem.TryGetValue(columnInformation.ColumnDefinition.Name, out object newValue))
                    {
                        if (newValue is DateTime dtNewValue && dtNewValue == DateTime.MinValue)
                        {
                            newValue = DBNull.Value;
                        }
                    }
                    else
                    {
                        newValue = DBNull.Value;
                    }

                    newRow[columnInformation.Name] = newValue;
                    newValue = null;
                }

                dataTable.Rows.Add(newRow);
            }

            using (var connection = new SqlConnection(DatabaseConnectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using var transaction = connection.BeginTransaction();

                using var bc = new SqlBulkCopy(connection, SqlBulkCopyOptions.CheckConstraints, transaction);
                // The batch size aims at about 25000 cells per batch; with 10 columns, each batch
                // holds 2500 rows.
                bc.BatchSize = 25000 / Columns.Count();
                // The destination name is schema and table joined with a dot, without bracket
                // quoting.
                bc.DestinationTableName = _schemaName + '.' + _tableName;

                await bc.WriteToServerAsync(dataTable, cancellationToken);

                await transaction.CommitAsync(cancellationToken);
                // Identity values assigned by the server are not read back, so int identifiers
                // give null.
                if (typeof(TIdentifier) == typeof(int))
                {
                    return null;
                }
                return newItems.Select(x => (TIdentifier)x[idColumnInformation.ColumnDefinition.Name]).ToArray();
            }
        }
        catch (Exception ex)
        {
            {
                _eventLogger?.AddToErrorLog(ex);
            }
            throw new Exception("Error! " + ex.Message + "  DataList: " + _tableName, ex);
        }
    }

    /// <summary>
    /// Prepares the _id before insert: a string or Guid identifier gets a new Guid when
    /// GetSafeGuidValue yields null or Guid.Empty, and an int identifier is set to null for the
    /// database to assign.
    /// </summary>
    private static void SetItemId(ColumnInformation idColumnInformation, IDictionary<string, object> newItem)
    {
        if (typeof(TIdentifier) == typeof(string))
        {
            var id = newItem.GetSafeGuidValue(idColumnInformation.ColumnDefinition.Name, false).GetValueOrDefault();
            if (id == default)
            {
                newItem[idColumnInformation.ColumnDefinition.Name] = Guid.NewGuid().ToString();
            }
        }

        if (typeof(TIdentifier) == typeof(Guid))
        {
            var id = newItem.GetSafeGuidValue(idColumnInformation.ColumnDefinition.Name, false).GetValueOrDefault();
            if (id == default)
            {
                newItem[idColumnInformation.ColumnDefinition.Name] = Guid.NewGuid();
            }
        }

        if (typeof(TIdentifier) == typeof(int))
        {
            newItem[idColumnInformation.ColumnDefinition.Name] = null;
        }
    }

    /// <summary>
    /// Returns the row with the given id, or null when none matches.
    /// </summary>
    public async Task<IDictionary<string, object>> Read(TIdentifier id)
    {
        try
        {
            await FillColumnDefinitions();

            var cancellationToken = (new CancellationToken());

            var idColumnInformation = Columns.FirstOrDefault(x => x.ColumnDefinition.SimplifiedName == "_id");
            if (idColumnInformation == null)
            {
                throw new Exception("Required column _id not found");
            }

            Dictionary<string, object?>? item = null;

            using (var connection = new SqlConnection(DatabaseConnectionString))
            {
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
                    // The id is compared through @IDValueVariable, declared with the id column's
                    // type.
                    command.Parameters.AddWithValue("@IDValue", id);
                    command.Parameters.AddWithValue("@ExecParams", "@IDValueVariable " + idColumnInformation.DataTypeDeclaration);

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
            }

            return item;
        }
        catch (Exception ex)
        {
            {
                _eventLogger?.AddToErrorLog(ex);
            }
            throw new Exception("Error! " + ex.Message + "  DataList: " + _tableName, ex);
        }
    }

    /// <summary>
    /// Updates only the given keys of one row; _id, generated columns, columns with a negative
    /// ColumnNumber and absent keys are skipped.
    /// </summary>
    public async Task Update(TIdentifier id, IDictionary<string, object> updatedItem)
    {
        try
        {
            await FillColumnDefinitions();

            var cancellationToken = (new CancellationToken());

            var idColumnInformation = Columns!.FirstOrDefault(x => x.ColumnDefinition.SimplifiedName == "_id");
            if (idColumnInformation == null)
            {
                throw new Exception("Required column _id not found");
            }

            using (var connection = new SqlConnection(DatabaseConnectionString))
            {
                using (var command = connection.CreateCommand())
                {
                    var commandText = new StringBuilder();
                    commandText.Append(@"
declare @SqlCmd nvarchar(max) =
    'update ' + quoteName(@SchemaName) + '.' + quotename(@TableName) + ' set '");

                    var columnVariables = new StringBuilder();
                    var columnVariableAssignments = new StringBuilder();
                    var i = 0;

                    foreach (var columnInformation in Columns)
                    {
                        if ((columnInformation.ColumnDefinition.SimplifiedName == "_id") ||
                            (columnInformation.ColumnDefinition.IsGenerated) ||
                            (!updatedItem.ContainsKey(columnInformation.ColumnDefinition.Name)) ||
                            (columnInformation.ColumnDefinition.ColumnNumber < 0))
                        {
                            continue;
                        }

                        object newValue = updatedItem[columnInformation.ColumnDefinition.Name];
                        if (newValue is DateTime dtNewValue && dtNewValue == DateTime.MinValue)
                        {
                            newValue = DBNull.Value;
                        }

                        command.Parameters.AddWithValue($"@ColumnName_{i}", columnInformation.Name);
                        command.Parameters.AddWithValue($"@ColumnValue_{i}", newValue ?? DBNull.Value);

                        commandText.Append($" + quotename(@ColumnName_{i}) + ' = @ColumnValueVariable_{i}, '");
                        // These begin with ", " because they are appended after the
                        // @IDValueVariable declaration and assignment, e.g. "@IDValueVariable int,
                        // @ColumnValueVariable_0 nvarchar(50)".
                        columnVariables.Append($", @ColumnValueVariable_{i} {columnInformation.DataTypeDeclaration}");
                        columnVariableAssignments.Append($", @ColumnValueVariable_{i} = @ColumnValue_{i}");

                        i++;
                    }

                    // With nothing to update, no command is sent.
                    if (i == 0)
                    {
                        return;
                    }

                    // Each set fragment ends in ", '"; removing the two characters before the
                    // final quote drops the trailing ", ". Example with Name only: 'update … set '
                    // + quotename(@ColumnName_0) + ' = @ColumnValueVariable_0' + ' where ' +
                    // quotename(@IDName) + ' = @IDValueVariable;'.
                    commandText.Remove(commandText.Length - 3, 2);
                    commandText.Append(@"
    + ' where ' + quotename(@IDName) + ' = @IDValueVariable;';
exec sp_executesql @SqlCmd, @ExecParams, @IDValueVariable = @IDValue").Append(columnVariableAssignments).Append(';');

                    command.Parameters.AddWithValue("@SchemaName", _schemaName);
                    command.Parameters.AddWithValue("@TableName", _tableName);
                    command.Parameters.AddWithValue("@IDName", idColumnInformation.Name);
                    command.Parameters.AddWithValue("@IDValue", id);
                    command.Parameters.AddWithValue("@ExecParams", $"@IDValueVariable {idColumnInformation.DataTypeDeclaration}{columnVariables}");

                    // Debug.WriteLine output appears only in builds with DEBUG defined.
                    System.Diagnostics.Debug.WriteLine($"Parameters for list '{_schemaName}.{_tableName}' with _id='{id}'");
                    foreach (SqlParameter commandParameter in command.Parameters)
                    {
                        System.Diagnostics.Debug.WriteLine($"** {commandParameter.ParameterName} = {commandParameter.Value}");
                    }
                    command.CommandText = commandText.ToString();

                    await connection.OpenAsync(cancellationToken);
                    await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
        }
        catch (Exception ex)
        {
            {
                _eventLogger?.AddToErrorLog(ex);
            }
            throw new Exception("Error! " + ex.Message + "  DataList: " + _tableName, ex);
        }
    }

    /// <summary>
    /// Deletes whatever rows the given query returns by wrapping it in a CTE; the query text is run
    /// as passed, with no parameters.
    /// </summary>
    public async Task Delete(string itemsQuery)
    {
        try
        {
            await  FillColumnDefinitions();

            var cancellationToken = (new CancellationToken());

            using (var connection = new SqlConnection(DatabaseConnectionString))
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = ";WITH cte AS (" + itemsQuery + ") DELETE from cte;";

                    await connection.OpenAsync(cancellationToken);
                    await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
        }
        catch (Exception ex)
        {
            {
                _eventLogger?.AddToErrorLog(ex);
            }
            throw new Exception("Error! " + ex.Message + "  DataList: " + _tableName, ex);
        }
    }

    /// <summary>
    /// Deletes the row with the given id; no error is raised when no row matches.
    /// </summary>
    public async Task Delete(TIdentifier id)
    {
        try
        {
            await FillColumnDefinitions();

            var cancellationToken = (new CancellationToken());

            var idColumnInformation = Columns.FirstOrDefault(x => x.ColumnDefinition.SimplifiedName == "_id");
            if (idColumnInformation == null)
            {
                throw new Exception("Required column _id not found");
            }

            using (var connection = new SqlConnection(DatabaseConnectionString))
            {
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
                    command.Parameters.AddWithValue("@ExecParams", "@IDValueVariable " + idColumnInformation.DataTypeDeclaration);

                    await connection.OpenAsync(cancellationToken);
                    await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
        }
        catch (Exception ex)
        {
            {
                _eventLogger?.AddToErrorLog(ex);
            }
            throw new Exception("Error! " + ex.Message + "  DataList: " + _tableName, ex);
        }
    }

    /// <summary>
    /// Loads the metadata only while Columns is still null; every method that needs it calls this
    /// first.
    /// </summary>
    internal async Task FillColumnDefinitions()
    {
        if (Columns == null)
        {
            Columns = await GetColumnDefinitions();
        }
    }

    /// <summary>
    /// Reads the table's or view's columns ('U' or 'V' objects) in ordinal order, combining
    /// sys.columns for the computed and identity flags with INFORMATION_SCHEMA.COLUMNS for type,
    /// nullability, length, precision and scale.
    /// </summary>
    internal async Task<ColumnInformation[]?> GetColumnDefinitions()
    {
        var cancellationToken = (new CancellationToken());
        var columns = new List<ColumnInformation>();

        using (var connection = new SqlConnection(DatabaseConnectionString))
        {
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
                        // Starting at -1 with ++i reads the fields in select-list order, so the
                        // SELECT and these reads must change together.
                        var i = -1;
                        var dbColumnName = reader.GetString(++i);
                        var dbIsComputed = reader.GetBoolean(++i);
                        var dbIsIdentity = reader.GetBoolean(++i);
                        var columnNumber = reader.GetInt32(++i);
                        var dbColumnType = reader.GetString(++i);
                        var dbIsNullable = reader.GetString(++i) == "YES";
                        // Nullable because only character and binary types have a maximum length.
                        long? dbCharMaxLength = !reader.IsDBNull(++i) ? Convert.ToInt64(reader.GetValue(i)) : null;
                        // NUMERIC_PRECISION is a tinyint and NUMERIC_SCALE an int in
                        // INFORMATION_SCHEMA, hence GetByte here and GetInt32 next.
                        byte? dbNumericPrecision = !reader.IsDBNull(++i) ? Convert.ToByte(reader.GetByte(i)) : null;
                        byte? dbNumericScale = !reader.IsDBNull(++i) ? Convert.ToByte(reader.GetInt32(i)): null;

                        var columnType = GetColumnType(dbColumnType, dbIsNullable);
                        // A column counts as generated when it is computed or an identity; it is
                        // required when not nullable.
                        var columnDefinition = ColumnDefinitionFactory.GetColumnDefinition(dbColumnName, columnType, !dbIsNullable, dbCharMaxLength, columnNumber, (dbIsComputed || dbIsIdentity));
                        columns.Add(new ColumnInformation(dbColumnName, dbColumnType, dbIsNullable, dbCharMaxLength, dbNumericPrecision, dbNumericScale, columnDefinition));
                    }
                }
            }
        }

        return columns.ToArray();
    }

    /// <summary>
    /// Shared filtered read: builds the select with optional every-Nth sampling, adds ORDER BY with
    /// OFFSET/FETCH, and returns each row as a dictionary.
    /// </summary>
    private async Task<IEnumerable<IDictionary<string, object>>?> GetWithFilter(DataListItemsFilter dataListItemsFilter, string[]? selectColumns, int offset, int limit, string orderByColumn, bool useDescendingOrder)
    {
        await FillColumnDefinitions();

        var cancellationToken = new CancellationToken();

        var validSelectedColumns = selectColumns?.OrEmpty().Where(c => Columns.Any(x => x.Name == c)) ?? new[] { "*" };

        var columsToBeSelected = string.Join(",", validSelectedColumns);
        // An explicit column list needs __rowNumber added when sampling; with "*" the outer select
        // already includes it.
        if (columsToBeSelected != "*" && dataListItemsFilter.GetEveryNthRecord > 1)
        {
            columsToBeSelected += ",__rowNumber";
        }

        var sqlQuery = "";

        var whereClause = dataListItemsFilter.GetWhereClause(Columns!);
        var whereStatementDeclaration = new List<string>();
        var variablesDeclaration = new List<string>();
        var variablesValues = new List<string>();
        var sqlParameters = new List<SqlParameter>
        {
            new SqlParameter("@SchemaName", _schemaName),
            new SqlParameter("@TableName", _tableName)
        };

        // With no condition text, no chunk variables or value variables are declared and
        // @ExecParams is empty.
        if (string.IsNullOrWhiteSpace(whereClause.WhereString))
        {
            if (dataListItemsFilter.GetEveryNthRecord > 1)
                sqlQuery =
                    $"'select {columsToBeSelected} from (SELECT row_number() over(order by {QuoteIdentifier(dataListItemsFilter.GetEveryNthRecordOrderingColumnName)}) as {"__rowNumber"}, * FROM '+ quoteName(@SchemaName) + '.' + quotename(@TableName) +') foo where foo.{"__rowNumber"} % {dataListItemsFilter.GetEveryNthRecord} = 0'";
            else
            {
                sqlQuery = $"'select {columsToBeSelected} from " + "' + quoteName(@SchemaName) + '.' + quotename(@TableName)";
            }
        }
        else
        {
            var parameters = whereClause.GetParameters();

            variablesValues.AddRange(parameters.VariablesValues);
            sqlParameters.AddRange(parameters.SqlParameters);
            variablesDeclaration.AddRange(parameters.VariablesDeclaration);

            var whereClauseStatements = SplitWhereClauseToStatements(whereClause);
            // Chunk variables are @st_0, @st_1 and so on, joined with "+" into the condition.
            var statementsDeclarations = string.Join(";\n", whereClauseStatements.Select((q, index) => (string)$"declare @st_{index} nvarchar(max) = {q}"));

            var finalWhereClause = string.Join(" + ", whereClauseStatements.Select((q, index) => (string)$"@st_{index}"));

            whereStatementDeclaration.Add(statementsDeclarations);
            if (dataListItemsFilter.GetEveryNthRecord > 1)
                sqlQuery =
                    $"'select {columsToBeSelected} from (" +
                    $"select row_number() over(order by {QuoteIdentifier(dataListItemsFilter.GetEveryNthRecordOrderingColumnName)}) as {"__rowNumber"}, * from '" +
                    $" + quoteName(@SchemaName) + '.' + quotename(@TableName) + {finalWhereClause}" +
                    $" + ') foo\r\n" +
                    $" where foo.{"__rowNumber"} % {dataListItemsFilter.GetEveryNthRecord} = 0'";
            else
            {
                sqlQuery = $"'select {columsToBeSelected} from ' + quoteName(@SchemaName) + '.' + quotename(@TableName) + " + finalWhereClause;
            }
        }

        sqlParameters.Add(new SqlParameter("@ExecParams", string.Join(",", variablesDeclaration)));

        var limitStatement = PrepareOffsetFetchStatement(offset, limit);
        // T-SQL allows OFFSET/FETCH only after ORDER BY, so an order is always given. Example:
        // "_id", descending, offset 20, limit 10 gives "' ORDER BY [_id] desc  offset 20 rows
        // fetch next 10 rows only '".
        var orderByStatement = $"' ORDER BY {QuoteIdentifier(orderByColumn)} {(useDescendingOrder ? "desc" : "")} {limitStatement} '";

        using (var connection = new SqlConnection(DatabaseConnectionString))
        {
            using (var command = connection.CreateCommand())
            {
                var comma = variablesValues.Count > 0 ? ", " : "";
                command.Parameters.AddRange(sqlParameters.ToArray());
                command.CommandText = $"{string.Join(";\n", whereStatementDeclaration)}; \n" +
                                      $"declare @SqlCmd nvarchar(max) = {sqlQuery}+{orderByStatement}; \n" +
                                      $"exec sp_executesql @SqlCmd, @ExecParams{comma}{string.Join(",", variablesValues)};";

                await connection.OpenAsync(cancellationToken);
                using (var reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess, cancellationToken))
                {
                    var columnNamesInQueryResult = GetColumnNamesInQueryResult(reader);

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
    }

    /// <summary>
    /// Brackets a name for use inside the dynamic statement's literal: ']' is doubled for the
    /// identifier and "'" for the enclosing string, so a]b'c becomes [a]]b''c]; null gives [].
    /// </summary>
    private static string QuoteIdentifier(string? name)
    {
        return "[" + (name ?? string.Empty).Replace("]", "]]").Replace("'", "''") + "]";
    }

    /// <summary>
    /// Negative values throw; a limit of 0 gives only the offset, e.g. " offset 0 rows ", so all
    /// remaining rows are returned.
    /// </summary>
    private static string PrepareOffsetFetchStatement(int offset, int limit)
    {
        if (offset < 0 || limit < 0)
        {
            throw new Exception("'offset' and 'limit' could not be negative");
        }

        var result = $" offset {offset} rows ";

        if (limit > 0)
        {
            result += $" fetch next {limit} rows only ";
        }

        return result;
    }

    /// <summary>
    /// Maps a SQL Server type name to the CLR type of the column definition; value types become
    /// nullable when the column is, reference types stay as they are, "date" maps to NodaTime
    /// LocalDate either way, and unknown names give object.
    /// </summary>
    private Type GetColumnType(string sqlDataType, bool isNullable)
    {
        return sqlDataType switch
        {
            "bigint" => isNullable ? typeof(long?) : typeof(long),
            "binary" => typeof(byte[]),
            "bit" => isNullable ? typeof(bool?) : typeof(bool),
            "char" => typeof(string),
            "date" => typeof(LocalDate),
            "datetime" => isNullable ? typeof(DateTime?) : typeof(DateTime),
            "datetime2" => isNullable ? typeof(DateTime?) : typeof(DateTime),
            "datetimeoffset" => isNullable ? typeof(DateTimeOffset?) : typeof(DateTimeOffset),
            "decimal" => isNullable ? typeof(decimal?) : typeof(decimal),
            "filestream" => typeof(byte[]),
            "float" => isNullable ? typeof(double?) : typeof(double),
            "image" => typeof(byte[]),
            "int" => isNullable ? typeof(int?) : typeof(int),
            "money" => isNullable ? typeof(decimal?) : typeof(decimal),
            "nchar" => typeof(string),
            "ntext" => typeof(string),
            "numeric" => isNullable ? typeof(decimal?) : typeof(decimal),
            "nvarchar" => typeof(string),
            "real" => isNullable ? typeof(float?) : typeof(float),
            "rowversion" => typeof(byte[]),
            "smalldatetime" => isNullable ? typeof(DateTime?) : typeof(DateTime),
            "smallint" => isNullable ? typeof(short?) : typeof(short),
            "smallmoney" => isNullable ? typeof(decimal?) : typeof(decimal),
            "text" => typeof(string),
            "time" => isNullable ? typeof(TimeSpan?) : typeof(TimeSpan),
            "timestamp" => typeof(byte[]),
            "tinyint" => isNullable ? typeof(byte?) : typeof(byte),
            "uniqueidentifier" => isNullable ? typeof(Guid?) : typeof(Guid),
            "varbinary" => typeof(byte[]),
            "varchar" => typeof(string),
            "xml" => typeof(string),
            _ => typeof(object),
        };
    }

    /// <summary>
    /// Wraps the condition as the literal expression "' where … '" and, when that is longer than
    /// 2000 characters, cuts it into blocks of roughly 2000 characters for separate variables.
    /// </summary>
    private static List<string> SplitWhereClauseToStatements(SQLCommandWhereClause whereClause)
    {
        var result = new List<string>();
        var whereString = "' where " + whereClause.WhereString + "'";

        if (whereString.Length > 2000)
        {
            // Splitting at '+' keeps the concatenation's terms whole; each block is rejoined with
            // '+', and callers put " + " between blocks, so the joined result is the same string
            // expression.
            var queue = new Queue<string>(whereString.Split('+'));
            while (queue.Count > 0)
            {
                var block = new List<string>();
                var blockCharsCount = 0;
                // Parts are added while the block holds 2000 characters or fewer, so a block
                // closes on the first part that takes it past 2000; a 5000-character condition
                // gives about three blocks.
                while (blockCharsCount <= 2000 && queue.Count > 0)
                {
                    var part = queue.Dequeue();
                    block.Add(part);
                    blockCharsCount += part.Length;
                }
                result.Add(string.Join("+", block));
            }
        }
        else
        {
            result.Add(whereString);
        }

        return result;
    }

    /// <summary>
    /// Maps each result column to its definition name, keeping __rowNumber as is; columns not found
    /// in the metadata stay null in the array.
    /// </summary>
    private string[] GetColumnNamesInQueryResult(SqlDataReader reader)
    {
        var columnNames = new string[reader.FieldCount];
        for (int i = 0; i < reader.FieldCount; i++)
        {
            var dbColumnName = reader.GetName(i);
            if (dbColumnName == "__rowNumber")
            {
                columnNames[i] = "__rowNumber";
            }
            else
            {
                var col = Columns.FirstOrDefault(x => x.Name == dbColumnName);
                if (col != null)
                    columnNames[i] = col.ColumnDefinition.Name;
            }
        }

        return columnNames;
    }

    /// <summary>
    /// Reads one row as a dictionary with case-insensitive keys, turning DBNull into null.
    /// </summary>
    private Dictionary<string, object?> ReadRecord(string[] columnNamesInQueryResult, SqlDataReader reader)
    {
        object[] values = new object[reader.FieldCount];
        _ = reader.GetValues(values);

        var item = new Dictionary<string, object?>(reader.FieldCount, StringComparer.OrdinalIgnoreCase);

        for (int i = 0; i < reader.FieldCount; i++)
        {
            item.Add(columnNamesInQueryResult[i], DBNull.Value == values[i] ? null : values[i]);

            if (item[columnNamesInQueryResult[i]] is DateTime dtValue)
            {
                // The kind is set to UTC without shifting the time value.
                item[columnNamesInQueryResult[i]] = DateTime.SpecifyKind(dtValue, DateTimeKind.Utc);
            }
            if (item[columnNamesInQueryResult[i]] is decimal decValue)
            {
                // Dividing by 1 with 28 decimal places drops trailing zeros from the scale, e.g.
                // 12.500000 becomes 12.5.
                item[columnNamesInQueryResult[i]] = decValue / 1.0000000000000000000000000000m;
            }
        }

        return item;
    }

    /// <summary>
    /// Returns the database connection string used to open connections.
    /// </summary>
    public override string ToString()
    {
        return DatabaseConnectionString;
    }

    /// <summary>
    /// Execute SQL statements in SQL database, and if query, return results.
    /// </summary>
    public async Task<(int[] NumAffectedRecords, object[] ScalarResults)> ExecuteSQL(string[] sqlStatements, int commandTimeout = 30)
    {
        // Holds the exception caught below so that rollback and logging happen before it is
        // rethrown.
        object? exc = default;
        var numAffectedRecords = new int[sqlStatements.Length];
        var scalarResults = new List<object>();

        await using (var connection = new SqlConnection(DatabaseConnectionString))
        {
            await connection.OpenAsync();
            // All statements run in this one transaction, so they are committed together or rolled
            // back together.
            var myTrans = await connection.BeginTransactionAsync();

            var i = 0;
            try
            {
                for (i = 0; i < sqlStatements.Length; i++)
                {
                    await using (var commandObj = connection.CreateCommand())
                    {
                        commandObj.Transaction = (SqlTransaction)myTrans;
                        commandObj.CommandText = sqlStatements[i];
                        commandObj.CommandTimeout = commandTimeout;

                        // A statement starting with "select" in any case, with no leading
                        // whitespace, runs as a scalar query: its first column of the first row
                        // goes to ScalarResults and its slot in NumAffectedRecords is -1. Example:
                        // ["update …", "select 1"] gives [n, -1] and [1].
                        if (sqlStatements[i].ToLower().StartsWith("select"))
                        {
                            var scalarResult = await commandObj.ExecuteScalarAsync();
                            scalarResults.Add(scalarResult);
                            numAffectedRecords[i] = -1;

                            continue;
                        }

                        // Any other statement stores its affected-row count at its own index.
                        numAffectedRecords[i] = await commandObj.ExecuteNonQueryAsync();
                    }
                }

                await myTrans.CommitAsync();
            }
            catch (Exception ex)
            {
                exc = ex;
            }

            if (exc is Exception exception)
            {
                try
                {
                    // i points at the failing statement; when the commit itself fails, i equals
                    // the statement count and the logged statement text is empty.
                    _eventLogger?.AddToErrorLog(exception, (object)$"Error running SQL statement on table '{_tableName}': {(i < sqlStatements.Length ? sqlStatements[i] : string.Empty)} \r\n\r\n{exception.Message}", "Please check the parameters, accessibility to the database and try again.", LogMetaData.None);
                    
                    await myTrans.RollbackAsync();
                }
                catch (SqlException rollbackException)
                {
                    // A failed rollback is logged only while the transaction still has a
                    // connection; the original exception is rethrown in either case.
                    if (myTrans.Connection != null)
                    {
                        _eventLogger?.AddToErrorLog(exception, $"An exception of type {rollbackException.GetType()} was encountered while attempting to roll back the transaction.  Error was: {rollbackException.Message}", LogMetaData.None);
                    }
                }
                // Rethrows the original exception with its stack trace preserved.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(exception);
            }
            await connection.CloseAsync();
        }

        return new(numAffectedRecords, scalarResults.ToArray());
    }
}
