/*
 * Exposes a SQL Server database as a store of data lists, one list per table. Looking up a list
 * first checks through the schema collection that its table exists. It then wraps the table in a
 * data list backed by a SQL data source and the SQL Server exception parser, loads its columns and
 * registers the workflow triggers of this tenant. Every schema call opens its own short-lived
 * connection from the stored connection string. The store can also create the change-log tables.
 */
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.DataSource;
using TELTATRO.CRUD.Core.DataStore;
using TELTATRO.CRUD.Core.ExceptionParser;
using TELTATRO.Messaging.Core.Workflow.Trigger;
using TELTATRO.Common.Logging;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Data.Common;

namespace TELTATRO.CRUD.SQL;

public class SQLDataStore : IDataStore
{
    private readonly IErrorLogger _errorLogger;
    private readonly IDbExceptionParserProvider _dbExceptionParserProvider;
    private readonly string _connectionString;

    private readonly IDictionary<string, DataList<object>> _dataListCatalog = new Dictionary<string, DataList<object>>();

    /// <summary>
    /// The connection string is passed unchanged to every connection and data source this store
    /// opens.
    /// </summary>
    public SQLDataStore(IErrorLogger errorLogger, IDbExceptionParserProvider dbExceptionParserProvider, string name, string connectionString, string tenantCode)
    {
        _errorLogger = errorLogger;
        _dbExceptionParserProvider = dbExceptionParserProvider;
        Name = name;
        _connectionString = connectionString;
        TenantCode = tenantCode;
    }

    public string Name { get; }

    public string TenantCode { get; }

    /// <summary>
    /// Names come back qualified by schema, e.g. dbo.Orders.
    /// </summary>
    public async Task<IEnumerable<string>> GetDataListNames()
    {
        return await GetTableNames();
    }

    public Task<IDataList<TIdentifier>> GetDataList<TIdentifier>(string dataListName, bool createIfNotExist = false)
    {
        return GetDataList<TIdentifier>(dataListName, createIfNotExist, 0);
    }

    /// <summary>
    /// A missing table always throws; createIfNotExist only turns the exception into
    /// NotImplementedException, since no table is created here.
    /// </summary>
    public async Task<IDataList<TIdentifier>> GetDataList<TIdentifier>(string dataListName, bool createIfNotExist, int accessLevel)
    {
        if (_dataListCatalog.ContainsKey(dataListName))
        {
            return (DataList<TIdentifier>) Convert.ChangeType(_dataListCatalog[dataListName], typeof(DataList<TIdentifier>));
        }

        if (!await TableExists(dataListName))
        {
            if (createIfNotExist)
            {
                throw new NotImplementedException($"Data list '{dataListName}' not found and {nameof(createIfNotExist)} not supported for {nameof(SQLDataStore)}");
            }
            throw new Exception($"Data list '{dataListName}' not found");
        }

        // Triggers are catalogued by name without the dbo. prefix, so dbo.Orders looks up Orders;
        // below, only triggers whose tenant matches this store's TenantCode are registered.
        var dataListTriggers = WorkflowTriggerCatalog.Instance.GetWorkflowTriggersOf<DataListWorkflowTriggerBase>(dataListName.Replace("dbo.", ""));
        
        var dataSource= new SQLDataSource<TIdentifier>(new SQLDataSourceConfiguration(dataListName, _connectionString), _errorLogger);
        var exceptionParser = _dbExceptionParserProvider.GetExceptionParser(DataProviderType.SqlServer);
        var dataList = new DataList<TIdentifier>(_errorLogger, dataSource, exceptionParser, dataListName, this, accessLevel);
        
        // AddColumns completes before any trigger is registered and before the list is returned.
        await dataList.AddColumns();

        foreach (var dataListTrigger in dataListTriggers.Where(w => w.TenantCode == TenantCode))
        {
            dataList.Register(dataListTrigger);
        }

        return dataList;
    }

    /// <summary>
    /// Returns true for exactly one match and throws for several; any failure, the several-match
    /// case included, is rethrown as a generic Exception with the cause as its inner exception.
    /// </summary>
    private async Task<bool> TableExists(string dataListName)
    {
        // An unqualified name gets the dbo schema, so Orders is checked as dbo.Orders; the text
        // before the first dot is used as the schema and the text after it as the table name.
        if (!dataListName.Contains("."))
        {
            dataListName = $"dbo.{dataListName}";
        }

        try
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync();
                // The restriction array is catalog, schema, table and table type, and null leaves
                // that part unrestricted.
                DataTable tablesSchema = connection.GetSchema("Tables", [null, dataListName.Split('.')[0], dataListName.Split('.')[1], null]);
                if (tablesSchema.Rows.Count > 1)
                {
                    throw new Exception($"Found more than one table named '{dataListName}'");
                }

                return tablesSchema.Rows.Count == 1;
            }
        }
        catch (Exception ex)
        {
            throw new Exception("Error getting tables.", ex);
        }
    }

    private async Task<List<string>> GetTableNames()
    {
        try
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync();
                DataTable tablesSchema = connection.GetSchema("Tables");
                var result = new List<string>();
                foreach (DataRow row in tablesSchema.Rows)
                {
                    // Columns 1 and 2 of the Tables schema hold the schema name and the table
                    // name.
                    result.Add(row[1] + "." + row[2]);
                }
                return result;
            }
        }
        catch (Exception ex)
        {
            throw new Exception("Error getting tables.", ex);
        }
    }

    /// <summary>
    /// Returns true when _ChangeLog already exists, without checking _ChangeLogRecordSnapshot.
    /// Otherwise both tables are created in one batch, and the result is whether _ChangeLog exists
    /// afterwards. Errors are logged for this tenant and reported as false, not thrown.
    /// </summary>
    public async Task<bool> CreateChangeLogTableIfNotExist()
    {
        try
        {
            if (await TableExists("_ChangeLog"))
            {
                return true;
            }

            await using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();

            await using var command = connection.CreateCommand();
            command.CommandText = @"CREATE TABLE [dbo].[_ChangeLog]
                                        (
	                                        [_id] [uniqueidentifier] primary key NOT NULL,
	                                        [Event] [varchar](64) NOT NULL,
                                            [DataListName] [varchar](256) NOT NULL,
                                            [ChangedBy] [varchar](512) NOT NULL,
	                                        [ChangedDate] [datetime2](7) NOT NULL,
	                                        [IPAddress] [varchar](48) NULL,
	                                        [RecordID] [varchar](128) NOT NULL,
	                                        [RecordFriendlyID] [nvarchar](1024) NOT NULL,
	                                        [ChangedColumnName] [varchar](256) NULL,
	                                        [OldValue] [varchar](max) NULL,
	                                        [NewValue] [varchar](max) NULL,
                                            [DateCreated] [datetime] NOT NULL,
                                            [DateUpdated] [datetime] NOT NULL,
                                        )
                                        CREATE TABLE [dbo].[_ChangeLogRecordSnapshot]
                                        (
	                                        [_id] [uniqueidentifier] PRIMARY KEY NOT NULL,
	                                        [RecordID] [varchar](128) NOT NULL,
	                                        [RecordData] [varchar](MAX) NOT NULL,
                                            [DateCreated] [datetime] NOT NULL,
                                            [DateUpdated] [datetime] NOT NULL,
                                       )";
            await command.ExecuteNonQueryAsync();
            return await TableExists("_ChangeLog");
        }
        catch (Exception ex)
        {
            _errorLogger.AddToErrorLog(new Exception("Error getting tables.", ex), LogMetaData.Create(TenantCode));
            return false;
        }
    }
}
