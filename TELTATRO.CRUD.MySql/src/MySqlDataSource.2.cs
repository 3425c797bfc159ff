/*
 * Reads and writes the rows of one MySQL table as dictionaries keyed by column definition names.
 * The constructor splits a combined configuration string into the MySQL connection string plus a
 * schema and table name. The first data call loads column metadata from INFORMATION_SCHEMA into
 * _columns, and later calls reuse it to map names, find the _id column and shape values. Most
 * queries have MySQL build the statement text with CONCAT over parameters that hold
 * backtick-quoted identifiers and QUOTE()d values, then PREPARE, EXECUTE and DEALLOCATE it within
 * one command. Result rows pass through GetColumnNamesInQueryResult and ReadRecord, which rename
 * columns and normalize dates, decimals and bit values, and each query opens a new connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.Core.DataSource;
using TELTATRO.CRUD.Core.Extensions;
using TELTATRO.Data.Core.Dictionaries;
using TELTATRO.Data.Core.QueryParameters;
using TELTATRO.Common.Logging;
using MySqlConnector;
using NodaTime;

namespace TELTATRO.CRUD.MySql;

public class MySqlDataSource<TIdentifier> : IDataSource<TIdentifier>
{
    /// <summary>
    /// Column metadata in table ordinal order, filled by GetColumnDefinitions and reused once it
    /// holds at least one entry; it is null until the first data call.
    /// </summary>
    private IEnumerable<ColumnInformation> _columns;

    /// <summary>
    /// Used only by ExecuteSQL to log failures; every use goes through ?., so a null logger just
    /// skips logging.
    /// </summary>
    private readonly IEventLogger _eventLogger;

    public MySqlDataSource(IDataSourceConfiguration configuration, IEventLogger eventLogger)
    {
        _eventLogger = eventLogger;

        // The configuration string is parsed as generic key/value pairs: its
        // DatabaseConnectionString key holds the actual MySQL connection string and its TableName
        // key holds the table, so the outer string itself is never handed to MySQL.
        var csb = new DbConnectionStringBuilder()
        {
            ConnectionString = configuration.ConnectionString
        };

        csb.TryGetValue("DatabaseConnectionString", out var dbc);
        // A missing key leaves dbc null, and Convert.ToString of a null object gives an empty
        // string rather than null.
        DatabaseConnectionString = Convert.ToString(dbc);

        csb.TryGetValue("TableName", out var tn);
        var tableName = Convert.ToString(tn);

        // An empty table name stops construction here, before any schema is worked out.
        if (string.IsNullOrEmpty(tableName))
        {
            throw new Exception(
                "Table name must be included in the connection string.  Use SQLDataSourceConfiguration to build the connection string");
        }

        // Without a dot, the schema is the Database of the inner connection string, e.g. TableName
        // orders with Database=shop gives shop.orders.
        if (!tableName.Contains("."))
        {
            TableName = tableName;
            SchemaName = new MySqlConnectionStringBuilder(DatabaseConnectionString).Database;
        }
        else
        {
            // With a dot, sales.orders gives schema sales and table orders; only the first two
            // pieces are used, so a.b.c gives schema a and table b.
            var tableStringPieces = tableName?.Split('.');
            SchemaName = tableStringPieces[0];
            TableName = tableStringPieces[1];
        }
    }

    /// <summary>
    /// Column creation is not supported here, and AddColumns accordingly does nothing and returns a
    /// completed task.
    /// </summary>
    public bool CanCreateColumns => false;

    public bool IsFriendlyIDRequired => false;

    public string SchemaName { get; }

    public string TableName { get; }

    /// <summary>
    /// The inner MySQL connection string; every connection this class opens uses it.
    /// </summary>
    protected internal string DatabaseConnectionString { get; }

    public async Task<IEnumerable<IColumnDefinition>> GetColumns()
    {
        try
        {
            // Loads metadata on first use; any failure is rethrown with the table name appended to
            // the message and the original kept as the inner exception.
            await GetColumnDefinitions();

            // Each ColumnInformation is projected to its definition, in table ordinal order.
            return _columns?.Select(x => x.ColumnDefinition);
        }
        catch (Exception ex)
        {
            throw new Exception("Error! " + ex.Message + "  DataList: " + TableName, ex);
        }
    }

    public Task AddColumns(IEnumerable<IColumnDefinition> columnDefinitions)
    {
        return Task.CompletedTask;
    }

    public Task<IEnumerable<IDictionary<string, object>>> GetAll(int? offset = null, int? limit = null,
        string orderByColumn = "_id", bool useDescendingOrder = false)
    {
        // Null offset and limit become 0, which PrepareLimitStatement turns into no LIMIT clause,
        // and an empty filter with no column list reads every row with SELECT *.
        return GetWithFilter(new DataListItemsFilter(), null, offset ?? 0, limit ?? 0, orderByColumn,
            useDescendingOrder);
    }

    public async Task<IEnumerable<IDictionary<string, object>>> GetAll(string fieldName, object fieldValue)
    {
        try
        {
            await GetColumnDefinitions();
            // A default CancellationToken can never be canceled, so the awaited calls that receive
            // it do not stop early.
            var cancellationToken = new CancellationToken();

            // The lookup uses the definition name that callers see, while the statement uses the
            // database column name from Name; an unknown field throws before any connection is
            // opened.
            var fieldColumnInformation = _columns?.FirstOrDefault(x => x.ColumnDefinition?.Name == fieldName);
            if (fieldColumnInformation == null)
            {
                throw new Exception("Column not found " + fieldName);
            }

            var result = new List<IDictionary<string, object>>();

            using (var connection = new MySqlConnection(DatabaseConnectionString))
            {
                using (var command = connection.CreateCommand())
                {
                    // MySQL builds the statement text itself: CONCAT joins the literal pieces with
                    // the parameter values, which already carry backticks for identifiers, and
                    // QUOTE turns the value into an escaped string literal. With schema shop,
                    // table orders, field Status and value open, @SqlCmd becomes SELECT * FROM
                    // `shop`.`orders` WHERE `Status`='open', which is then prepared, run and
                    // deallocated in the same batch.
                    command.CommandText =
                        "SET @SqlCmd :=CONCAT('SELECT * FROM ',@schemaName,'.',@tableName,' WHERE ',@fieldName,'=', QUOTE(@fieldValue)); " +
                        "PREPARE dynamic_statement FROM @SqlCmd; " +
                        "EXECUTE dynamic_statement; " +
                        "DEALLOCATE PREPARE dynamic_statement; ";
                    // Each parameter name matches an @-reference inside the CONCAT text, and
                    // MySqlConnector places its value into the command text as a literal before
                    // sending it.
                    command.Parameters.AddWithValue("@tableName", "`" + TableName + "`");
                    command.Parameters.AddWithValue("@schemaName", "`" + SchemaName + "`");
                    command.Parameters.AddWithValue("@fieldName", "`" + fieldColumnInformation.Name + "`");
                    command.Parameters.AddWithValue("@fieldValue", fieldValue);

                    await connection.OpenAsync(cancellationToken);
                    using (var reader =
                                 await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess, cancellationToken))
                    {
                        // Result columns are mapped to definition names once per query, before any
                        // row is read, and ReadRecord then builds one dictionary per row.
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
            throw new Exception("Error! " + ex.Message + "  DataList: " + TableName, ex);
        }
    }

    /// <summary>
    /// Counts every row of the table with the same prepared-statement pattern; COUNT(*) comes back
    /// as a 64-bit value, and Convert.ToInt32 throws OverflowException for counts above
    /// Int32.MaxValue.
    /// </summary>
    public async Task<int> GetCount()
    {
        var cancellationToken = new CancellationToken();

        using var connection = new MySqlConnection(DatabaseConnectionString);
        using var command = connection.CreateCommand();
        command.CommandText =
            "SET @SqlCmd :=CONCAT('SELECT COUNT(*) FROM ',@schemaName,'.',@tableName); " +
            "PREPARE dynamic_statement FROM @SqlCmd; " +
            "EXECUTE dynamic_statement; " +
            "DEALLOCATE PREPARE dynamic_statement; ";
        command.Parameters.AddWithValue("@tableName", $"`{TableName}`");
        command.Parameters.AddWithValue("@schemaName", $"`{SchemaName}`");

        await connection.OpenAsync(cancellationToken);
        return Convert.ToInt32(await command.ExecuteScalarAsync(cancellationToken));
    }

    public async Task<int> GetCount(DataListItemsFilter dataListItemsFilter)
    {
        // With no sampling and no expressions the filter cannot narrow the rows, so the plain
        // table count is returned without loading column metadata.
        if ((dataListItemsFilter.GetEveryNthRecord <= 1) &&
           ((dataListItemsFilter.ExpressionGroup?.Expressions == null) || (dataListItemsFilter.ExpressionGroup.Expressions.Length == 0)))
        {
            return await GetCount();
        }

        await GetColumnDefinitions();

        var cancellationToken = new CancellationToken();

        var whereClause = WhereClauseExtensions.GetWhereClause(dataListItemsFilter, _columns);

        // If the expressions produce no WHERE text, the count is worked out from the total:
        // integer division by N matches the rows whose row number is a multiple of N, e.g. 10 rows
        // with N 3 give 3, namely rows 3, 6 and 9.
        if (string.IsNullOrWhiteSpace(whereClause.WhereString))
        {
            if (dataListItemsFilter.GetEveryNthRecord <= 1)
            {
                return await GetCount();
            }

            return await GetCount() / dataListItemsFilter.GetEveryNthRecord;
        }

        var mySqlParameters = new List<MySqlParameter>()
        {
            new("@schemaName", $"`{SchemaName}`"),
            new("@tableName", $"`{TableName}`")
        };

        // The WHERE clause supplies its own parameters, which are added beside the schema and
        // table ones.
        mySqlParameters.AddRange(whereClause.GetMySqlParameters());

        using var connection = new MySqlConnection(DatabaseConnectionString);
        using var command = connection.CreateCommand();
        command.Parameters.AddRange(mySqlParameters.ToArray());
        // WhereString is spliced in as further CONCAT arguments after 'WHERE ', so it is an
        // argument list over those parameters rather than finished SQL text.
        command.CommandText =
            "SET @SqlCmd :=CONCAT('SELECT COUNT(*) " +
            "FROM ',@schemaName,'.',@tableName,' " +
            "WHERE '," + whereClause.WhereString + ")" +
            ";" +
            "PREPARE dynamic_statement FROM @SqlCmd; " +
            "EXECUTE dynamic_statement; " +
            "DEALLOCATE PREPARE dynamic_statement; ";

        await connection.OpenAsync(cancellationToken);
        var count = Convert.ToInt32(await command.ExecuteScalarAsync());
        // A sampled count divides the filtered count the same way, e.g. 7 matching rows with N 2
        // give 3.
        return dataListItemsFilter.GetEveryNthRecord > 1
            ? count / dataListItemsFilter.GetEveryNthRecord
            : count;
    }

    public async Task<IDictionary<string, object>> GetFirstBy(string fieldName, object fieldValue)
    {
        try
        {
            await GetColumnDefinitions();
            var cancellationToken = new CancellationToken();

            // Same column lookup and query as GetAll by field, with LIMIT 1 inside the generated
            // text, so at most one row is read.
            var fieldColumnInformation = _columns?.FirstOrDefault(x => x.ColumnDefinition?.Name == fieldName);
            if (fieldColumnInformation == null)
            {
                throw new Exception("Column not found " + fieldName);
            }

            using (var connection = new MySqlConnection(DatabaseConnectionString))
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText =
                        "SET @SqlCmd :=CONCAT('SELECT * FROM ',@schemaName,'.',@tableName,' WHERE ',@fieldName,'=', QUOTE(@fieldValue),' LIMIT 1'); " +
                        "PREPARE dynamic_statement FROM @SqlCmd; " +
                        "EXECUTE dynamic_statement; " +
                        "DEALLOCATE PREPARE dynamic_statement; ";
                    command.Parameters.AddWithValue("@tableName", "`" + TableName + "`");
                    command.Parameters.AddWithValue("@schemaName", "`" + SchemaName + "`");
                    command.Parameters.AddWithValue("@fieldName", "`" + fieldColumnInformation.Name + "`");
                    command.Parameters.AddWithValue("@fieldValue", fieldValue);

                    await connection.OpenAsync(cancellationToken);
                    using (var reader =
                                 await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess, cancellationToken))
                    {
                        var columnNamesInQueryResult = GetColumnNamesInQueryResult(reader);
                        // Only the first row is read, and null is returned when nothing matches.
                        if (await reader.ReadAsync(cancellationToken))
                        {
                            var item = ReadRecord(columnNamesInQueryResult, reader);
                            return item;
                        }

                        return null;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception("Error! " + ex.Message + "  DataList: " + TableName, ex);
        }
    }

    /// <summary>
    /// Forwards with a null column list, so SELECT * is used.
    /// </summary>
    public Task<IEnumerable<IDictionary<string, object>>> GetWithFilter(DataListItemsFilter dataListItemsFilter,
        int offset, int limit, string orderByColumn = "_id", bool useDescendingOrder = false)
    {
        return GetWithFilter(dataListItemsFilter, null, offset, limit, orderByColumn, useDescendingOrder);
    }

    /// <summary>
    /// Reads every matching row, since offset and limit 0 add no LIMIT, and orders by the
    /// identifier `_id` exactly as written.
    /// </summary>
    public Task<IEnumerable<IDictionary<string, object>>> GetWithFilter(DataListItemsFilter dataListItemsFilter,
        string[] selectColumns = null) =>
        GetWithFilter(dataListItemsFilter, selectColumns, 0, 0, "_id", false);

    /// <summary>
    /// Runs one SELECT per filter and joins them with UNION ALL into a single prepared statement,
    /// so the result is every filter's rows in one list.
    /// </summary>
    public async Task<IEnumerable<IDictionary<string, object>>> GetUnionAllWithFilter(DataListItemsFilter[] dataListItemsFilters,
        string[] selectColumns = null)
    {
        await GetColumnDefinitions();

        var cancellationToken = new CancellationToken();

        var queries = new List<string>();

        var mySqlParameters = new List<MySqlParameter>()
        {
            new("@schemaName", $"`{SchemaName}`"),
            new("@tableName", $"`{TableName}`")
        };

        // Requested names are matched against the database column names in Name and unknown ones
        // are dropped, e.g. Name and Bogus give Name only; a null list means SELECT *.
        var validSelectedColumns = selectColumns?.OrEmpty().Where(c => _columns.Any(x => x.Name == c))
                                   ?? new[] { "*" };

        // When one filter samples, every branch numbers its rows, so that all give the same columns; a
        // filter that does not sample keeps every row.
        var sampled = dataListItemsFilters.Any(f => f.GetEveryNthRecord > 1);
        // queryNo gives each branch its own parameter @everyNthOrderingColumn_n and its own
        // derived table alias foo_n, so the branches do not clash in the combined statement.
        int queryNo;
        for (queryNo = 0; queryNo < dataListItemsFilters.Length; queryNo++)
        {
            var dataListItemsFilter = dataListItemsFilters[queryNo];
            var columsToBeSelected = string.Join(",", validSelectedColumns);

            // SELECT * over the numbered derived table already returns __rowNumber, so it is
            // appended only to an explicit column list; UNION ALL needs every branch to return the
            // same number of columns.
            if (columsToBeSelected != "*" && sampled)
            {
                columsToBeSelected += ",__rowNumber";
            }

            if (sampled)
            {
                // The ordering column goes in as a parameter already quoted by QuoteIdentifier, so
                // once MySQL expands the CONCAT, row_number() orders by that identifier.
                mySqlParameters.Add(new($"@everyNthOrderingColumn_{queryNo}",
                    QuoteIdentifier(dataListItemsFilter.GetEveryNthRecordOrderingColumnName)));
            }

            var sqlQuery = "";
            var whereClause = WhereClauseExtensions.GetWhereClause(dataListItemsFilter, queryNo, _columns);

            if (string.IsNullOrWhiteSpace(whereClause.WhereString))
            {
                // Math.Max makes an N of 0 or 1 into 1, and every row number modulo 1 is 0; with N
                // 4 the branch keeps rows 4, 8 and 12.
                if (sampled)
                    sqlQuery = $"'select {columsToBeSelected} " +
                               $"from (SELECT row_number() over(order by ',@everyNthOrderingColumn_{queryNo},') as __rowNumber," +
                               $"',@tableName,'.* FROM ',@schemaName,'.',@tableName,') foo_{queryNo} where foo_{queryNo}.__rowNumber % {Math.Max(1, dataListItemsFilter.GetEveryNthRecord)} = 0'";
                else
                {
                    // A non-sampling branch is a plain SELECT over the whole table, written as a
                    // run of CONCAT arguments that starts with a quoted literal.
                    sqlQuery = "'SELECT " + columsToBeSelected + " FROM ',@schemaName,'.',@tableName";
                }

                queries.Add(sqlQuery);
            }
            else
            {
                // Where-clause parameters are merged by name: a name already in the list keeps its
                // first value, so a later branch reusing that name gets the earlier value.
                foreach (var mySqlParameter in whereClause.GetMySqlParameters())
                {
                    if (!mySqlParameters.Exists(x => x.ParameterName == mySqlParameter.ParameterName))
                    {
                        mySqlParameters.Add(mySqlParameter);
                    }
                }

                // Here the WHERE runs inside the derived table before numbering, so every Nth
                // matching row is kept rather than every Nth table row.
                if (sampled)
                    sqlQuery = $"'SELECT {columsToBeSelected} FROM ( " +
                               $"SELECT row_number() over(order by ',@everyNthOrderingColumn_{queryNo},' ) as __rowNumber,',@tableName,'.* " +
                               $"FROM ',@schemaName,'.',@tableName,' WHERE ',{whereClause.WhereString},' ORDER BY ',@everyNthOrderingColumn_{queryNo},'" +
                               $") as foo_{queryNo} WHERE foo_{queryNo}.__rowNumber % {Math.Max(1, dataListItemsFilter.GetEveryNthRecord)} = 0'";
                else
                {
                    sqlQuery = "'SELECT " + columsToBeSelected + " FROM ',@schemaName,'.',@tableName,' WHERE '," +
                               whereClause.WhereString;
                }

                queries.Add(sqlQuery);
            }
        }

        // The branch strings are joined with ,' UNION ALL ', so the CONCAT yields, for example,
        // SELECT * FROM `s`.`t` WHERE ... UNION ALL SELECT * FROM `s`.`t` WHERE ...
        using (var connection = new MySqlConnection(DatabaseConnectionString))
        {
            using (var command = connection.CreateCommand())
            {
                command.Parameters.AddRange(mySqlParameters.ToArray());
                command.CommandText =
                    $"SET @SqlCmd :=CONCAT({string.Join(",' UNION ALL ',", queries)}); \n" +
                    "PREPARE dynamic_statement FROM @SqlCmd; \n" +
                    "EXECUTE dynamic_statement; \n" +
                    "DEALLOCATE PREPARE dynamic_statement; \n";

                await connection.OpenAsync(cancellationToken);
                using var reader =
                    await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess, cancellationToken);

                // No ORDER BY is added to the union, so row order is whatever MySQL returns.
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

    /// <summary>
    /// Finds the row whose _id column equals id; the id goes through QUOTE, so it is compared as a
    /// quoted literal, e.g. 5 becomes '5'. Null is returned when nothing matches.
    /// </summary>
    public async Task<IDictionary<string, object>> Read(TIdentifier id)
    {
        try
        {
            await GetColumnDefinitions();
            var cancellationToken = new CancellationToken();

            // The _id column is picked by the definition's SimplifiedName, while the query uses
            // its database Name, which can differ.
            var idColumnInformation = _columns.FirstOrDefault(x => x.ColumnDefinition.SimplifiedName == "_id");
            if (idColumnInformation == null)
            {
                throw new Exception("Required column _id not found");
            }

            Dictionary<string, object> item = null;

            using (var connection = new MySqlConnection(DatabaseConnectionString))
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText =
                        "SET @SqlCmd :=CONCAT('SELECT * FROM ',@schemaName,'.',@tableName,' WHERE ',@IDName,'=', QUOTE(@IDValue),' LIMIT 1'); " +
                        "PREPARE dynamic_statement FROM @SqlCmd; " +
                        "EXECUTE dynamic_statement; " +
                        "DEALLOCATE PREPARE dynamic_statement; ";
                    command.Parameters.AddWithValue("@tableName", "`" + TableName + "`");
                    command.Parameters.AddWithValue("@schemaName", "`" + SchemaName + "`");
                    command.Parameters.AddWithValue("@IDName", "`" + idColumnInformation.Name + "`");
                    command.Parameters.AddWithValue("@IDValue", id);

                    await connection.OpenAsync(cancellationToken);
                    using (var reader =
                                 await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess, cancellationToken))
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
            throw new Exception("Error! " + ex.Message + "  DataList: " + TableName, ex);
        }
    }

    /// <summary>
    /// Inserts one item: SetItemId fills or clears the id first, then each table column whose
    /// definition name is a key in newItem becomes one name and value pair in a CONCAT-built
    /// INSERT.
    /// </summary>
    public async Task<TIdentifier> Create(IDictionary<string, object> newItem)
    {
        try
        {
            await GetColumnDefinitions();
            var cancellationToken = new CancellationToken();

            var idColumnInformation =
                _columns?.FirstOrDefault(x => x.ColumnDefinition?.SimplifiedName == "_id");
            if (idColumnInformation == null)
            {
                throw new Exception("Required column _id not found");
            }

            // This runs before the column loop so that the id column is in newItem and takes part
            // in the INSERT.
            SetItemId(idColumnInformation, newItem);

            using (var connection = new MySqlConnection(DatabaseConnectionString))
            {
                using (var command = connection.CreateCommand())
                {
                    var commandText = new StringBuilder("'INSERT INTO ',@schemaName,'.',@tableName,'(',");
                    var valuesText = new StringBuilder(" 'VALUES(',");

                    var i = 0;
                    foreach (var columnInformation in _columns)
                    {
                        // Keys that match no column are ignored, and columns missing from the item
                        // are left out of the INSERT, so their table defaults apply.
                        if (!newItem.ContainsKey(columnInformation.ColumnDefinition.Name))
                        {
                            continue;
                        }
                        var newValue = newItem[columnInformation.ColumnDefinition.Name];
                        // DateTime.MinValue is stored as NULL; it and a null value are both sent
                        // as DBNull, which QUOTE renders as the unquoted word NULL.
                        if (newValue is DateTime dtNewValue &&
                            dtNewValue == DateTime.MinValue)
                        {
                            newValue = DBNull.Value;
                        }

                        // The numeric suffix ties each name parameter to its value parameter,
                        // counting only the columns actually inserted.
                        command.Parameters.AddWithValue($"@ColumnName_{i}", "`" + columnInformation.Name + "`");
                        command.Parameters.AddWithValue($"@ColumnValue_{i}", newValue ?? DBNull.Value);

                        // A literal ',' piece goes before every pair except the first, so two
                        // columns give '(',@ColumnName_0,',',@ColumnName_1 and later ,')'.
                        if (i > 0)
                        {
                            commandText.Append(",',',");

                            valuesText.Append(",',',");
                        }

                        commandText.Append($"@ColumnName_{i}");
                        // Bit values that are not null go in unquoted, so MySQL sees a number
                        // rather than a string literal; every other value goes through QUOTE.
                        if (columnInformation.DataType == "bit" && newValue != null)
                            valuesText.Append($"@ColumnValue_{i}");
                        else
                        {
                            valuesText.Append($"QUOTE(@ColumnValue_{i})");
                        }

                        i++;
                    }

                    // An item that shares no keys with the table throws before anything is sent.
                    if (i == 0)
                    {
                        throw new Exception("No data to insert");
                    }

                    command.Parameters.AddWithValue("@tableName", "`" + TableName + "`");
                    command.Parameters.AddWithValue("@schemaName", "`" + SchemaName + "`");

                    commandText.Append(",')'");

                    valuesText.Append(",')'");
                    // The column list and the VALUES list are two runs of CONCAT arguments joined
                    // by a comma, producing for example INSERT INTO
                    // `s`.`t`(`A`,`B`)VALUES('x','y').
                    command.CommandText = $"SET @SqlCmd :=CONCAT({commandText},{valuesText}); " +
                                          "PREPARE dynamic_statement FROM @SqlCmd; " +
                                          "EXECUTE dynamic_statement; " +
                                          "DEALLOCATE PREPARE dynamic_statement; ";

                    await connection.OpenAsync(cancellationToken);

                    await command.ExecuteNonQueryAsync(cancellationToken);

                    // For int identifiers SetItemId set the id to null, so the database generated
                    // it; LAST_INSERT_ID on the same connection returns that value, which is
                    // written back into newItem. Clearing the parameters lets the command be
                    // reused for this plain query.
                    if (typeof(TIdentifier) == typeof(int))
                    {
                        command.Parameters.Clear();
                        command.CommandText = "SELECT LAST_INSERT_ID();";
                        newItem[idColumnInformation.ColumnDefinition.Name] =
                            Convert.ToInt32(await command.ExecuteScalarAsync(cancellationToken));
                    }

                    // For Guid and string identifiers the value SetItemId left is returned; the
                    // cast unboxes, so the stored value has to be exactly a TIdentifier.
                    return (TIdentifier)newItem[idColumnInformation.ColumnDefinition.Name];
                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception("Error! " + ex.Message + "  DataList: " + TableName, ex);
        }
    }

    /// <summary>
    /// Inserts all items with one MySqlBulkCopy inside a transaction rather than one INSERT per
    /// item, after SetItemId has prepared each item's id.
    /// </summary>
    public async Task<TIdentifier[]> BulkCreate(IEnumerable<IDictionary<string, object>> newItems)
    {
        try
        {
            await GetColumnDefinitions();
            var cancellationToken = new CancellationToken();

            var columns = _columns.ToArray();

            var idColumnInformation =
                _columns?.FirstOrDefault(x => x.ColumnDefinition?.SimplifiedName == "_id");
            if (idColumnInformation == null)
            {
                throw new Exception("Required column _id not found");
            }

            var newItemsList = newItems.ToList();

            // An empty sequence, or a first item with no keys, throws; later items are not checked
            // this way.
            if (!(newItemsList.OrEmpty().Any()) || (newItemsList.First().Keys.Count == 0))
            {
                throw new Exception("Could not create empty records");
            }

            var dataTable = new DataTable();
            foreach (var newItem in newItemsList)
            {
                SetItemId(idColumnInformation, newItem);

                // The DataTable gets one column per table column in ordinal order, typed from the
                // definition with Nullable unwrapped, e.g. int? becomes Int32, since DataColumn
                // does not take Nullable types.
                if (dataTable.Columns.Count == 0)
                {
                    var dataColumns =
                        columns
                            .Select(c =>
                                new DataColumn(c.Name, Nullable.GetUnderlyingType(c.ColumnDefinition.Type)
                                                       ?? c.ColumnDefinition.Type))
                            .ToArray();
                    dataTable.Columns.AddRange(dataColumns);
                }
                var newRow = dataTable.NewRow();

                // Every table column gets a value in every row: missing keys, nulls and
                // DateTime.MinValue all become DBNull, so absent fields are written as NULL rather
                // than left to column defaults.
                foreach (var columnInformation in columns)
                {
                    if (newItem.TryGetValue(columnInformation.ColumnDefinition.Name, out var newValue))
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

                    // Row cells are addressed by database column name, the same names the
                    // DataTable columns were created with.
                    newRow[columnInformation.Name] = newValue ?? DBNull.Value;
                    newValue = null;
                }
                dataTable.Rows.Add(newRow);
            }

            using var connection = new MySqlConnection(DatabaseConnectionString);
            await connection.OpenAsync(cancellationToken);
            using var transaction = connection.BeginTransaction();
            // The destination is schema and table joined by a dot, without backticks. Committing
            // after WriteToServerAsync makes all rows appear together; an exception before the
            // commit disposes the transaction uncommitted, which rolls it back.
            var newPauseBulkCopy = new MySqlBulkCopy(connection, transaction)
            {
                DestinationTableName = SchemaName + "." + TableName
            };
            await newPauseBulkCopy.WriteToServerAsync(dataTable, cancellationToken);

            await transaction.CommitAsync(cancellationToken);

            // Ids are read from the item dictionaries as SetItemId left them; for int identifiers
            // that value is null, and no generated keys are read back here.
            return newItemsList.Select(x =>
                x.GetSafeObjectValue<TIdentifier>(idColumnInformation.ColumnDefinition.Name)).ToArray();
        }
        catch (Exception ex)
        {
            throw new Exception("Error! " + ex.Message + "  DataList: " + TableName, ex);
        }
    }

    /// <summary>
    /// Builds an UPDATE whose SET list holds the item's keys that match columns, and applies it to
    /// the row whose _id equals id.
    /// </summary>
    public async Task Update(TIdentifier id, IDictionary<string, object> updatedItem)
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
            {
                using (var command = connection.CreateCommand())
                {
                    var updateCommandText = new StringBuilder(
                        "CONCAT('UPDATE ',@schemaName,'.',@tableName,' SET ',");

                    var i = 0;
                    foreach (var columnInformation in _columns)
                    {
                        // The _id column is never updated, keys absent from the item keep their
                        // stored values, and columns with a negative ColumnNumber are skipped too.
                        if (columnInformation.ColumnDefinition.SimplifiedName == "_id" ||
                            !updatedItem.ContainsKey(columnInformation.ColumnDefinition.Name) ||
                            columnInformation.ColumnDefinition.ColumnNumber < 0)
                        {
                            continue;
                        }

                        var newValue = updatedItem[columnInformation.ColumnDefinition.Name];
                        if (newValue is DateTime dtNewValue &&
                            dtNewValue == DateTime.MinValue)
                        {
                            newValue = DBNull.Value;
                        }

                        // As in Create, DateTime.MinValue and null both become DBNull, which QUOTE
                        // writes as NULL.
                        command.Parameters.AddWithValue($"@ColumnName_{i}", "`" + columnInformation.Name + "`");
                        command.Parameters.AddWithValue($"@ColumnValue_{i}", newValue ?? DBNull.Value);

                        if (i > 0)
                        {
                            updateCommandText.Append(",',',");
                        }

                        // Pairs are separated by ',' pieces, so two columns where B is bit give
                        // `A` = 'x',`B` = 1.
                        if (columnInformation.DataType == "bit" && newValue != null)
                            updateCommandText.Append($"@ColumnName_{i},\' = \',@ColumnValue_{i}");
                        else
                        {
                            updateCommandText.Append($"@ColumnName_{i},\' = \',QUOTE(@ColumnValue_{i})");
                        }

                        i++;
                    }

                    // With nothing to set, the method returns before any connection is opened.
                    if (i == 0)
                    {
                        // no update needed
                        return;
                    }

                    // The WHERE compares the id column with QUOTE(@IDValue), as Read does.
                    updateCommandText.Append(",\' WHERE \',@IDName,\' = \', QUOTE(@IDValue))");

                    command.CommandText = $"SET @SqlCmd :={updateCommandText}; " +
                                          "PREPARE dynamic_statement FROM @SqlCmd; " +
                                          "EXECUTE dynamic_statement; " +
                                          "DEALLOCATE PREPARE dynamic_statement; ";

                    command.Parameters.AddWithValue("@tableName", "`" + TableName + "`");
                    command.Parameters.AddWithValue("@schemaName", "`" + SchemaName + "`");
                    command.Parameters.AddWithValue("@IDName", "`" + idColumnInformation.Name + "`");
                    command.Parameters.AddWithValue("@IDValue", id);

                    // Debug.WriteLine calls are compiled only into DEBUG builds; there they list
                    // every parameter name and value.
                    System.Diagnostics.Debug.WriteLine($"Parameters for list '{TableName}' with _id='{id}'");
                    foreach (MySqlParameter commandParameter in command.Parameters)
                    {
                        System.Diagnostics.Debug.WriteLine($"** {commandParameter.ParameterName} = {commandParameter.Value}");
                    }

                    await connection.OpenAsync(cancellationToken);

                    await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception("Error! " + ex.Message + "  DataList: " + TableName, ex);
        }
    }

    /// <summary>
    /// Deletes rows whose _id column equals the quoted id; finding no matching row is not an error.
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
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText =
                        "SET @SqlCmd :=CONCAT('DELETE FROM ',@schemaName,'.',@tableName,' WHERE ',@IDName,'=', " +
                        "QUOTE(@IDValue)); " +
                        "PREPARE dynamic_statement FROM @SqlCmd; " +
                        "EXECUTE dynamic_statement; " +
                        "DEALLOCATE PREPARE dynamic_statement; ";
                    command.Parameters.AddWithValue("@tableName", $"`{TableName}`");
                    command.Parameters.AddWithValue("@schemaName", $"`{SchemaName}`");
                    command.Parameters.AddWithValue("@IDName", $"`{idColumnInformation.Name}`");
                    command.Parameters.AddWithValue("@IDValue", id);

                    await connection.OpenAsync(cancellationToken);

                    await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception("Error! " + ex.Message + "  DataList: " + TableName, ex);
        }
    }
    /// <summary>
    /// Deletes the rows whose id appears in the id column returned by itemsQuery, which is embedded
    /// as the derived table t and has to return a column with the database name of the _id column.
    /// </summary>
    public async Task Delete(string itemsQuery)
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
            {
                using (var command = connection.CreateCommand())
                {
                    // The table name here has no schema, so it resolves in the connection's
                    // default database.
                    command.CommandText = $"DELETE FROM `{TableName}` WHERE `{idColumnInformation.Name}` IN " +
                                          $"(SELECT `{idColumnInformation.Name}` FROM ({itemsQuery}) as t)";

                    await connection.OpenAsync(cancellationToken);

                    await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception("Error! " + ex.Message + "  DataList: " + TableName, ex);
        }
    }
    /// <summary>
    /// Shared code behind the filter and GetAll overloads: builds the same SELECT shapes as
    /// GetUnionAllWithFilter for one filter, then appends ORDER BY and LIMIT inside the generated
    /// text.
    /// </summary>
    private async Task<IEnumerable<IDictionary<string, object>>> GetWithFilter(DataListItemsFilter dataListItemsFilter,
        string[] selectColumns, int offset, int limit, string orderByColumn, bool useDescendingOrder)
    {
        // A null filter throws before metadata is loaded or any connection is opened.
        if (dataListItemsFilter == null)
        {
            throw new Exception("DataListItemsFilter is missing");
        }

        await GetColumnDefinitions();
        var cancellationToken = new CancellationToken();

        var mySqlParameters = new List<MySqlParameter>()
        {
            new("@schemaName", $"`{SchemaName}`"),
            new("@tableName", $"`{TableName}`")
        };

        var validSelectedColumns = selectColumns?.OrEmpty().Where(c => _columns.Any(x => x.Name == c))
                                    ?? new[] { "*" };
        var columsToBeSelected = string.Join(",", validSelectedColumns);

        // Only an explicit column list needs __rowNumber added; SELECT * over the numbered derived
        // table returns it already.
        if (columsToBeSelected != "*" && dataListItemsFilter.GetEveryNthRecord > 1)
        {
            columsToBeSelected += ",__rowNumber";
        }

        if (dataListItemsFilter.GetEveryNthRecord > 1)
        {
            mySqlParameters.Add(new("@everyNthOrderingColumn",
                QuoteIdentifier(dataListItemsFilter.GetEveryNthRecordOrderingColumnName)));
        }

        var sqlQuery = "";
        var whereClause = WhereClauseExtensions.GetWhereClause(dataListItemsFilter, _columns);

        if (string.IsNullOrWhiteSpace(whereClause.WhereString))
        {
            // The sampled shape numbers every table row by the ordering column and keeps those
            // whose number is a multiple of N, e.g. N 5 keeps rows 5, 10 and 15; the final ORDER
            // BY then re-sorts the kept rows by orderByColumn.
            if (dataListItemsFilter.GetEveryNthRecord > 1)
                sqlQuery = $"'select {columsToBeSelected} " +
                $"from (SELECT row_number() over(order by ',@everyNthOrderingColumn,') as __rowNumber," +
                $"',@tableName,'.* FROM ',@schemaName,'.',@tableName,') foo where foo.__rowNumber % {dataListItemsFilter.GetEveryNthRecord} = 0'";
            else
            {
                sqlQuery = "'SELECT " + columsToBeSelected + " FROM ',@schemaName,'.',@tableName";
            }
        }
        else
        {
            mySqlParameters.AddRange(whereClause.GetMySqlParameters());

            if (dataListItemsFilter.GetEveryNthRecord > 1)
                sqlQuery = $"'SELECT {columsToBeSelected} FROM ( " +
                    $"SELECT row_number() over(order by ',@everyNthOrderingColumn,' ) as __rowNumber,',@tableName,'.* " +
                    $"FROM ',@schemaName,'.',@tableName,' WHERE ',{whereClause.WhereString},' ORDER BY ',@everyNthOrderingColumn,'" +
                    ") as foo" +
                    $" WHERE foo.__rowNumber % {dataListItemsFilter.GetEveryNthRecord} = 0'";
            else
            {
                // The WHERE text follows as CONCAT arguments, and its parameters were added to the
                // list just above.
                sqlQuery = "'SELECT " + columsToBeSelected + " FROM ',@schemaName,'.',@tableName,' WHERE '," + whereClause.WhereString;
            }
        }

        // orderByColumn is used as given, not mapped through _columns; its backticks are doubled,
        // so a`b is sent as `a``b`, and a null name gives an empty quoted identifier.
        mySqlParameters.Add(new("@orderByColumn", $"`{orderByColumn?.Replace("`", "``")}`"));

        var limitStatement = PrepareLimitStatement(offset, limit);
        // useDescendingOrder adds desc, and the limit text is plain SQL, so offset 20 and limit 10
        // give ORDER BY `_id` followed by LIMIT 20,10.
        var orderByStatement = $"' ORDER BY ',@orderByColumn,' {(useDescendingOrder ? "desc" : "")} {limitStatement} '";

        using (var connection = new MySqlConnection(DatabaseConnectionString))
        {
            using (var command = connection.CreateCommand())
            {
                command.Parameters.AddRange(mySqlParameters.ToArray());
                command.CommandText = $"SET @SqlCmd :=CONCAT({sqlQuery},{orderByStatement}); \n" +
                                      "PREPARE dynamic_statement FROM @SqlCmd; \n" +
                                      "EXECUTE dynamic_statement; \n" +
                                      "DEALLOCATE PREPARE dynamic_statement; \n";

                await connection.OpenAsync(cancellationToken);
                using (var reader =
                             await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess, cancellationToken))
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
    /// Prepares the id before an insert according to TIdentifier: string and Guid ids get a new
    /// Guid, as a string or a Guid, when none is set, and int ids are always set to null so the
    /// database generates them. Other identifier types are left as they are.
    /// </summary>
    private static void SetItemId(ColumnInformation idColumnInformation, IDictionary<string, object> newItem)
    {
        if (typeof(TIdentifier) == typeof(string))
        {
            // The ?? default turns a missing value into Guid.Empty, so both a missing id and an
            // all-zero Guid lead to a fresh one.
            if ((newItem.GetSafeGuidValue(idColumnInformation.ColumnDefinition.Name) ?? default) ==
                default)
            {
                newItem[idColumnInformation.ColumnDefinition.Name] = Guid.NewGuid().ToString();
            }
        }

        if (typeof(TIdentifier) == typeof(Guid))
        {
            if ((newItem.GetSafeGuidValue(idColumnInformation.ColumnDefinition.Name) ?? default) ==
                default)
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
    /// Queries INFORMATION_SCHEMA.COLUMNS for this table once and caches the list; an empty result,
    /// as for a missing table, is not kept, so the next call queries again.
    /// </summary>
    private async Task GetColumnDefinitions()
    {
        if (_columns != null && _columns.Any())
        {
            return;
        }

        // The metadata is built in a local list and only assigned to _columns after every row has
        // been read.
        var cancellationToken = new CancellationToken();

        var columns = new List<ColumnInformation>();

        using (var connection = new MySqlConnection(DatabaseConnectionString))
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText =
                    "SELECT c.COLUMN_NAME,c.ORDINAL_POSITION, c.DATA_TYPE, c.IS_NULLABLE," +
                    "c.CHARACTER_MAXIMUM_LENGTH, c.NUMERIC_PRECISION ,c.NUMERIC_SCALE " +
                    "FROM INFORMATION_SCHEMA.COLUMNS as c " +
                    "WHERE table_name = @tableName " +
                    "AND table_schema = @schemaName " +
                    "ORDER BY c.ORDINAL_POSITION";
                command.Parameters.AddWithValue("@tableName", TableName);
                command.Parameters.AddWithValue("@schemaName", SchemaName);

                await connection.OpenAsync(cancellationToken);
                using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    while (await reader.ReadAsync(cancellationToken))
                    {
                        // Fields are read by position with ++i, so this order has to match the
                        // SELECT list: name, ordinal, type, nullable, length, precision, scale.
                        var i = -1;
                        var dbColumnName = reader.GetString(++i);
                        var columnNumber = reader.GetInt32(++i);
                        var dbColumnType = reader.GetString(++i);
                        var dbIsNullable = reader.GetString(++i) == "YES";
                        // These metadata fields stay null where MySQL reports none: character
                        // columns carry a length, numeric ones a precision and scale, and an int
                        // column has no length.
                        var dbCharMaxLength = !reader.IsDBNull(++i)
                            ? (long?)Convert.ToInt64(reader.GetValue(i))
                            : default;
                        var dbNumericPrecision = !reader.IsDBNull(++i)
                            ? (byte?)Convert.ToByte(reader.GetByte(i))
                            : default;
                        var dbNumericScale = !reader.IsDBNull(++i)
                            ? (byte?)Convert.ToByte(reader.GetInt32(i))
                            : default;

                        // The CLR type comes from DATA_TYPE, and the definition is marked required
                        // when IS_NULLABLE is not YES.
                        var columnType = GetColumnType(dbColumnType, dbIsNullable);
                        var columnDefinition = ColumnDefinitionFactory.GetColumnDefinition(dbColumnName,
                                columnType, !dbIsNullable, dbCharMaxLength, columnNumber);

                        columns.Add(new ColumnInformation(dbColumnName, dbColumnType, dbIsNullable, dbCharMaxLength,
                            dbNumericPrecision, dbNumericScale, columnDefinition));
                    }
                }
            }
        }

        _columns = columns;
    }

    /// <summary>
    /// Maps a MySQL DATA_TYPE to a CLR type, using Nullable&lt;T&gt; for the value types of
    /// nullable columns. tinyint maps to bool, date maps to NodaTime LocalDate whether nullable or
    /// not, and any unlisted type such as enum maps to object.
    /// </summary>
    private Type GetColumnType(string sqlDataType, bool isNullable)
    {
        var columnType = sqlDataType switch
        {
            "bigint" => isNullable ? typeof(long?) : typeof(long),
            "binary" => typeof(byte[]),
            "bit" => isNullable ? typeof(bool?) : typeof(bool),
            "blob" => typeof(byte[]),
            "char" => typeof(string),
            "date" => typeof(LocalDate),
            "datetime" => isNullable ? typeof(DateTime?) : typeof(DateTime),
            "decimal" => isNullable ? typeof(decimal?) : typeof(decimal),
            "double" => isNullable ? typeof(double?) : typeof(double),
            "float" => isNullable ? typeof(double?) : typeof(double),
            "int" => isNullable ? typeof(int?) : typeof(int),
            "json" => typeof(string),
            "longblob" => typeof(byte[]),
            "longtext" => typeof(string),
            "mediumblob" => typeof(byte[]),
            "smallint" => isNullable ? typeof(short?) : typeof(short),
            "text" => typeof(string),
            "time" => isNullable ? typeof(TimeSpan?) : typeof(TimeSpan),
            "timestamp" => isNullable ? typeof(DateTime?) : typeof(DateTime),
            "tinyint" => isNullable ? typeof(bool?) : typeof(bool),
            "varbinary" => typeof(byte[]),
            "varchar" => typeof(string),
            "mediumtext" => typeof(string),
            _ => typeof(object),
        };

        return columnType;
    }

    /// <summary>
    /// Wraps the name in backticks and doubles inner ones, so a`b becomes `a``b`, and null becomes
    /// an empty quoted identifier.
    /// </summary>
    private static string QuoteIdentifier(string identifier)
    {
        return $"`{identifier?.Replace("`", "``")}`";
    }

    /// <summary>
    /// Negative values throw, and both values at zero give no clause. A zero limit with an offset
    /// uses long.MaxValue as the row count, because MySQL's LIMIT with an offset needs a count,
    /// e.g. offset 5 and limit 0 give LIMIT 5,9223372036854775807.
    /// </summary>
    private static string PrepareLimitStatement(int offset, int limit)
    {
        if (offset < 0 || limit < 0)
        {
            throw new Exception("'offset' and 'limit' could not be negative");
        }

        var result = "";
        if (offset > 0 || limit > 0)
        {
            result = $" LIMIT {offset},{(limit > 0 ? limit.ToString() : long.MaxValue.ToString())}";
        }

        return result;
    }

    /// <summary>
    /// Maps each result column position to the definition name that callers see, through its
    /// database name; __rowNumber passes through unchanged, and a column with no metadata match
    /// leaves a null entry.
    /// </summary>
    private string[] GetColumnNamesInQueryResult(DbDataReader reader)
    {
        var columnNamesInQueryResult = new string[reader.FieldCount];
        for (var i = 0; i < reader.FieldCount; i++)
        {
            var dbColumnName = reader.GetName(i);
            if (dbColumnName == "__rowNumber")
            {
                columnNamesInQueryResult[i] = "__rowNumber";
                continue;
            }

            var columnInfo = _columns.FirstOrDefault(x => x.Name == dbColumnName);
            if (columnInfo == null)
            {
                continue;
            }

            columnNamesInQueryResult[i] = columnInfo.ColumnDefinition.Name;
        }

        return columnNamesInQueryResult;
    }

    /// <summary>
    /// Copies the current row into a dictionary whose keys ignore case, using the names from
    /// GetColumnNamesInQueryResult in result-column order.
    /// </summary>
    private Dictionary<string, object> ReadRecord(string[] columnNamesInQueryResult, DbDataReader reader)
    {
        // The set of bit columns is rebuilt for each row and keyed by definition name, the same
        // names the result columns were mapped to.
        var bitColumns =
            _columns.Where(x => x.DataType == "bit").Select(x => x.ColumnDefinition.Name).ToHashSet();

        var values = new object[reader.FieldCount];
        // GetValues reads every field in order in one call, which suits the SequentialAccess
        // readers the callers open.
        reader.GetValues(values);

        var item = new Dictionary<string, object>(reader.FieldCount, StringComparer.OrdinalIgnoreCase);

        for (var i = 0; i < reader.FieldCount; i++)
        {
            var columnName = columnNamesInQueryResult[i];
            // DBNull becomes a plain null, so callers never see DBNull.Value in the dictionaries.
            item.Add(columnName, DBNull.Value == values[i] ? null : values[i]);

            if (item[columnName] is DateTime dtp)
            {
                // The clock time is kept and only the Kind changes, so 10:00 read from the
                // database stays 10:00, now marked Utc.
                item[columnName] = DateTime.SpecifyKind(dtp, DateTimeKind.Utc);
            }
            else if (item[columnName] is Decimal dev)
            {
                // Dividing by a one written with 28 decimal places keeps the numeric value
                // unchanged; only the decimal's internal scale can differ.
                item[columnName] = dev / 1.0000000000000000000000000000m;
            }
            else if (bitColumns.Contains(columnName) && item[columnName] != null)
            {
                var value = item[columnName];
                // Non-null bit values become bool through Convert.ToBoolean, e.g. a numeric 1
                // gives true and 0 gives false.
                item[columnName] = Convert.ToBoolean(value);
            }
        }

        return item;
    }

    public override string ToString()
    {
        // Returns the inner connection string, without the TableName part of the configuration.
        return DatabaseConnectionString;
    }

    //this can be used for stored procedures with no return value and for select stmt
    public async Task<(int[] numAffectedRecords, object[] scalarResults)> ExecuteSQL(string[] sqlStatements,
        int commandTimeout = 30)
    {
        // Runs the statements in order within one transaction and commits only after all have
        // succeeded. The numAffected array holds one entry per statement, while scalarResults
        // holds select results only, so for an UPDATE then a SELECT the arrays are [n, -1] and
        // [value].
        Exception ex = null;
        var numAffectedRecords = new int[sqlStatements.Length];
        var scalarResults = new List<object>();
        await using (var connection = new MySqlConnection(DatabaseConnectionString))
        {
            await connection.OpenAsync();
            var myTrans = await connection.BeginTransactionAsync();
            var i = 0;
            try
            {
                for (i = 0; i < sqlStatements.Length; i++)
                {
                    await using (var command = connection.CreateCommand())
                    {
                        command.Transaction = myTrans;
                        command.CommandText = sqlStatements[i];
                        command.CommandTimeout = commandTimeout;
                        // The check is made on the lowercased text with no trimming, so " SELECT
                        // 1" with a leading space runs as a non-query.
                        if (sqlStatements[i].ToLower().StartsWith("select"))
                        {
                            var scalarResult = await command.ExecuteScalarAsync();
                            scalarResults.Add(scalarResult);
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
            catch (Exception exc)
            {
                ex = exc;
                try
                {
                    // After the loop has finished, i equals the statement count, so a failure at
                    // that point is reported as COMMIT; otherwise the failing statement's text is
                    // logged.
                    _eventLogger?.AddToErrorLog(ex,
                        $"Error running SQL statement on table '{TableName}': {(i < sqlStatements.Length ? sqlStatements[i] : "COMMIT")} \r\n\r\n{ex.Message}",
                        "Please check the parameters, accessibility to the database and try again.");
                    await myTrans.RollbackAsync();
                }
                catch (MySqlException rollbackException)
                {
                    // A rollback error is logged only while the transaction still has a
                    // connection.
                    if (myTrans.Connection != null)
                    {
                        _eventLogger?.AddToErrorLog(ex,
                            $"An exception of type {rollbackException.GetType()} was encountered while " +
                            $"attempting to roll back the transaction.  Error was: {rollbackException.Message}");
                    }
                }
                // The bare throw rethrows the original exception with its stack trace intact,
                // whether or not the rollback succeeded.
                throw;
            }
            finally
            {
                // Close the connection.
                await connection.CloseAsync();
            }
        }

        return (numAffectedRecords, scalarResults.ToArray());
    }
}
