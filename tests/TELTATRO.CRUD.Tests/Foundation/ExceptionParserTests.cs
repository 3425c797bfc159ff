/*
 * Checks the exception-parser pieces. AddDbExceptionParser registers an IDbExceptionParserProvider
 * that picks a parser by DataProviderType, and the DbExceptionParser helpers turn a unique index
 * name into a readable message. IndexNameParser treats the exception message as the index name and
 * supplies two message formats, one for a single field and one for several fields.
 */
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.ExceptionParser;
using TELTATRO.CRUD.InfrastructureCommon.ExceptionParser;
using Xunit;

namespace TELTATRO.CRUD.Tests.Foundation;

public class ExceptionParserTests
{
    /// <summary>An engine parser whose errors carry the index name as their message.</summary>
    private sealed class IndexNameParser : DbExceptionParser
    {
        public override DataProviderType Provider => DataProviderType.InMemory;
        public override string? Parse(Exception e) => ParseUniquenessError(e.Message, "{0} must be unique", "{0} must be unique together");
        /// <summary>
        /// The text 'duplicate' is the message the test expects when the index name cannot be
        /// parsed.
        /// </summary>
        public override void ParseAndRaise(Exception ex) => RaiseUniqueKeyViolation(ex, "duplicate", ex.Message, "{0} must be unique", "{0} must be unique together");
    }

    [Fact]
    public void The_provider_picks_the_registered_parser_and_falls_back_to_rethrowing()
    {
        var services = new ServiceCollection();
        // The parser is added as a further IDbExceptionParser registration after
        // AddDbExceptionParser, and the provider finds it by its Provider value.
        services.AddDbExceptionParser().Services.AddSingleton<IDbExceptionParser, IndexNameParser>();
        var provider = services.BuildServiceProvider().GetRequiredService<IDbExceptionParserProvider>();

        Assert.IsType<IndexNameParser>(provider.GetExceptionParser(DataProviderType.InMemory));
        // No parser is registered for MySql, so the provider falls back to NullDbExceptionParser.
        // Both of its methods rethrow the very same exception object.
        var fallback = Assert.IsType<NullDbExceptionParser>(provider.GetExceptionParser(DataProviderType.MySql));
        var error = new InvalidOperationException("boom");
        Assert.Same(error, Assert.Throws<InvalidOperationException>(() => fallback.Parse(error)));
        Assert.Same(error, Assert.Throws<InvalidOperationException>(() => fallback.ParseAndRaise(error)));
    }

    [Fact]
    public void A_unique_index_violation_names_its_fields()
    {
        var parser = new IndexNameParser();
        // The index name is read as UX_<table>_<fields>. One field gives 'Email address', two
        // fields give a comma-joined list with the 'together' format, and a name without that
        // shape, such as PRIMARY, gives null.
        Assert.Equal("Email address must be unique", parser.Parse(new Exception("UX_Users_EmailAddress")));
        Assert.Equal("First name, Last name must be unique together", parser.Parse(new Exception("UX_Users_FirstName_LastName")));
        Assert.Null(parser.Parse(new Exception("PRIMARY")));

        // A parsed violation carries its field names and no inner exception, while an unparsed one
        // carries the fallback message and wraps the original exception.
        var violation = Assert.Throws<UniqueKeyViolationException>(() => parser.ParseAndRaise(new Exception("UX_Users_EmailAddress")));
        Assert.Equal("Email address must be unique", violation.Message);
        Assert.Equal(new[] { "EmailAddress" }, violation.Fields);
        Assert.Null(violation.InnerException);

        var original = new Exception("PRIMARY");
        var unparsed = Assert.Throws<UniqueKeyViolationException>(() => parser.ParseAndRaise(original));
        Assert.Equal(("duplicate", original), (unparsed.Message, unparsed.InnerException));
    }
}
