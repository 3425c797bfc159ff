/*
 * Exposes the tables of the MySQL database named in the connection string as data lists, and
 * creates the change-log tables. GetDataList first looks in an in-memory catalog. Otherwise it
 * confirms the table through information_schema, builds a MySqlDataSource and a DataList with the
 * MySQL exception parser, loads the columns and registers the workflow triggers of this store's
 * tenant. ChangeLogTablesExists uses the same existence check before and after running its CREATE
 * statements. Error messages include the connection string with its password cleared.
 */
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.DataStore;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Common;
using TELTATRO.Common.Logging;
using TELTATRO.CRUD.Core.ExceptionParser;
using TELTATRO.Messaging.Core.Workflow.Trigger;


namespace TELTATRO.CRUD.MySql;

public class MySqlDataStore : IDataStore
{
    private readonly IEventLogger _eventLogger;
    private readonly IDbExceptionParserProvider _dbExceptionParserProvider;
    private readonly string _connectionString;
    public string Name { get; }
    public string TenantCode { get; }
    /// <summary>
    /// Keyed by the exact data list name passed to GetDataList, and checked before any database
    /// query.
    /// </summary>
    private readonly IDictionary<string, DataList<object>> _dataListCatalog = new Dictionary<string, DataList<object>>();

    public MySqlDataStore(IEventLogger eventLogger, IDbExceptionParserProvider dbExceptionParserProvider,
        string name, string connectionString, string tenantCode)
    {
        _eventLogger = eventLogger;
        _dbExceptionParserProvider = dbExceptionParserProvider;
        // The store name is lowercased, and a null name stays null.
        Name = name?.ToLower();
        _connectionString = connectionString;
        TenantCode = tenantCode;
    }

    public async Task<IEnumerable<string>> GetDataListNames()
    {
        return await GetTableNames();
    }


    public Task<IDataList<TIdentifier>> GetDataList<TIdentifier>(string dataListName, bool createIfNotExist = false) =>
        this.GetDataList<TIdentifier>(dataListName, createIfNotExist, 0);


    public async Task<IDataList<TIdentifier>> GetDataList<TIdentifier>(string dataListName,  bool createIfNotExist, int accessLevel)
    {
        // A catalog hit returns at once, with no existence check and no trigger registration.
        if (_dataListCatalog.ContainsKey(dataListName))
        {
            DataList<object> dataList = _dataListCatalog[dataListName];
            DataList<TIdentifier> dataList2 = (DataList<TIdentifier>)Convert.ChangeType(dataList, typeof(DataList<TIdentifier>));
            return dataList2;
        }

        //if the table doesnt exist, exeption
        if (!await TableExists(dataListName))
        {
            // Both branches throw, so createIfNotExist only changes the exception type and
            // message; a missing table is never created here.
            if(createIfNotExist)
                throw new NotImplementedException($"Data list '{dataListName}' not found and {nameof(createIfNotExist)} not supported for {nameof(MySqlDataStore)}");
            throw new Exception($"Data list '{dataListName}' not found");
        }

        // Triggers are looked up with every "dbo." removed from the name, so "dbo.orders" finds
        // triggers for "orders". The table check above uses the name as given.
        IEnumerable<DataListWorkflowTriggerBase> workflowTriggers = WorkflowTriggerCatalog.Instance.GetWorkflowTriggersOf<DataListWorkflowTriggerBase>(dataListName.Replace("dbo.", ""));
        
        MySqlDataSourceConfiguration dataSourceConfiguration = new MySqlDataSourceConfiguration(dataListName, _connectionString);
        MySqlDataSource<TIdentifier> dataSource = new MySqlDataSource<TIdentifier>(dataSourceConfiguration, _eventLogger);
        IDbExceptionParser dbExceptionParser = _dbExceptionParserProvider.GetExceptionParser(DataProviderType.MySql);
        DataList<TIdentifier> dataList = new DataList<TIdentifier>(_eventLogger, dataSource,
            dbExceptionParser, dataListName, this, accessLevel);
        // Columns are loaded before triggers are registered and before the list is returned.
        await dataList.AddColumns();

        // Triggers of other tenants with the same list name are skipped.
        foreach (var workflowTrigger in workflowTriggers.Where(w => w.TenantCode == TenantCode))
        {
            dataList.Register(workflowTrigger);
        }

        return dataList;
    }

    
    private async Task<bool> TableExists(string dataListName)
    {
        try
        {
            await using var connection = new MySqlConnection(_connectionString);
            await connection.OpenAsync();
            var command = connection.CreateCommand();
            command.CommandText =
                "SELECT TABLE_NAME FROM information_schema.tables where TABLE_SCHEMA = @schemaName AND TABLE_NAME = @tableName";
            // connection.Database is the database named in the connection string, so tables in
            // other databases on the server never match.
            command.Parameters.AddWithValue("@schemaName", connection.Database);
            command.Parameters.AddWithValue("@tableName", dataListName);
            var result = await command.ExecuteScalarAsync();
            // ExecuteScalarAsync gives null when no row matches, which makes the result false.
            return result != null;
        }
        catch (Exception e)
        {

            // Any failure, including a failed connection, is rethrown wrapped, with the original
            // as the inner exception.
            throw new Exception("Error getting tables. ConnectionString: " + ConnectionStringForLog(), e);
        }
    }
    private async Task<List<string>> GetTableNames()
    {
        try
        {
            await using var connection = new MySqlConnection(_connectionString);
            await connection.OpenAsync();
            var command = connection.CreateCommand();
            command.CommandText =
                "SELECT TABLE_NAME FROM information_schema.tables where table_schema = @schemaName";
            // Lists every table in the connection's current database, in the order the server
            // returns them.
            command.Parameters.AddWithValue("@schemaName", connection.Database);
            var reader = await command.ExecuteReaderAsync();

            List<string> tableNames = new List<string>();
            while (await reader.ReadAsync())
            {
                tableNames.Add(reader.GetString(0));
            }

            return tableNames;
        }
        catch (Exception e)
        {

            throw new Exception("Error getting tables. ConnectionString: " + ConnectionStringForLog(), e);
        }
    }


    /// <summary>
    /// Returns true at once if the change-log table exists. Otherwise it creates both tables and
    /// reports whether the change-log table exists afterwards. It logs failures instead of throwing
    /// them and returns false.
    /// </summary>
    public async Task<bool> ChangeLogTablesExists()
    {
        // The table names are lowercased, so the check looks for "_changelog".
        if (await TableExists("_ChangeLog".ToLower()))
            return true;

        try
        {
            await using var connection = new MySqlConnection(_connectionString);
            await connection.OpenAsync();
            await using var command = connection.CreateCommand();

            // Both CREATE statements are sent as one command text and run by one
            // ExecuteNonQueryAsync call.
            command.CommandText = $@"CREATE TABLE `{"_ChangeLog".ToLower()}`
                                        (
	                                        `_id` varchar(64) primary key NOT NULL,
	                                        Event varchar(64) NOT NULL,
	                                        DataListName varchar(256) NOT NULL,
	                                        ChangedBy varchar(512) NOT NULL,
	                                        ChangedDate datetime NOT NULL,
	                                        IPAddress varchar(48) NULL,
	                                        RecordID varchar(128) NOT NULL,
	                                        RecordFriendlyID nvarchar(1024) NOT NULL,
	                                        ChangedColumnName varchar(256) NULL,
	                                        OldValue text NULL,
	                                        NewValue text NULL,
	                                        DateCreated datetime NOT NULL,
	                                        DateUpdated datetime NOT NULL
                                        );
                                        CREATE TABLE {"_ChangeLogRecordSnapshot".ToLower()}
                                        (
                                            `_id` varchar(64) PRIMARY KEY NOT NULL,
                                            RecordID varchar(128) NOT NULL,
                                            RecordData text NOT NULL,
                                            DateCreated datetime NOT NULL,
                                            DateUpdated datetime NOT NULL
                                        )";
            await command.ExecuteNonQueryAsync();

            // The result comes only from rechecking the change-log table, not the snapshot table.
            return await TableExists("_ChangeLog".ToLower());
        }
        catch (Exception ex)
        {
            // The error is logged with the tenant code instead of being thrown, so callers must
            // check the returned bool.
            _eventLogger.AddToErrorLog(new Exception("Error getting tables. ConnectionString: " + ConnectionStringForLog(), ex), LogMetaData.Create(TenantCode));
            return false;
        }
    }

    private string ConnectionStringForLog()
    {
        try
        {
            // The connection string is rebuilt with Password set to empty, so the logged text
            // leaves out the password. A null connection string is parsed as empty.
            MySqlConnectionStringBuilder builder = new(_connectionString ?? string.Empty) { Password = string.Empty };
            return builder.ConnectionString;
        }
        catch (Exception)
        {
            // If the connection string cannot be parsed, the message gets an empty string in its
            // place.
            return string.Empty;
        }
    }

}
