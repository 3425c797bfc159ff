/*
 * Registers the data-list query and write services, each backed by its own named HttpClient
 * pointing at a base URL from the CRUDBlick options section. The factories are transient and read
 * the options on every resolution, so each resolved service gets a freshly created client with its
 * base address and the optional API key header. TryAdd registrations leave any earlier
 * registration of the same service in place, so a host can register its own logger or
 * implementations before calling this.
 */
using TELTATRO.Common.OtherExtensions;
using TELTATRO.CRUD.DataAccess;
using TELTATRO.CRUD.DataAccess.MAUI;
using TELTATRO.CRUD.UI.Components.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Hosting;

namespace TELTATRO.CRUD.UI.Components.Extensions;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Header that carries the API key on every request from both clients; the CRUD service reads
    /// it under this name.
    /// </summary>
    private const string APIKeyHeaderName = "accessKey";
    /// <summary>
    /// Separate client names let the query and write clients be configured independently in the
    /// client factory.
    /// </summary>
    private const string QueryHttpClientName = "CRUDBlick.DataListQuery";
    private const string WriteHttpClientName = "CRUDBlick.DataListWrite";

    /// <summary>
    /// Adds the CRUD Blick UI component services and their infrastructure dependencies.
    /// </summary>
    /// <param name="services">The application's service collection.</param>
    /// <returns>The same service collection, for chaining.</returns>
    /// <remarks>
    /// <see cref="CRUDBlickConfiguration"/> is bound to the <c>CRUDBlick</c> configuration section. When no
    /// query or write API base URL is configured, a not-configured implementation is registered instead.
    /// </remarks>
    public static IServiceCollection AddCRUDComponents(this IServiceCollection services)
    {
        services.AddOptions<CRUDBlickConfiguration>().BindConfiguration(CRUDBlickConfiguration.SectionName);
        // Also registers the editing helpers and local storage from ServicesExtensions.
        services.AddCRUDUIDependencies();
        services.AddHttpClient();
        services.TryAddSingleton<TELTATRO.Common.Logging.IErrorLogger, TELTATRO.Common.SimpleLogging.Console.ConsoleErrorLogger>();

        // An empty or whitespace query base URL resolves to NotConfiguredDataListQuery instead of
        // throwing at startup; the write registration below does the same.
        services.TryAddTransient<IDataListQuery>(serviceProvider =>
        {
            var configuration = serviceProvider.GetRequiredService<IOptions<CRUDBlickConfiguration>>().Value;
            if (string.IsNullOrWhiteSpace(configuration.QueryAPIBaseURL))
            {
                return new NotConfiguredDataListQuery();
            }

            var errorLogger = serviceProvider.GetRequiredService<TELTATRO.Common.Logging.IErrorLogger>();
            return new DataListQuery(BuildClient(serviceProvider, QueryHttpClientName, configuration.QueryAPIBaseURL, configuration.APIKey), errorLogger);
        });
        services.TryAddTransient<IDataListWrite>(serviceProvider =>
        {
            var configuration = serviceProvider.GetRequiredService<IOptions<CRUDBlickConfiguration>>().Value;
            if (string.IsNullOrWhiteSpace(configuration.WriteAPIBaseURL))
            {
                return new NotConfiguredDataListWrite();
            }

            var errorLogger = serviceProvider.GetRequiredService<TELTATRO.Common.Logging.IErrorLogger>();
            return new DataListWrite(BuildClient(serviceProvider, WriteHttpClientName, configuration.WriteAPIBaseURL, configuration.APIKey), errorLogger);
        });

        return services;
    }

    private static System.Net.Http.HttpClient BuildClient(IServiceProvider serviceProvider, string name, string baseURL, string? apiKey)
    {
        var httpClient = serviceProvider.GetRequiredService<System.Net.Http.IHttpClientFactory>().CreateClient(name);
        // A trailing slash is added so relative request paths resolve under the base path instead
        // of replacing its last segment, as standard URI resolution does.
        httpClient.BaseAddress = baseURL.EnsureLastSlash().ToAbsoluteUri();
        // Lets a single response be buffered up to int.MaxValue bytes.
        httpClient.MaxResponseContentBufferSize = int.MaxValue;

        // The key is optional.
        if (!string.IsNullOrWhiteSpace(apiKey))
        {
            // Added to this client instance's default headers only.
            httpClient.DefaultRequestHeaders.Add(APIKeyHeaderName, apiKey);
        }

        return httpClient;
    }
}
