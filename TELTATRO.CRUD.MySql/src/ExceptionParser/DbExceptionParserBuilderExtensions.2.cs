/*
 * Registers a MySQL exception parser as a singleton in the builder's service collection, using
 * message templates the caller may adjust first.
 */
using System;
using TELTATRO.CRUD.InfrastructureCommon.ExceptionParser;
using Microsoft.Extensions.DependencyInjection;

namespace TELTATRO.CRUD.MySql.ExceptionParser;

public static class DbExceptionParserBuilderExtensions
{
    public static DbExceptionParserBuilder AddMySqlParser(this DbExceptionParserBuilder builder,
        Action<MySqlErrorMessageTemplates> options)
    {
        var errorMessageTemplates = new MySqlErrorMessageTemplates();
        // A null delegate is allowed, in which case the templates are used as constructed.
        options?.Invoke(errorMessageTemplates);
        builder.Services.AddSingleton<Core.ExceptionParser.IDbExceptionParser>(new MySqlDbExeptionParser(errorMessageTemplates));
        return builder;
    }
}
