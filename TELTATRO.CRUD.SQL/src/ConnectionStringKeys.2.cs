/*
 * Keys SQLDataSourceConfiguration uses to pack the table name and database connection string.
 */
namespace TELTATRO.CRUD.SQL;

public static class ConnectionStringKeys
{
	public const string TableNameKey = "TableName";
	public const string DatabaseConnectionStringKey = "DatabaseConnectionString";
}
