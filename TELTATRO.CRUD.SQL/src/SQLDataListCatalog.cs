/*
 * Exposes the tables of one SQL Server database as data lists for one tenant. GetDataList checks
 * that the table exists by reading the connection's schema metadata. It then builds a DataList
 * over an SQLDataSource with the SQL Server exception parser and registers this tenant's matching
 * workflow triggers on it. Table names are handled in schema.table form, and dbo is assumed when
 * no schema is given. Each metadata query opens its own connection, and any failure surfaces as a
 * DomainException that wraps the original error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.DataListCatalog;
using TELTATRO.CRUD.Core.DataSource;
using TELTATRO.ServiceInfrastructure.Workflow.Trigger;
using Microsoft.Data.SqlClient;
using System.Data;

namespace TELTATRO.CRUD.SQL
{
    public class SQLDataListCatalog : IDataListCatalog
    {
        /// <summary>
        /// Supplies the SQL Server parser that is handed to each DataList built by GetDataList.
        /// </summary>
        private readonly IDbExceptionParserProvider _dbExceptionParserProvider;
        private readonly string _connectionString;
        readonly IDictionary<string, DataList<object>> _dataListCatalog = new Dictionary<string, DataList<object>>();

        public SQLDataListCatalog(IDbExceptionParserProvider dbExceptionParserProvider, string name, string connectionString, string tenantCode)
        {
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
        /// createIfNotExist never creates a table. It only selects the exception thrown for a
        /// missing one: NotImplementedException when true, DomainException when false.
        /// </summary>
        public async Task<IDataList<TIdentifier>> GetDataList<TIdentifier>(string dataListName, bool createIfNotExist = false)
        {
            if (_dataListCatalog.ContainsKey(dataListName))
            {
                // A name already present in the dictionary is served from it, converted to the
                // requested identifier type, and no database query is made.
                var dataListObject = _dataListCatalog[dataListName];
                var datalist = (DataList<TIdentifier>)Convert.ChangeType(dataListObject, typeof(DataList<TIdentifier>));

                return datalist;
            }
            else
            {
                // Existence is checked before anything else is built, so a missing table fails
                // before any data source or trigger lookup.
                var tableExists = await TableExists(dataListName);
                if (tableExists == false)
                {
                    if (createIfNotExist)
                    {
                        throw new NotImplementedException($"Data list '{dataListName}' not found and createIfNotExist not supported for SQLDataListCatalog");
                    }
                    else
                    {
                        throw new DomainException($"Data list '{dataListName}' not found");
                    }
                }

                // Triggers are keyed by the name with "dbo." removed, so "dbo.Orders" and "Orders"
                // both look up "Orders". Only triggers whose TenantCode equals this catalog's
                // TenantCode are kept. The query is lazy and is evaluated in the loop below.
                var subscribedWorkFlows = WorkflowTriggerCatalog.Instance.GetWorkflowTriggersOf<DataListWorkflowTriggerBase>(dataListName.Replace("dbo.", "")).Where(w => w.TenantCode ==TenantCode);

                // Only the ConnectionString of this configuration is passed on to the data source.
                var connectionConfiguration = new SQLDataSourceConfiguration(dataListName, _connectionString);
                var sqlDataSource = new SQLDataSource<TIdentifier>(connectionConfiguration.ConnectionString);
                var dbExceptionParser = _dbExceptionParserProvider.GetExceptionParser(DataProviderType.SQLServer);
                DataList<TIdentifier> datalist = new DataList<TIdentifier>(sqlDataSource, dbExceptionParser, dataListName, this);

                // AddColumns is awaited before the triggers are registered and before the list is
                // returned to the caller.
                await datalist.AddColumns();
                foreach (var workflow in subscribedWorkFlows)
                {
                    datalist.Register(workflow);
                }


                return datalist;
            }
        }

        private async Task<bool> TableExists(string dataListName)
        {
            // A name without a dot is qualified with the default schema, so "Orders" becomes
            // "dbo.Orders" and splits into schema "dbo" and table "Orders".
            if (!dataListName.Contains("."))
            {
                dataListName = "dbo." + dataListName;
            }

            try
            {
                // create new SqlConnection object using the connectionstring.
                using (var connection = new SqlConnection(_connectionString))
                {
                    //open the connection
                    await connection.OpenAsync();

                    string[] dataListSplit = dataListName.Split('.');
                    // The Tables collection takes restrictions in the order catalog, schema, table
                    // name, table type, and null means no restriction. So this matches the given
                    // schema and table in any catalog and of any type.
                    var schema = connection.GetSchema("Tables", new string?[] { null, dataListSplit[0], dataListSplit[1], null });
                    // The DomainException thrown here is caught by the handler below and ends up
                    // as the inner exception of "Error getting tables."
                    if (schema.Rows.Count > 1)
                    {
                        throw new DomainException($"Found more than one table named '{dataListName}'");
                    }
                    return schema.Rows.Count == 1;
                }
            }
            catch (Exception e)
            {
                // Connection, metadata and duplicate-name errors all leave this method as the same
                // DomainException, with the cause kept as its inner exception.
                throw new DomainException("Error getting tables.", e);
            }
        }

        /// <summary>
        /// With no restrictions, the Tables collection lists every table the connection can see.
        /// </summary>
        private async Task<List<string>> GetTableNames()
        {
            try
            {
                // create new SqlConnection object using the connectionstring.
                using (var connection = new SqlConnection(_connectionString))
                {
                    //open the connection
                    await connection.OpenAsync();

                    var schema = connection.GetSchema("Tables");
                    var tableNames = new List<string>();
                    foreach (DataRow row in schema.Rows)
                    {
                        // Columns 1 and 2 are the schema and table name, giving names such as
                        // "dbo.Orders" that TableExists and GetDataList accept unchanged.
                        tableNames.Add(row[1] + "." + row[2]); //owner.tableName
                    }

                    return tableNames;
                }
            }
            catch (Exception e)
            {
                throw new DomainException("Error getting tables.", e);
            }
        }

        /// <summary>
        /// Only the presence of _ChangeLog decides whether anything is created. If _ChangeLog is
        /// absent, both tables are created in one batch. If _ChangeLog exists, the method returns
        /// even when _ChangeLogRecordSnapshot is missing.
        /// </summary>
        public async Task EnsureChangeLogTablesExists()
        {
            // "_ChangeLog" has no dot, so TableExists looks for dbo._ChangeLog, which is the table
            // the batch below creates.
            var tableExists = await TableExists("_ChangeLog");
            if (tableExists)
                return;


            try
            {
                // create new SqlConnection object using the connectionstring.
                using (var connection = new SqlConnection(_connectionString))
                {
                    //open the connection
                    await connection.OpenAsync();

                    using (var command = connection.CreateCommand())
                    {
                        // The two CREATE TABLE statements run as one batch. If either table
                        // already exists, the command fails and the failure is wrapped in the
                        // DomainException below.
                        command.CommandText = @"CREATE TABLE [dbo].[_ChangeLog]
                                        (
	                                        [_id] [uniqueidentifier] primary key NOT NULL,
	                                        [Event] [varchar](64) NOT NULL,
                                            [DataListName] [varchar](256) NOT NULL,
                                            [ChangedBy] [varchar](512) NOT NULL,
	                                        [ChangedDate] [datetime2](7) NOT NULL,
	                                        [IPAddress] [varchar](48) NULL,
	                                        [RecordID] [varchar](128) NOT NULL,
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
                    }
                }
            }
            catch (Exception e)
            {
                throw new DomainException("Error getting tables.", e);
            }
        }
    }
}
