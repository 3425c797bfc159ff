/*
 * Tests the SQL Server exception parser that dependency injection builds with two message
 * templates. SqlError fakes a SqlException that holds one error with a chosen number and message.
 * Parse returns a friendly text only for unique-key errors whose fields it can name. ParseAndRaise
 * throws UniqueKeyViolationException for duplicate keys, including a SqlException found as an
 * inner exception, and rethrows other errors unchanged.
 */
using System.Reflection;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.ExceptionParser;
using TELTATRO.CRUD.InfrastructureCommon.ExceptionParser;
using TELTATRO.CRUD.SQL.ExceptionParser;
using Xunit;

namespace TELTATRO.CRUD.Tests.SqlServer;

public class SqlServerExceptionParserTests
{
    /// <summary>SqlException has no public constructor: one error, built through the client's internals.</summary>
    private static SqlException SqlError(int number, string message)
    {
        const BindingFlags internals = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        // Only the number and the message vary between tests; the other fields of the error are
        // fixed.
        var error = Activator.CreateInstance(typeof(SqlError), internals, null, new object?[] { number, (byte)1, (byte)14, "db", message, "", 1, null }, null);
        var errors = (SqlErrorCollection)Activator.CreateInstance(typeof(SqlErrorCollection), nonPublic: true)!;
        typeof(SqlErrorCollection).GetMethod("Add", internals)!.Invoke(errors, new[] { error });
        return (SqlException)typeof(SqlException).GetMethod("CreateException", internals, new[] { typeof(SqlErrorCollection), typeof(string) })!.Invoke(null, new object[] { errors, "16.0" })!;
    }

    private static IDbExceptionParser Parser()
    {
        var services = new ServiceCollection();
        services.AddDbExceptionParser().AddSqlParser(t =>
        {
            t.UniqueErrorTemplate = "{0} must be unique";
            t.CombinationUniqueErrorTemplate = "{0} must be unique together";
        });
        return services.BuildServiceProvider().GetRequiredService<IDbExceptionParserProvider>().GetExceptionParser(DataProviderType.SqlServer);
    }

    [Fact]
    public void A_duplicate_key_names_the_unique_fields()
    {
        var parser = Assert.IsType<SqlServerDbExceptionParser>(Parser());
        // 2601 comes from a unique index and 2627 from a unique constraint. The field names are
        // taken from the index name after its prefix and table, so IX_Users_Email gives Email.
        var index = SqlError(2601, "Cannot insert duplicate key row in object 'dbo.Users' with unique index 'IX_Users_Email'. The duplicate key value is (ann@x.org).");
        var constraint = SqlError(2627, "Violation of UNIQUE KEY constraint 'UQ_Users_FirstName_LastName'. Cannot insert duplicate key in object 'dbo.Users'. The duplicate key value is (Ann, Lee).");

        Assert.Equal("Email must be unique", parser.Parse(index));
        // Two fields select the combination template, and FirstName and LastName are split into
        // the words First name and Last name.
        Assert.Equal("First name, Last name must be unique together", parser.Parse(constraint));

        // The data source wraps the SqlException it meets.
        var violation = Assert.Throws<UniqueKeyViolationException>(() => parser.ParseAndRaise(new Exception("Error! ...", index)));
        // The exception keeps the index name as well as the parsed fields.
        Assert.Equal(("Email must be unique", "IX_Users_Email"), (violation.Message, violation.IndexName));
        Assert.Equal(new[] { "Email" }, violation.Fields);
    }

    [Fact]
    public void Other_errors_are_not_parsed_and_are_rethrown()
    {
        var parser = Parser();
        var foreignKey = SqlError(547, "The INSERT statement conflicted with the FOREIGN KEY constraint 'FK_Orders_Users'.");
        // 547 is a foreign-key conflict, not a unique error: Parse returns null and ParseAndRaise
        // throws the very same exception object.
        Assert.Null(parser.Parse(foreignKey));
        Assert.Same(foreignKey, Assert.Throws<SqlException>(() => parser.ParseAndRaise(foreignKey)));

        // A duplicate primary key names no fields: the server's message is kept.
        var primaryKey = SqlError(2627, "Violation of PRIMARY KEY constraint 'PK_Users'. Cannot insert duplicate key in object 'dbo.Users'.");
        Assert.Null(parser.Parse(primaryKey));
        var violation = Assert.Throws<UniqueKeyViolationException>(() => parser.ParseAndRaise(primaryKey));
        // The raised exception keeps the original as its inner exception.
        Assert.Equal((primaryKey.Message, (Exception)primaryKey), (violation.Message, violation.InnerException));
    }
}
