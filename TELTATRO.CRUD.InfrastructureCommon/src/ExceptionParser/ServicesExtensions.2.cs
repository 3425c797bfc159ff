/*
 * Registers the parser provider as a singleton and returns a builder over the same collection for
 * chaining further registrations.
 */
using TELTATRO.CRUD.Core.ExceptionParser;
using Microsoft.Extensions.DependencyInjection;

namespace TELTATRO.CRUD.InfrastructureCommon.ExceptionParser;

public static class ServicesExtensions
{
    public static DbExceptionParserBuilder AddDbExceptionParser(this IServiceCollection services)
    {
        services.AddSingleton<IDbExceptionParserProvider, DbExceptionParserProvider>();
        return new DbExceptionParserBuilder(services);
    }
}
