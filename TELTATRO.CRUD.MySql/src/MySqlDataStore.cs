/*
 * Opens the tables of one MySQL database as data lists and creates the change-log tables.
 * GetDataList first looks in an in-memory catalog. Otherwise it confirms the table exists through
 * information_schema, scoped to the database named in the connection string. It then builds a
 * MySqlDataSource from a configuration that carries the table name, takes the MySQL exception
 * parser from the provider, loads the list's columns and registers the workflow triggers belonging
 * to this store's tenant. CreateChangeLogTableIfNotExist uses the same existence check before and
 * after running its CREATE statements.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using MySqlConnector;
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.DataStore;
using TELTATRO.CRUD.Core.ExceptionParser;
using TELTATRO.CRUD.Core.DataSource;
using System;
using System.Threading.Tasks;
using TELTATRO.Common.Logging;
using TELTATRO.Messaging.Core.Workflow.Trigger;

namespace TELTATRO.CRUD.MySql
{
	public class MySqlDataStore : IDataStore
	{
		/// <summary>
		/// The names 007 and 006 read the change log under; the existence check and the CREATE
		/// statement use them as they are.
		/// </summary>
		private const string LogChangeTableName = "_ChangeLog";
		private const string LogChangeRecordSnapshotTableName = "_ChangeLogRecordSnapshot";
		
		
		#region INTERFACE
		private readonly IErrorLogger _errorLogger;
		private readonly string _connectionString;
		/// <summary>
		/// Keyed by the exact data list name passed to GetDataList and checked before any database
		/// query.
		/// </summary>
		private readonly IDictionary<string, DataList<object>> _dataListCatalog = new Dictionary<string, DataList<object>>();
		private readonly IDbExceptionParserProvider _dbExceptionParserProvider;
		#endregion

		#region PROPERTIES
		public string TenantCode { get; }
		public string Name { get; }
		#endregion

		
		#region CTORS
		public MySqlDataStore(IErrorLogger errorLogger, IDbExceptionParserProvider dbExceptionParserProvider, string name, string connectionString, string tenantCode)
		{
			_errorLogger = errorLogger;
			_dbExceptionParserProvider = dbExceptionParserProvider;
			// The store name is lowercased; a null name stays null.
			Name = name?.ToLower();
			_connectionString = connectionString;
			TenantCode = tenantCode;
		}
		#endregion


		public async Task<IEnumerable<string>> GetDataListNames()
		{
			return await GetTableNames();
		}
		
		/// <summary>
		/// Convenience overload that opens the list with access level 0.
		/// </summary>
		public Task<IDataList<TIdentifier>> GetDataList<TIdentifier>(string dataListName, bool createIfNotExist = false)
		{
			return GetDataList<TIdentifier>(dataListName, createIfNotExist, accessLevel: 0);
		}
		
		public async Task<IDataList<TIdentifier>> GetDataList<TIdentifier>(string dataListName, bool createIfNotExist, int accessLevel)
		{
			// A catalog hit returns at once, with no existence check and no trigger registration.
			if (_dataListCatalog.ContainsKey(dataListName))
			{
				return(DataList<TIdentifier>)Convert.ChangeType(_dataListCatalog[dataListName], typeof(DataList<TIdentifier>));
			}

			// Both branches throw, so createIfNotExist only changes the exception type and
			// message; a missing table is never created here.
			if (!await TableExists(dataListName))
			{
				if (createIfNotExist)
				{
					throw new NotImplementedException($"Data list '{dataListName}' not found and {nameof(createIfNotExist)} not supported for {nameof(MySqlDataStore)}");
				}
				else
				{
					throw new Exception($"Data list '{dataListName}' not found");
				}
			}
			
			var triggers = WorkflowTriggerCatalog.Instance.GetWorkflowTriggersOf<DataListWorkflowTriggerBase>(dataListName.Replace("dbo.", ""));
			var sqlDataSource = new MySqlDataSource<TIdentifier>(new MySqlDataSourceConfiguration(dataListName, _connectionString), _errorLogger);
			var parser = _dbExceptionParserProvider.GetExceptionParser(DataProviderType.MySql);
			var dataList = new DataList<TIdentifier>(_errorLogger, sqlDataSource, parser, dataListName, this, accessLevel);
			// Columns are loaded before triggers are registered and before the list is returned.
			await dataList.AddColumns();
			// Only triggers whose TenantCode equals this store's TenantCode are registered;
			// triggers of other tenants with the same list name are ignored.
			foreach (var t in triggers.Where(w => w.TenantCode == TenantCode)) dataList.Register(t);

			return dataList;
		}
		
		private async Task<bool> TableExists(string dataListName)
		{
			try
			{
				await using (var connection = new MySqlConnection(_connectionString))
				{
					await connection.OpenAsync();
					var command = connection.CreateCommand();

					// The schema is connection.Database, the database named in the connection
					// string, so tables in other databases on the server never match.
					command.CommandText = $"SELECT TABLE_NAME FROM information_schema.tables where TABLE_SCHEMA = @schemaName AND TABLE_NAME = @tableName";
					command.Parameters.AddWithValue("@schemaName", connection.Database);
					command.Parameters.AddWithValue("@tableName", dataListName);

					// ExecuteScalarAsync returns null when no row matches, which gives false
					// below.
					var value = await command.ExecuteScalarAsync();

					return (value != null);
				}
			}
			catch (Exception e)
			{
				// Any failure, including a failed connection, is rethrown wrapped, with the
				// original as the inner exception.
				throw new Exception("Error getting tables.", e);
			}
		}
		private async Task<List<string>> GetTableNames()
		{
			try
			{
				await using (var connection = new MySqlConnection(_connectionString))
				{
					await connection.OpenAsync();
					var command = connection.CreateCommand();

					// Lists every table in the connection's current database, in whatever order
					// the server returns them.
					command.CommandText = "SELECT TABLE_NAME FROM information_schema.tables where table_schema = @schemaName";
					command.Parameters.AddWithValue("@schemaName", connection.Database);

					var reader = await command.ExecuteReaderAsync();
					var tableNames = new List<string>();
					while (await reader.ReadAsync())
					{
						tableNames.Add(reader.GetString(0));
					}

					return tableNames;
				}
			}
			catch (Exception e)
			{
				throw new Exception("Error getting tables.", e);
			}
		}

		/// <summary>
		/// Returns true at once if the change-log table already exists. Otherwise it runs both
		/// CREATE statements in one command. The result comes only from rechecking the change-log
		/// table, not the snapshot table. Failures are logged with the tenant code, and the method
		/// returns false instead of throwing.
		/// </summary>
		public async Task<bool> CreateChangeLogTableIfNotExist()
		{
			if (await TableExists(LogChangeTableName))
			{
				return true;
			}

			try
			{
				await using (var connection = new MySqlConnection(_connectionString))
				{
					await connection.OpenAsync();
					await using (var command = connection.CreateCommand())
					{
						// IF NOT EXISTS on both statements lets the command run even when the
						// snapshot table already exists on its own.
						command.CommandText = $@"CREATE TABLE IF NOT EXISTS `{LogChangeTableName}`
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
                                        CREATE TABLE IF NOT EXISTS {LogChangeRecordSnapshotTableName}
                                        (
                                            `_id` varchar(64) PRIMARY KEY NOT NULL,
                                            RecordID varchar(128) NOT NULL,
                                            RecordData text NOT NULL,
                                            DateCreated datetime NOT NULL,
                                            DateUpdated datetime NOT NULL
                                        )";
						await command.ExecuteNonQueryAsync();
						return await TableExists(LogChangeTableName);
					}
				}
			}
			catch (Exception e)
			{
				// The error is logged rather than thrown, so callers must check the returned bool.
				_errorLogger.AddToErrorLog(new Exception("Error getting tables.", e), LogMetaData.Create(TenantCode));
				return false;
			}
		}
	}
}
