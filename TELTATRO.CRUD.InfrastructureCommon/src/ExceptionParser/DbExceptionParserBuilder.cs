/*
 * Carries the collection returned by AddDbExceptionParser so further registration extensions can
 * chain onto it.
 */
using Microsoft.Extensions.DependencyInjection;

namespace TELTATRO.CRUD.InfrastructureCommon.ExceptionParser
{
    public class DbExceptionParserBuilder
    {
        public DbExceptionParserBuilder(IServiceCollection services)
        {
            Services = services;
        }
        public IServiceCollection Services { get; }
    }
}
