/*
 * Packs a table name and a database connection string into one composite connection string, and
 * names the assembly file and generic type that are meant to read it back.
 */
using TELTATRO.CRUD.Core.DataSource;
using System.Data.Common;

namespace TELTATRO.CRUD.SQL;

/// <summary>
/// Represents the configuration required to access a data source that uses SQL
/// to access data. 
/// 
/// o	"TableName"                 (string)
/// o	"DatabaseConnectionString"  (string)
/// </summary>
public class SQLDataSourceConfiguration : IDataSourceConfiguration
{
    public string ConnectionString { get; }

    public string Assembly => Path.Combine(AppContext.BaseDirectory, "TELTATRO.CRUD.SQL.dll");

    /// <summary>
    /// The backtick-1 suffix is the CLR name of a generic type definition with one type parameter.
    /// </summary>
    public string FullType => "TELTATRO.CRUD.SQL.SQLDataSource`1";

    public SQLDataSourceConfiguration(string tableName, string databaseConnectionString)
    {
        if (string.IsNullOrWhiteSpace(tableName))
        {
            throw new ArgumentNullException(nameof(tableName));
        }
        if (string.IsNullOrWhiteSpace(databaseConnectionString))
        {
            throw new ArgumentNullException(nameof(databaseConnectionString));
        }

        // The builder quotes any value that holds semicolons, so the nested connection string
        // stays one value, e.g. DatabaseConnectionString="Server=x;Database=y".
        var builder = new DbConnectionStringBuilder();
        builder[ConnectionStringKeys.TableNameKey] = tableName;
        builder[ConnectionStringKeys.DatabaseConnectionStringKey] = databaseConnectionString;
        ConnectionString = builder.ConnectionString;
    }
}
