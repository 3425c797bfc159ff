/*
 * Wires typed HTTP clients for IDataListWrite and IDataListQuery into a dependency-injection
 * container in three variants that differ only in the handlers put on each client: a
 * client-credentials token handler, logging alone, or an API key handler. Every variant binds
 * CRUDDataAccessConfiguration from the configuration section of that name, and each client's
 * configure delegate reads a fresh snapshot of it to set base address, buffer size and timeout.
 * Handlers are registered as transient services before the clients name them with
 * AddHttpMessageHandler. The ConfigurationManager overloads only read auth settings or the API key
 * from configuration and then call the other overloads.
 */
using System.Net.Http.Headers;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.CRUD.DataAccess.MAUI.Configuration;
using TELTATRO.CRUD.UI.DataAccess.Infrastructure;
using TELTATRO.IdentityClient.Basic.AccessToken.DelegatingHandlers;
using TELTATRO.IdentityClient.Basic.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using TELTATRO.Common.Logging;
using TELTATRO.Common.SimpleLogging.Console;
using TELTATRO.CRUD.Auth.Configuration;
using Microsoft.Extensions.Options;

namespace TELTATRO.CRUD.DataAccess.MAUI.Extensions;

public static class StartupServicesExtensions
{
    /// <summary>What LoggingDelegatingHandler needs, unless the host registered its own.</summary>
    private static void AddLoggingHandlerDependencies(IServiceCollection services)
    {
        services.TryAddSingleton<IEventLogger, ConsoleErrorLogger>();
        // The CRUDAuthConfiguration instance is created once, when this runs, and the same object
        // is returned for every resolution.
        services.TryAddSingleton<ICRUDAuthConfiguration>(new CRUDAuthConfiguration());
    }

    public static void AddCRUDDataAccessWithClientCredentialsTokenHandlers(this IServiceCollection services, IBasicAuthConfiguration basicAuthConfiguration)
    {
        // Binds the section whose key is the class name, so the settings must sit under
        // "CRUDDataAccessConfiguration" in configuration.
        services.AddOptions<CRUDDataAccessConfiguration>().BindConfiguration(nameof(CRUDDataAccessConfiguration));
        // Lets consumers take CRUDDataAccessConfiguration itself as a dependency; each scope gets
        // the snapshot value current when that scope first asks for it.
        services.AddScoped(sp => sp.GetRequiredService<IOptionsSnapshot<CRUDDataAccessConfiguration>>().Value);
        
        // Any registration of IBasicAuthConfiguration already in the collection, of any lifetime,
        // wins over the argument, so calling this twice registers the instance only once; the
        // argument is still used below for the debug check.
        if (!services.Any(x => x.ServiceType == typeof(IBasicAuthConfiguration)))
        {
            services.AddSingleton(basicAuthConfiguration);
        }
        
        // Handlers added first are outermost, so logging wraps the token handler on both clients
        // that get both.
        services.AddTransient<LoggingDelegatingHandler>();
        AddLoggingHandlerDependencies(services);
        services.AddTransient<ClientCredentialsTokenDelegatingHandler>();
        
        services.AddHttpClient<IDataListWrite, DataListWrite>((serviceProvider, c) =>
        {
            // IOptionsSnapshot is a scoped service, so it is read through a short-lived scope
            // rather than the root provider; the scope is disposed as soon as the delegate
            // returns.
            using var scope = serviceProvider.CreateScope();
            var configuration = scope.ServiceProvider.GetRequiredService<IOptionsSnapshot<CRUDDataAccessConfiguration>>()
                .Value;
            c.BaseAddress = configuration.WriteServiceBaseURL.EnsureLastSlash().ToAbsoluteUri();
            // int.MaxValue is the largest buffer size the property accepts.
            c.MaxResponseContentBufferSize = int.MaxValue;
            // An unset OperationTimeout binds to TimeSpan.Zero, the default, and falls back to
            // five minutes; "00:00:30" gives thirty seconds. HttpClient rejects any other value
            // that is not positive or infinite when Timeout is set.
            c.Timeout = configuration.OperationTimeout == default
                ? TimeSpan.FromMinutes(5)
                : configuration.OperationTimeout;
        })
        .AddHttpMessageHandler<LoggingDelegatingHandler>()
        .AddHttpMessageHandler<ClientCredentialsTokenDelegatingHandler>();

        // Both conditions must hold, with the authority compared by exact, case-sensitive string
        // equality; only then does the query client get no handlers at all, while the write client
        // above keeps logging and the token handler.
        if (basicAuthConfiguration.IsDebugMode && basicAuthConfiguration.Authority == "https://anonymous-testing")
        {
            //FOR DEBUGGING PURPOSES ONLY
            services.AddHttpClient<IDataListQuery, DataListQuery>((serviceProvider, c) =>
            {
                using var scope = serviceProvider.CreateScope();
                var configuration = scope.ServiceProvider.GetRequiredService<IOptionsSnapshot<CRUDDataAccessConfiguration>>()
                    .Value;
                c.BaseAddress = configuration.QueryServiceBaseURL.EnsureLastSlash().ToAbsoluteUri();
                c.MaxResponseContentBufferSize = int.MaxValue;
                c.Timeout = configuration.OperationTimeout == default
                    ? TimeSpan.FromMinutes(5)
                    : configuration.OperationTimeout;
            });
        }
        else
        {
            // In every other case the query client gets the same handler pipeline as the write
            // client.
            services.AddHttpClient<IDataListQuery, DataListQuery>((serviceProvider, c) =>
                {
                    using var scope = serviceProvider.CreateScope();
                    var configuration = scope.ServiceProvider
                        .GetRequiredService<IOptionsSnapshot<CRUDDataAccessConfiguration>>()
                        .Value;
                    c.BaseAddress = configuration.QueryServiceBaseURL.EnsureLastSlash().ToAbsoluteUri();
                    c.MaxResponseContentBufferSize = int.MaxValue;
                    c.Timeout = configuration.OperationTimeout == default
                        ? TimeSpan.FromMinutes(5)
                        : configuration.OperationTimeout;
                })
                .AddHttpMessageHandler<LoggingDelegatingHandler>()
                .AddHttpMessageHandler<ClientCredentialsTokenDelegatingHandler>();
        }
    }
    
    /// <summary>
    /// Same registrations as the client-credentials variant except that no token handler is
    /// registered or attached, so both clients carry only the logging handler.
    /// </summary>
    public static void AddCRUDDataAccessWithHybridTokenHandlers(this IServiceCollection services, IBasicAuthConfiguration basicAuthConfiguration)
    {
        services.AddOptions<CRUDDataAccessConfiguration>().BindConfiguration(nameof(CRUDDataAccessConfiguration));
        services.AddScoped(sp => sp.GetRequiredService<IOptionsSnapshot<CRUDDataAccessConfiguration>>().Value);
        
        if (!services.Any(x => x.ServiceType == typeof(IBasicAuthConfiguration)))
        {
            services.AddSingleton(basicAuthConfiguration);
        }
        
        services.AddTransient<LoggingDelegatingHandler>();
        AddLoggingHandlerDependencies(services);
        
        
        // The base address, buffer and timeout rules match the other variants; only the handler
        // list differs.
        services.AddHttpClient<IDataListWrite, DataListWrite>((serviceProvider, c) =>
            {
                using var scope = serviceProvider.CreateScope();
                var configuration = scope.ServiceProvider
                    .GetRequiredService<IOptionsSnapshot<CRUDDataAccessConfiguration>>()
                    .Value;
                c.BaseAddress = configuration.WriteServiceBaseURL.EnsureLastSlash().ToAbsoluteUri();
                c.MaxResponseContentBufferSize = int.MaxValue;
                c.Timeout = configuration.OperationTimeout == default
                    ? TimeSpan.FromMinutes(5)
                    : configuration.OperationTimeout;
            })
            .AddHttpMessageHandler<LoggingDelegatingHandler>();
        
        services.AddHttpClient<IDataListQuery, DataListQuery>((serviceProvider, c) =>
            {
                using var scope = serviceProvider.CreateScope();
                var configuration = scope.ServiceProvider
                    .GetRequiredService<IOptionsSnapshot<CRUDDataAccessConfiguration>>()
                    .Value;
                c.BaseAddress = configuration.QueryServiceBaseURL.EnsureLastSlash().ToAbsoluteUri();
                c.MaxResponseContentBufferSize = int.MaxValue;
                c.Timeout = configuration.OperationTimeout == default
                    ? TimeSpan.FromMinutes(5)
                    : configuration.OperationTimeout;
            })
            .AddHttpMessageHandler<LoggingDelegatingHandler>();
    }
    
    public static void AddCRUDDataAccessWithHybridTokenHandlers(this IServiceCollection serviceCollection, ConfigurationManager configurationManager)
    {
        // The top-level key is compared with exact case, so a section named "authconfiguration" is
        // not matched here and the required "BasicAuthConfiguration" section is used instead;
        // GetRequiredSection throws InvalidOperationException when that section is missing too.
        var basicAuthConfiguration = configurationManager.GetChildren().Any(item => item.Key == "AuthConfiguration")
            ? configurationManager.GetSection("AuthConfiguration").Get<BasicAuthConfiguration>()
            : configurationManager.GetRequiredSection("BasicAuthConfiguration").Get<BasicAuthConfiguration>();
        
        // The bound settings are handed to the object overload, which decides whether to register
        // them.
        serviceCollection.AddCRUDDataAccessWithHybridTokenHandlers(basicAuthConfiguration);
    }

    /// <summary>
    /// Registers services to the given service collection to make use of the queries and
    /// controllers found in the CRUD API. It also adds the API key
    /// necessary for authenticating to the API.
    /// </summary>
    public static void AddCRUDDataAccessWithAPIKeyOnly(this IServiceCollection services, string apiKey)
    {
        // Unlike the token variants, no IBasicAuthConfiguration is registered or needed here.
        services.AddOptions<CRUDDataAccessConfiguration>().BindConfiguration(nameof(CRUDDataAccessConfiguration));
        services.AddScoped(sp => sp.GetRequiredService<IOptionsSnapshot<CRUDDataAccessConfiguration>>().Value);

        services.AddTransient<LoggingDelegatingHandler>();
        AddLoggingHandlerDependencies(services);
        // The factory captures the key given at registration, so every new handler instance sends
        // the same value even if configuration later changes.
        services.AddTransient<APIKeyDelegatingHandler>(_ => new APIKeyDelegatingHandler(apiKey));

        // On both clients logging is outermost and the API key handler sits inside it.
        services.AddHttpClient<IDataListWrite, DataListWrite>((serviceProvider, c) =>
            {
                using var scope = serviceProvider.CreateScope();
                var configuration = scope.ServiceProvider
                    .GetRequiredService<IOptionsSnapshot<CRUDDataAccessConfiguration>>()
                    .Value;
                c.BaseAddress = configuration.WriteServiceBaseURL.EnsureLastSlash().ToAbsoluteUri();
                c.MaxResponseContentBufferSize = int.MaxValue;
                c.Timeout = configuration.OperationTimeout == default
                    ? TimeSpan.FromMinutes(5)
                    : configuration.OperationTimeout;
            })
            .AddHttpMessageHandler<LoggingDelegatingHandler>()
            .AddHttpMessageHandler<APIKeyDelegatingHandler>();

        services.AddHttpClient<IDataListQuery, DataListQuery>((serviceProvider, c) =>
            {
                using var scope = serviceProvider.CreateScope();
                var configuration = scope.ServiceProvider
                    .GetRequiredService<IOptionsSnapshot<CRUDDataAccessConfiguration>>()
                    .Value;
                c.BaseAddress = configuration.QueryServiceBaseURL.EnsureLastSlash().ToAbsoluteUri();
                c.MaxResponseContentBufferSize = int.MaxValue;
                c.Timeout = configuration.OperationTimeout == default
                    ? TimeSpan.FromMinutes(5)
                    : configuration.OperationTimeout;
            })
            .AddHttpMessageHandler<LoggingDelegatingHandler>()
            .AddHttpMessageHandler<APIKeyDelegatingHandler>();
    }

    /// <summary>
    /// Registers services to the given service collection to make use of the queries and
    /// controllers found in the CRUD API. It also adds the API key
    /// necessary for authenticating to the API. API Key is read from the provided configuration manager.
    /// </summary>
    /// <exception cref="InvalidOperationException"></exception>
    public static void AddCRUDDataAccessWithAPIKeyOnly(
        this IServiceCollection serviceCollection,
        ConfigurationManager configurationManager)
    {
        // The key is read eagerly below at registration time, while the URLs and timeout are read
        // again from snapshots whenever a client is created.
        serviceCollection.AddOptions<CRUDDataAccessConfiguration>().BindConfiguration(nameof(CRUDDataAccessConfiguration));
        serviceCollection.AddScoped(sp => sp.GetRequiredService<IOptionsSnapshot<CRUDDataAccessConfiguration>>().Value);
        
        // Get returns null when the section is absent or has no values, which is turned into an
        // InvalidOperationException at startup rather than a failure on the first request.
        var config = configurationManager.GetSection("CRUDDataAccessConfiguration")
                         .Get<CRUDDataAccessConfiguration>()
                     ?? throw new InvalidOperationException("CRUDDataAccessConfiguration is missing");

        // An empty or whitespace-only key counts as missing; the null-forgiving operator is only
        // for the compiler, since the check has already excluded null.
        var apiKey = !string.IsNullOrWhiteSpace(config.APIKey)
            ? config.APIKey!
            : throw new InvalidOperationException("APIKey configuration is missing");
        
        // The string overload repeats the options binding and scoped registration for the same
        // section, so both bindings read the same values.
        serviceCollection.AddCRUDDataAccessWithAPIKeyOnly(apiKey);
    }
}
