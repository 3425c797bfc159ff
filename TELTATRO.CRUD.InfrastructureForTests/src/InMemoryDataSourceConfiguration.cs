/*
 * Builds the connection string that InMemoryDataSource's connection-string constructor parses:
 * columns and items are serialized as JSON under the ColumnSpecifications and Items keys, and
 * either key is left out when its argument is null. Assembly and FullType point at the test
 * assembly in the application's base directory and at the generic type InMemoryDataSource`1 with
 * one type parameter.
 */
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.Core.DataSource;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;

namespace TELTATRO.CRUD.InfrastructureForTests
{
    public class InMemoryDataSourceConfiguration : IDataSourceConfiguration
    {
        public const string ColumnSpecificationsKey = "ColumnSpecifications";
        public const string ItemsKey = "Items";
        public string ConnectionString { get; }

        public string Assembly => Path.Combine(System.AppContext.BaseDirectory, "TELTATRO.CRUD.InfrastructureForTests.dll");
        public string FullType => "TELTATRO.CRUD.InfrastructureForTests.InMemoryDataSource`1";

        public InMemoryDataSourceConfiguration(IEnumerable<ColumnSpecification> columns = null,
            IEnumerable<IDictionary<string, object>> items = null
        )
        {
            var dbConnectionStringBuilder = new DbConnectionStringBuilder();

            if (columns != null)
            {
                dbConnectionStringBuilder.Add(ColumnSpecificationsKey, JsonConvert.SerializeObject(columns));
            }

            if (items != null)
            {
                dbConnectionStringBuilder.Add(ItemsKey, JsonConvert.SerializeObject(items));
            }

            ConnectionString = dbConnectionStringBuilder.ConnectionString;
        }
    }
}
