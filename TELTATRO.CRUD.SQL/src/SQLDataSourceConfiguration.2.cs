/*
 * Packs a table name and a database connection string into one connection string. It also names
 * TELTATRO.CRUD.SQL.dll in the application base directory and a generic type with one type
 * parameter.
 */
using TELTATRO.CRUD.Core.DataSource;
using System;
using System.Reflection;
using System.Data.Common;

namespace TELTATRO.CRUD.SQL;

public class SQLDataSourceConfiguration : IDataSourceConfiguration
{
	public string ConnectionString { get; }

	public string Assembly => Path.Combine(AppContext.BaseDirectory, "TELTATRO.CRUD.SQL.dll");

	public string FullType => $"TELTATRO.CRUD.SQL.SQLDataSource`1";

	public SQLDataSourceConfiguration(
		string tableName,
		string databaseConnectionString
	)
	{
		// Empty or whitespace values throw ArgumentNullException the same as null.
		if (string.IsNullOrWhiteSpace(tableName))
			throw new ArgumentNullException(nameof(tableName));

		if (string.IsNullOrWhiteSpace(databaseConnectionString))
			throw new ArgumentNullException(nameof(databaseConnectionString));

		// The builder quotes values when needed, so a database connection string containing ';' or
		// '=' stays one value under its key.
		var connectionStringBuilder = new DbConnectionStringBuilder()
		{
			{ ConnectionStringKeys.TableNameKey, tableName },
			{ ConnectionStringKeys.DatabaseConnectionStringKey, databaseConnectionString }
		};

		ConnectionString = connectionStringBuilder.ConnectionString;
	}
}
