/*
 * Registers the CRUD UI services for an app. It binds CRUDBlickConfiguration from the "CRUDBlick"
 * configuration section, adds the edit-field and validation services, and registers factories for
 * the query and write data services. Each factory reads the bound options when it is resolved. A
 * blank base URL yields the NotConfigured variant. Otherwise the factory builds a named HttpClient
 * with the base address and an optional API key header, then hands it and the error logger to the
 * data service.
 */
using TELTATRO.Common;
using TELTATRO.Common.Logging;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.Common.SimpleLogging.Console;
using TELTATRO.CRUD.DataAccess;
using TELTATRO.CRUD.UI.Components.Configuration;
using TELTATRO.CRUD.UI.Components.EditFields;
using Blazored.LocalStorage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace TELTATRO.CRUD.UI.Components.Extensions;

public static class ServiceCollectionExtensions
{
    private const string APIKeyHeaderName = "X-API-KEY";
    private const string QueryHttpClientName = "CRUDBlick.DataListQuery";
    private const string WriteHttpClientName = "CRUDBlick.DataListWrite";

    public static IServiceCollection AddCRUDComponents(this IServiceCollection services)
    {
        _ = services.AddOptions<CRUDBlickConfiguration>().BindConfiguration(CRUDBlickConfiguration.SectionName);

        services.AddCRUDUIDependencies();
        _ = services.AddHttpClient();
        // TryAdd leaves in place any IErrorLogger the app registered earlier.
        // HTMLInputTypeProvider and both data services resolve this logger.
        services.TryAddSingleton<IErrorLogger, ConsoleErrorLogger>();

        // Transient, so every resolution re-reads the options and gets a fresh client from the
        // factory. An app that registered its own IDataListQuery first keeps it, because TryAdd
        // skips this one.
        services.TryAddTransient<IDataListQuery>(serviceProvider =>
        {
            var options = serviceProvider.GetRequiredService<IOptions<CRUDBlickConfiguration>>().Value;
            if (string.IsNullOrWhiteSpace(options.QueryAPIBaseURL))
            {
                return new NotConfiguredDataListQuery();
            }
            var errorLogger = serviceProvider.GetRequiredService<IErrorLogger>();
            return new DataListQuery(BuildClient(serviceProvider, QueryHttpClientName, options.QueryAPIBaseURL, options.APIKey), errorLogger);
        });

        services.TryAddTransient<IDataListWrite>(serviceProvider =>
        {
            var options = serviceProvider.GetRequiredService<IOptions<CRUDBlickConfiguration>>().Value;
            if (string.IsNullOrWhiteSpace(options.WriteAPIBaseURL))
            {
                return new NotConfiguredDataListWrite();
            }
            var errorLogger = serviceProvider.GetRequiredService<IErrorLogger>();
            return new DataListWrite(BuildClient(serviceProvider, WriteHttpClientName, options.WriteAPIBaseURL, options.APIKey), errorLogger);
        });

        return services;
    }

    /// <summary>
    /// Creates the client through IHttpClientFactory under the given name, so anything configured
    /// for that name applies to it. The key header is added only for a non-blank key, so an empty
    /// APIKey sends requests without it.
    /// </summary>
    private static HttpClient BuildClient(IServiceProvider serviceProvider, string name, string baseURL, string apiKey)
    {
        var httpClient = serviceProvider.GetRequiredService<IHttpClientFactory>().CreateClient(name);
        httpClient.BaseAddress = baseURL.EnsureLastSlash().ToAbsoluteUri();
        httpClient.MaxResponseContentBufferSize = int.MaxValue;
        if (!string.IsNullOrWhiteSpace(apiKey))
        {
            httpClient.DefaultRequestHeaders.Add(APIKeyHeaderName, apiKey);
        }
        return httpClient;
    }
}
