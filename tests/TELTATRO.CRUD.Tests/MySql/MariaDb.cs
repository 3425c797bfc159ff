/*
 * Gives the tests a console error logger and the database that CRUD_MYSQL_CONNECTION names, and
 * throws when that variable is unset. Execute opens a fresh connection on each call and runs one
 * batch of SQL without reading any results.
 */
using MySqlConnector;
using TELTATRO.Common.Logging;
using TELTATRO.Common.SimpleLogging.Console;

namespace TELTATRO.CRUD.Tests.MySql;

/// <summary>The test database that run-tests.sh prepares; CRUD_MYSQL_CONNECTION points at it.</summary>
public static class MariaDb
{
    public static string ConnectionString => Environment.GetEnvironmentVariable("CRUD_MYSQL_CONNECTION")
        ?? throw new InvalidOperationException("CRUD_MYSQL_CONNECTION is not set: run the tests with run-tests.sh");

    public static readonly IErrorLogger Logger = new ConsoleErrorLogger();

    public static void Execute(string sql)
    {
        using var connection = new MySqlConnection(ConnectionString);
        connection.Open();
        using var command = new MySqlCommand(sql, connection);
        command.ExecuteNonQuery();
    }
}
