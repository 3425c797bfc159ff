/*
 * Presents a SQL Server database as a set of data lists, one per table, for one tenant.
 * GetDataList confirms through the ADO.NET schema collection that the table exists, then builds a
 * DataList over a SQLDataSource with the SQL Server exception parser. It loads the list's columns
 * and attaches this tenant's workflow triggers. Each schema query opens and disposes its own
 * connection built from the stored connection string. Error messages carry the connection string
 * only after the password is removed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.DataSource;
using TELTATRO.CRUD.Core.DataStore;
using Microsoft.Data.SqlClient;
using System.Data;
using TELTATRO.Common.Logging;
using TELTATRO.CRUD.Core.ExceptionParser;
using TELTATRO.Messaging.Core.Workflow.Trigger;
using System.Linq;

namespace TELTATRO.CRUD.SQL;

public class SQLDataStore : IDataStore
{
	private readonly IEventLogger _eventLogger;
	private readonly IDbExceptionParserProvider _dbExceptionParserProvider;
	private readonly string _connectionString;
	/// <summary>
	/// Keys use the default case-sensitive string comparer, so "Orders" and "dbo.Orders" are
	/// separate entries.
	/// </summary>
	private readonly IDictionary<string, DataList<object>> _dataListCatalog = new Dictionary<string, DataList<object>>();

	public SQLDataStore(
		IEventLogger eventLogger,
		IDbExceptionParserProvider dbExceptionParserProvider,
		string name,
		string connectionString,
		string tenantCode
	)
	{
		_eventLogger = eventLogger;
		_dbExceptionParserProvider = dbExceptionParserProvider;
		Name = name;
		_connectionString = connectionString;
		TenantCode = tenantCode;
	}

	public string Name { get; }
	public string TenantCode { get; }

	public async Task<IEnumerable<string>> GetDataListNames()
	{
		return await GetTableNames();
	}

	/// <summary>
	/// Delegates with access level 0.
	/// </summary>
	public Task<IDataList<TIdentifier>> GetDataList<TIdentifier>(string dataListName, bool createIfNotExist = false)
	{
		return GetDataList<TIdentifier>(dataListName, createIfNotExist, 0);
	}

	public async Task<IDataList<TIdentifier>> GetDataList<TIdentifier>(string dataListName, bool createIfNotExist, int accessLevel)
	{
		// A catalog hit returns straight away, skipping the table check, trigger lookup and column
		// loading below.
		if (_dataListCatalog.ContainsKey(dataListName))
		{
			var cachedDataList = _dataListCatalog[dataListName];
			var dataList = (DataList<TIdentifier>)Convert.ChangeType(cachedDataList, typeof(DataList<TIdentifier>));
			return dataList;
		}

		// An unqualified name is checked under dbo, so "Orders" is looked up as dbo.Orders.
		var tableExists = await TableExists(dataListName);

		if (!tableExists)
		{
			// When the table is missing, the call throws whichever way createIfNotExist is set;
			// the flag only chooses NotImplementedException over Exception.
			if (createIfNotExist)
				throw new NotImplementedException($"Data list '{dataListName}' not found and {nameof(createIfNotExist)} not supported for {nameof(SQLDataStore)}");

			throw new Exception($"Data list '{dataListName}' not found");
		}

		// Replace strips every "dbo." in the name, not just a leading one, so "dbo.Orders" becomes
		// "Orders" for the trigger lookup.
		var dataListTriggers = WorkflowTriggerCatalog.Instance.GetWorkflowTriggersOf<DataListWorkflowTriggerBase>(dataListName.Replace("dbo.",""));

		var dataSourceConfiguration = new SQLDataSourceConfiguration(dataListName, _connectionString);
		var dataSource = new SQLDataSource<TIdentifier>(dataSourceConfiguration, _eventLogger);
		var generalExceptionParser = _dbExceptionParserProvider.GetExceptionParser(DataProviderType.MsSQLServer);
		var dataList = new DataList<TIdentifier>(_eventLogger, dataSource, generalExceptionParser, dataListName, this, accessLevel);

		// Columns must be loaded before any trigger is registered or the list is handed out.
		await dataList.AddColumns();

		// Triggers whose TenantCode differs from this store's are skipped.
		foreach (var dataListTrigger in dataListTriggers.Where(w => w.TenantCode == TenantCode))
			dataList.Register(dataListTrigger);

		return dataList;
	}

	private async Task<bool> TableExists(string dataListName)
	{
		if (!dataListName.Contains("."))
		{
			dataListName = "dbo." + dataListName;
		}
	   
		try
		{
			// Open a connection to the database   
			using (SqlConnection connection = new SqlConnection(_connectionString))
			{
				await connection.OpenAsync();
				// Only the first two dot-separated parts are used, so "a.b.c" is checked as schema
				// a, table b.
				string[] dataListSplit = dataListName.Split('.');
				// The four slots are catalog, schema, table and table type; the null slots leave
				// those unrestricted.
				string[] tableRestrictions = new string[4];

				tableRestrictions[1] = dataListSplit[0];
				tableRestrictions[2] = dataListSplit[1];

				DataTable schema = connection.GetSchema("Tables", tableRestrictions);
				// Being thrown inside the try, this error is caught below and rewrapped like any
				// connection failure, with the original as inner exception.
				if (schema.Rows.Count > 1)
				{
					throw new Exception($"Found more than one table named '{dataListName}'");
				}
				return schema.Rows.Count == 1;
			}
		}
		catch (Exception e)
		{
			throw new Exception("Error getting tables. ConnectionString: " + GetLoggableConnectionString(), e);   
		}
	}

	/// <summary>
	/// Lists every row of the Tables schema collection as "schema.table", for example "dbo.Orders".
	/// </summary>
	private async Task<List<string>> GetTableNames()
	{
		try
		{
			// Open a connection to the database
			using (SqlConnection connection = new SqlConnection(_connectionString))
			{
				await connection.OpenAsync();

				DataTable schema = connection.GetSchema("Tables");
				List<string> tableNames = new List<string>();

				foreach (DataRow row in schema.Rows)
				{
					// Columns 1 and 2 of the Tables collection are the schema and the table name.
					tableNames.Add(row[1] + "." + row[2]);
				}
				return tableNames;
			}
		}
		catch (Exception e)
		{
			throw new Exception("Error getting tables. ConnectionString: " + GetLoggableConnectionString(), e);
		}
	}

	public async Task<bool> ChangeLogTablesExists()
	{
		// This check sits outside the try, so a failure here propagates instead of being logged
		// and turned into false.
		var changeLogTableExists = await TableExists("_ChangeLog");

		if (changeLogTableExists)
			return true;


		try
		{
			await using var connection = new SqlConnection(_connectionString);
			await connection.OpenAsync();

			await using var command = connection.CreateCommand();
			// Both tables go in one batch, but only _ChangeLog is checked before and after it; an
			// existing _ChangeLogRecordSnapshot alone would fail the batch.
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
			// The result reflects a fresh schema lookup rather than the ExecuteNonQuery return
			// value.
			var tableExists = await TableExists("_ChangeLog");
			return tableExists;
		}
		catch (Exception e)
		{
			// From here on, errors are logged with this tenant's metadata and reported as false
			// instead of thrown.
			_eventLogger.AddToErrorLog(new Exception("Error getting tables. ConnectionString: " + GetLoggableConnectionString(), e), LogMetaData.Create(TenantCode));
			return false;
		}
	}

	private string GetLoggableConnectionString()
	{
		try
		{
			var builder = new SqlConnectionStringBuilder(_connectionString);
			// Removes the password from the copy used for messages; the stored connection string
			// is unchanged.
			builder.Remove("Password");
			return builder.ConnectionString;
		}
		catch (Exception)
		{
			// A connection string the builder cannot parse is replaced by an empty string, so
			// error messages never show it.
			return string.Empty;
		}
	}
}
