/*
 * Registers one shared exception-parser provider in a service collection. It returns a builder
 * that holds that same collection, so further registrations can chain from it. The provider hands
 * out an IDbExceptionParser for each DataProviderType.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Microsoft.Extensions.DependencyInjection
{
    public class DbExceptionParserBuilder
    {
        public DbExceptionParserBuilder(IServiceCollection services)
        {
            Services = services;
        }

        public IServiceCollection Services { get; }
    }
    
    public static class ServicesExtensions
    {
        public static DbExceptionParserBuilder AddDbExceptionParser(this IServiceCollection services)
        {
            // Registered as a singleton, so every resolution of IDbExceptionParserProvider in a
            // container yields the same instance.
            services.AddSingleton<TELTATRO.CRUD.Core.IDbExceptionParserProvider, TELTATRO.CRUD.Core.DbExceptionParserProvider>();

            return new DbExceptionParserBuilder(services);
        }
    }
}

namespace TELTATRO.CRUD.Core
{
    public interface IDbExceptionParser
    {
        DataProviderType Provider { get; }
        string? Parse(Exception e);
        void ParseAndRaise(Exception ex);
    }

    public interface IDbExceptionParserProvider
    {
        IDbExceptionParser GetExceptionParser(DataProviderType type);
    }
}
