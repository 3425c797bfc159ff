/*
 * Registers a SQL Server exception parser on a DbExceptionParserBuilder. The parser's message
 * templates are set through an optional callback, and the builder is returned so calls can chain.
 */
using TELTATRO.CRUD.Core.ExceptionParser;
using TELTATRO.CRUD.InfrastructureCommon.ExceptionParser;
using Microsoft.Extensions.DependencyInjection;

namespace TELTATRO.CRUD.SQL.ExceptionParser;

public static class DbExceptionParserBuilderExtensions
{
    public static DbExceptionParserBuilder AddSqlParser(
        this DbExceptionParserBuilder builder,
        Action<SqlServerErrorMessageTemplates>? options)
    {
        var settings = new SqlServerErrorMessageTemplates();
        // A null callback leaves both templates null.
        options?.Invoke(settings);
        
        builder.Services
            .AddSingleton<IDbExceptionParser>(new SqlServerDbExceptionParser(settings));
        return builder;
    }
}
