/*
 * Key names shared by the code that writes the composite connection string and the code that reads
 * it.
 */
namespace TELTATRO.CRUD.SQL;

public static class ConnectionStringKeys
{
    public const string TableNameKey = "TableName";
    public const string DatabaseConnectionStringKey = "DatabaseConnectionString";
}
