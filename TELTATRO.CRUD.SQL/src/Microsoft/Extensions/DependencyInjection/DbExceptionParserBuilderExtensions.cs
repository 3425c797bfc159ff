/*
 * Registers a SQL Server exception parser as the singleton IDbExceptionParser. Its message
 * templates are filled by the optional callback, and a null callback leaves both templates unset.
 */
using System;
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.SQL;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class DbExceptionParserBuilderExtensions
    {
        public static DbExceptionParserBuilder AddSqlParser(this DbExceptionParserBuilder builder,
            Action<SqlServerErrorMessageTemplates>? options)
        {
            var templates = new SqlServerErrorMessageTemplates();
            options?.Invoke(templates);

            builder.Services.AddSingleton<IDbExceptionParser>(new SqlServerDbExceptionParser(templates));
            // The same builder is returned so that registrations can be chained.
            return builder;
        }
    }
}
