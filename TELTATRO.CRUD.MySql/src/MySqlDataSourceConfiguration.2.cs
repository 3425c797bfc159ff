/*
 * Describes a MySQL data source by its table name and database connection string, packed into a
 * single connection-string-style value, together with the application-relative assembly path and
 * generic type name that identify the provider.
 */
using System;
using System.Data.Common;
using System.IO;
using TELTATRO.CRUD.Core.DataSource;

namespace TELTATRO.CRUD.MySql;

public class MySqlDataSourceConfiguration : IDataSourceConfiguration
{

    public string ConnectionString { get; }

    public string Assembly => Path.Combine(AppContext.BaseDirectory, "TELTATRO.CRUD.MySql.dll");

    public string FullType => "TELTATRO.CRUD.MySql.MySqlDataSource`1";


    public MySqlDataSourceConfiguration(string tableName, string databaseConnectionString)
    {
        // Whitespace-only values are rejected as well as null or empty ones.
        if (string.IsNullOrWhiteSpace(tableName))
            throw new ArgumentNullException("tableName");

        if (string.IsNullOrWhiteSpace(databaseConnectionString))
            throw new ArgumentNullException("databaseConnectionString");


        // Given Users and Server=a;Database=b, the result is
        // TableName=Users;DatabaseConnectionString="Server=a;Database=b", because the builder
        // quotes values containing semicolons and so keeps the inner string intact.
        DbConnectionStringBuilder connectionStringBuilder = new()
        {
            ["TableName"] = tableName,
            ["DatabaseConnectionString"] = databaseConnectionString
        };

        ConnectionString = connectionStringBuilder.ConnectionString;

    }
}
