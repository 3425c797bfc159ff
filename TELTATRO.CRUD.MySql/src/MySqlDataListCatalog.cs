/*
 * Exposes the tables of one MySQL database as named data lists for a tenant. GetDataList first
 * looks in an in-memory dictionary. Otherwise it confirms through information_schema that the
 * table exists, then builds a DataList over a MySqlDataSource with the MySQL exception parser,
 * loads its columns and registers the workflow triggers matching the list name and tenant. Table
 * lookups are scoped to the connection's current database. EnsureChangeLogTablesExists creates the
 * two change log tables when _ChangeLog is missing, and each database call opens and disposes its
 * own connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.DataListCatalog;
using TELTATRO.Messaging.Core.Workflow.Trigger;
using TELTATRO.ServiceInfrastructure.Logging;
using MySqlConnector;

namespace TELTATRO.CRUD.MySql
{
    public class MySqlDataListCatalog : IDataListCatalog
    {
        /// <summary>
        /// Keyed by data list name; GetDataList reads it before going to the database.
        /// </summary>
        private readonly IDictionary<string, DataList<object>> _dataListCatalog = new Dictionary<string, DataList<object>>();
        private readonly IEventLogger _eventLogger;
        private readonly IDbExceptionParserProvider _dbExceptionParserProvider;
        private readonly string _connectionString;

        /// <summary>
        /// TenantCode filters which workflow triggers get registered on lists built by this
        /// catalog.
        /// </summary>
        public MySqlDataListCatalog(IEventLogger eventLogger, IDbExceptionParserProvider dbExceptionParserProvider, string name, string connectionString, string tenantCode)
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

        public async Task<IDataList<TIdentifier>> GetDataList<TIdentifier>(string dataListName, bool createIfNotExist,
            int accessLevel)
        {
            // A name found here is returned without a database round trip, converted to the
            // requested identifier type via Convert.ChangeType.
            if (_dataListCatalog.ContainsKey(dataListName))
            {
                var dataList = _dataListCatalog[dataListName];
                var d = (DataList<TIdentifier>)Convert.ChangeType(dataList, typeof(DataList<TIdentifier>));
                return d;
            }

            var tableExists = await TableExists(dataListName);
            // Missing tables are never created here: createIfNotExist only picks the exception
            // type, NotImplementedException when true and a plain Exception otherwise.
            if (!tableExists)
            {
                if (createIfNotExist)
                    throw new NotImplementedException($"Data list '{dataListName}' not found and createIfNotExist not supported for MySqlDataListCatalog");

                throw new Exception($"Data list '{dataListName}' not found");
            }

            // Triggers are looked up by the name with every "dbo." removed, so "dbo.Orders" and
            // "Orders" find the same triggers.
            IEnumerable<DataListWorkflowTriggerBase> wfTriggers =
                WorkflowTriggerCatalog.Instance.GetWorkflowTriggersOf<DataListWorkflowTriggerBase>(
                    dataListName.Replace("dbo.", ""));

            var ds = new MySqlDataSourceConfiguration(dataListName, _connectionString);
            // The data source gets the connection string as returned by the configuration, not the
            // raw field.
            var mySqlDataSource = new MySqlDataSource<TIdentifier>(ds.ConnectionString, _eventLogger);
            var exceptionParser = _dbExceptionParserProvider.GetExceptionParser(DataProviderType.MySql);

            var dataList1 = new DataList<TIdentifier>(_eventLogger, mySqlDataSource, exceptionParser,
                dataListName, this, accessLevel);
            // Columns are added with a null argument and awaited before any trigger is registered
            // or the list is returned.
            await dataList1.AddColumns(null);

            // Only triggers whose TenantCode equals this catalog's TenantCode are registered.
            foreach (var t in wfTriggers.Where(w => w.TenantCode == TenantCode))
            {
                dataList1.Register(t);
            }

            return dataList1;
        }

        /// <summary>
        /// Returns true when information_schema has a row with this exact table name in the
        /// connection's current database; ExecuteScalarAsync yields null when no row matches.
        /// </summary>
        private async Task<bool> TableExists(string dataListName)
        {
            try
            {
                using var connection =
                    new MySqlConnection(_connectionString);

                await connection.OpenAsync();

                var command = connection.CreateCommand();
                command.CommandText =
                    "SELECT TABLE_NAME FROM information_schema.tables where TABLE_NAME = @tableName and table_schema = @schemaName";
                command.Parameters.AddWithValue("@tableName", dataListName);
                command.Parameters.AddWithValue("@schemaName", connection.Database);

                var result = await command.ExecuteScalarAsync();
                var tablename = result;
                return tablename != null;
            }
            catch (Exception e)
            {
                // Any failure, including opening the connection, is rethrown wrapped, with the
                // original as the inner exception.
                throw new Exception("Error getting tables.", e);
            }
        }

        /// <summary>
        /// Lists every table name in the connection's current database, returning an empty list
        /// when it has none.
        /// </summary>
        private async Task<List<string>> GetTableNames()
        {
            try
            {
                using var connection =
                    new MySqlConnection(_connectionString);

                await connection.OpenAsync();

                var command = connection.CreateCommand();
                command.CommandText =
                    "SELECT TABLE_NAME FROM information_schema.tables where table_schema = @schemaName";
                command.Parameters.AddWithValue("@schemaName", connection.Database);

                var reader = await command.ExecuteReaderAsync();
                var tableNames = new List<string>();

                // Column 0 is TABLE_NAME, the only selected column.
                while (await reader.ReadAsync())
                {
                    tableNames.Add(reader.GetString(0));
                }

                return tableNames;
            }
            catch (Exception e)
            {
                throw new Exception("Error getting tables.", e);
            }
        }
        /// <summary>
        /// Only _ChangeLog is checked; when it is absent, both _ChangeLog and
        /// _ChangeLogRecordSnapshot are created by one command.
        /// </summary>
        public async Task EnsureChangeLogTablesExists()
        {
            var exists = await TableExists("_ChangeLog");
            if (exists)
            {
                return;
            }

            try
            {
                using var connection =
                    new MySqlConnection(_connectionString);

                await connection.OpenAsync();

                using (var command = connection.CreateCommand())
                {
                    // Both CREATE TABLE statements are sent in one command text separated by a
                    // semicolon; each table's rows are keyed by a varchar(64) _id.
                    command.CommandText = @"CREATE TABLE `_ChangeLog`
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
                                        CREATE TABLE _ChangeLogRecordSnapshot
                                        (
                                            `_id` varchar(64) PRIMARY KEY NOT NULL,
                                            RecordID varchar(128) NOT NULL,
                                            RecordData text NOT NULL,
                                            DateCreated datetime NOT NULL,
                                            DateUpdated datetime NOT NULL
                                        )";
                    await command.ExecuteNonQueryAsync();
                }
            }
            catch (Exception e)
            {
                // Creation failures are wrapped with the same message as the lookup methods use.
                throw new Exception("Error getting tables.", e);
            }
        }
    }
}
