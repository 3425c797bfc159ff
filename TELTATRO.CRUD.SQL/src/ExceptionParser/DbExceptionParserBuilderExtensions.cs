/*
 * Registers a SQL Server exception parser built from message templates that the caller fills in; a
 * null options delegate leaves both templates null, and one parser instance serves every
 * resolution.
 */
using TELTATRO.CRUD.Core.ExceptionParser;
using TELTATRO.CRUD.InfrastructureCommon.ExceptionParser;
using Microsoft.Extensions.DependencyInjection;

namespace TELTATRO.CRUD.SQL.ExceptionParser;

public static class DbExceptionParserBuilderExtensions
{
    public static DbExceptionParserBuilder AddSqlParser(this DbExceptionParserBuilder builder, Action<SqlServerErrorMessageTemplates> options)
    {
        var config = new SqlServerErrorMessageTemplates();
        options?.Invoke(config);

        builder.Services.AddSingleton<IDbExceptionParser>(new SqlServerDbExceptionParser(config));
        return builder;
    }
}
