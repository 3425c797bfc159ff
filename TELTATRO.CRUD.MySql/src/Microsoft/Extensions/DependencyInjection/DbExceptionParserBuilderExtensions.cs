/*
 * Registers a MySQL exception parser, built from error message templates the caller may adjust, as
 * a singleton IDbExceptionParser in the builder's service collection.
 */
using System;
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.MySql.ExceptionParser;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class DbExceptionParserBuilderExtensions
    {
        public static DbExceptionParserBuilder AddMySqlParser(this DbExceptionParserBuilder builder,
            Action<MySqlErrorMessageTemplates> options)
        {
            var resourceTemplates = new MySqlErrorMessageTemplates();
            // A null options delegate leaves the default templates unchanged.
            if (options != null)
                options(resourceTemplates);

            builder.Services.AddSingleton<IDbExceptionParser>(new MySqlDbExeptionParser(resourceTemplates));
            return builder;
        }
    }
}
