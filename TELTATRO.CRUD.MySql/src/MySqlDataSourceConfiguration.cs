/*
 * Packs a table name and a MySQL connection string into one combined connection string for a data
 * source, and gives the assembly file and generic type name used to load that source. The
 * constructor rejects blank inputs before building the string.
 */
using System;
using System.Data.Common;
using System.IO;

namespace TELTATRO.CRUD.MySql
{
	public class MySqlDataSourceConfiguration : Core.DataSource.IDataSourceConfiguration
	{
		public string ConnectionString { get; }
		public string Assembly => Path.Combine(AppContext.BaseDirectory, "TELTATRO.CRUD.MySql.dll");
		public string FullType => "TELTATRO.CRUD.MySql.MySqlDataSource`1";
		public MySqlDataSourceConfiguration(string tableName, string databaseConnectionString)
		{
			if (string.IsNullOrWhiteSpace(tableName))
			{
				throw new ArgumentNullException(nameof(tableName));
			}

			if (string.IsNullOrWhiteSpace(databaseConnectionString))
			{
				throw new ArgumentNullException(nameof(databaseConnectionString));
			}

			// DbConnectionStringBuilder quotes values as needed, so the semicolons inside the
			// database connection string stay part of one value instead of splitting into separate
			// keys.
			var connectionStringBuilder = new DbConnectionStringBuilder();
			connectionStringBuilder[ConnectionStringKeys.TableNameKey] = tableName;
			connectionStringBuilder[ConnectionStringKeys.DatabaseConnectionStringKey] = databaseConnectionString;
			ConnectionString = connectionStringBuilder.ConnectionString;
		}
	}
}
