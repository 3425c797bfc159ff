/*
 * Checks that SQLDataSourceConfiguration packs a table name and a connection string into one value
 * in connection-string format, and that SQLDataSource reads them back and splits the schema from
 * the table. Source exposes the names the data source read, and Raw supplies a configuration
 * string that has no table name.
 */
using System.Data.Common;
using System.Reflection;
using TELTATRO.CRUD.Core.DataSource;
using TELTATRO.CRUD.SQL;
using Xunit;

namespace TELTATRO.CRUD.Tests.SqlServer;

public class SqlDataSourceConfigurationTests
{
    private const string Database = "Server=db;Database=crud;User Id=app;Password=secret";

    /// <summary>Shows the schema and table that the constructor read from the configuration.</summary>
    private sealed class Source(IDataSourceConfiguration configuration) : SQLDataSource<Guid>(configuration, null!)
    {
        /// <summary>
        /// Exposes the protected fields that the base constructor sets.
        /// </summary>
        public (string Schema, string Table) Names => (_schemaName, _tableName);
    }

    private sealed record Raw(string ConnectionString) : IDataSourceConfiguration
    {
        public string Assembly => "";
        public string FullType => "";
    }

    [Fact]
    public void The_configuration_carries_table_and_connection_to_the_data_source()
    {
        var configuration = new SQLDataSourceConfiguration("sales.Orders", Database);
        var packed = new DbConnectionStringBuilder { ConnectionString = configuration.ConnectionString };
        // The two values sit under the keys TableName and DatabaseConnectionString. Assembly and
        // FullType resolve to the open generic SQLDataSource<>.
        Assert.Equal(("sales.Orders", Database), (packed["TableName"], packed["DatabaseConnectionString"]));
        Assert.Equal(typeof(SQLDataSource<>), Assembly.LoadFrom(configuration.Assembly).GetType(configuration.FullType));

        var source = new Source(configuration);
        Assert.Equal(("sales", "Orders"), source.Names);
        Assert.Equal(Database, source.ToString());
        // Without a schema prefix, the schema defaults to dbo.
        Assert.Equal(("dbo", "Orders"), new Source(new SQLDataSourceConfiguration("Orders", Database)).Names);
    }

    [Fact]
    public void Blank_names_and_connection_strings_are_refused()
    {
        Assert.Throws<ArgumentNullException>(() => new SQLDataSourceConfiguration(" ", Database));
        Assert.Throws<ArgumentNullException>(() => new SQLDataSourceConfiguration("Orders", ""));
        var missing = Assert.Throws<Exception>(() => new Source(new Raw($"DatabaseConnectionString=\"{Database}\"")));
        Assert.StartsWith("Table name must be included", missing.Message);
    }
}
