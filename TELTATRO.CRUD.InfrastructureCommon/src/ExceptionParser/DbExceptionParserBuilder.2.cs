/*
 * Carries the service collection returned by AddDbExceptionParser so further registrations can be
 * chained onto it.
 */
using Microsoft.Extensions.DependencyInjection;

namespace TELTATRO.CRUD.InfrastructureCommon.ExceptionParser;

public class DbExceptionParserBuilder
{
    public DbExceptionParserBuilder(IServiceCollection services)
    {
        Services = services;
    }

    public IServiceCollection Services { get; }
}
