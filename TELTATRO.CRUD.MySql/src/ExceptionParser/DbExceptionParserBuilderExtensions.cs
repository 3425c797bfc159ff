/*
 * Registers a MySQL exception parser as a singleton IDbExceptionParser, built once from templates
 * the caller fills through the options callback. A null callback leaves both templates null. The
 * builder is returned so calls can be chained.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.CRUD.Core.ExceptionParser;
using TELTATRO.CRUD.InfrastructureCommon.ExceptionParser;

namespace TELTATRO.CRUD.MySql.ExceptionParser
{
    public static class DbExceptionParserBuilderExtensions
    {
        public static DbExceptionParserBuilder AddMySqlParser(this DbExceptionParserBuilder builder, Action<MySqlErrorMessageTemplates> options)
        {
            var settings = new MySqlErrorMessageTemplates();
            options?.Invoke(settings);

            builder.Services.AddSingleton<IDbExceptionParser>(new MySqlDbExeptionParser(settings));
            return builder;
        }
    }
}
