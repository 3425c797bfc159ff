/*
 * Serializes column specifications and item rows to JSON and joins them, with an optional data
 * list name, into a semicolon-separated key=value string for an in-memory data source.
 */
using TELTATRO.CRUD.Core.Columns;
using Newtonsoft.Json;

namespace TELTATRO.CRUD.InfrastructureForTests
{
    public class ConnectionStringBuilder
    {
        public static string BuildInMemoryDataSourceConnectionString(IEnumerable<ColumnSpecification>? columnSpecifications,
            IEnumerable<IDictionary<string, object>>? items, string? dataListName = null)
        {
            // Each part is optional; when all three arguments are null the result is an empty
            // string.
            var ret = dataListName == null ? "" : $"{ConnectionStringKeys.DataListNameKey}={dataListName};";

            if (columnSpecifications != null)
            {
                ret += $"ColumnSpecifications={JsonConvert.SerializeObject(columnSpecifications)};";
            }
            if (items != null) 
            { 
                ret += $"{ConnectionStringKeys.ItemsKey}={JsonConvert.SerializeObject(items)}";
            }

            return ret;
        }
    }
}
