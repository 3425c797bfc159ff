namespace TELTATRO.CRUD.MySql
{
	/// <summary>
	/// Key names for the table name and database connection string inside a data source
	/// configuration string.
	/// </summary>
	public static class ConnectionStringKeys
	{
		public const string TableNameKey = "TableName";
		public const string DatabaseConnectionStringKey = "DatabaseConnectionString";
	}
}
