/*
 * Registers typed HTTP clients for the write and query services from caller-supplied options. Both
 * base URLs are checked before anything is registered, so invalid configuration fails at startup.
 * Both clients share the same timeout, access-key header and handler pipeline, with the logging
 * handler outermost and the token-propagation handler inside it.
 */
using TELTATRO.Common.OtherExtensions;
using TELTATRO.CRUD.Auth;
using TELTATRO.CRUD.UI.DataAccess.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using TELTATRO.Common.Logging;
using TELTATRO.Common.SimpleLogging.Console;
using TELTATRO.CRUD.Auth.Configuration;
using System;

namespace TELTATRO.CRUD.UI.DataAccess.Extensions
{
    public static class ServicesExtensions
    {
        public static IServiceCollection AddCRUDUIDataAccess(this IServiceCollection services, Action<CRUDComponentsOptions> options)
        {
            // Ten seconds is the default timeout, which the caller's delegate may overwrite
            // because it runs afterwards.
            var crudOptions = new CRUDComponentsOptions
            {
                OperationTimeout = TimeSpan.FromSeconds(10)
            };

            options.Invoke(crudOptions);

            // An invalid URL throws ArgumentException here, before any service is added to the
            // collection.
            if (!crudOptions.WriteServiceBaseUrl.IsValidUri())
            {
                throw new ArgumentException("Invalid Url", nameof(crudOptions.WriteServiceBaseUrl));
            }

            if (!crudOptions.QueryServiceBaseUrl.IsValidUri())
            {
                throw new ArgumentException("Invalid Url", nameof(crudOptions.QueryServiceBaseUrl));
            }

            services.AddSingleton(crudOptions);
            // What the handlers need, unless the host registered its own.
            services.AddHttpContextAccessor();
            services.TryAddSingleton<IEventLogger, ConsoleErrorLogger>();
            services.TryAddSingleton<ICRUDAuthConfiguration>(new CRUDAuthConfiguration());

            // The handlers are transient because the HTTP client factory builds a new handler
            // instance for each pipeline it creates.
            services.AddTransient<LoggingDelegatingHandler>();
            services.AddTransient<AccessTokenPropagationDelegatingHandler>();

            services.AddHttpClient<IDataListWrite, DataListWrite>(c =>
            {
                // A trailing slash makes relative request paths append to the base path instead of
                // replacing its last segment.
                c.BaseAddress = crudOptions.WriteServiceBaseUrl.EnsureLastSlash().ToAbsoluteUri();
                c.MaxResponseContentBufferSize = int.MaxValue;
                c.Timeout = crudOptions.OperationTimeout;
                // The accessKey header is added only when the key is not blank, so an empty key
                // sends no header.
                if (!string.IsNullOrWhiteSpace(crudOptions.APIAccessKey)) c.DefaultRequestHeaders.Add("accessKey", crudOptions.APIAccessKey);
            })
            .AddHttpMessageHandler<LoggingDelegatingHandler>()
            .AddHttpMessageHandler<AccessTokenPropagationDelegatingHandler>();

            services.AddHttpClient<IDataListQuery, DataListQuery>(c =>
            {
                c.BaseAddress = crudOptions.QueryServiceBaseUrl.EnsureLastSlash().ToAbsoluteUri();
                c.MaxResponseContentBufferSize = int.MaxValue;
                c.Timeout = crudOptions.OperationTimeout;
                if (!string.IsNullOrWhiteSpace(crudOptions.APIAccessKey)) c.DefaultRequestHeaders.Add("accessKey", crudOptions.APIAccessKey);
            })
            .AddHttpMessageHandler<LoggingDelegatingHandler>()
            .AddHttpMessageHandler<AccessTokenPropagationDelegatingHandler>();

            return services;
        }
    }
}
