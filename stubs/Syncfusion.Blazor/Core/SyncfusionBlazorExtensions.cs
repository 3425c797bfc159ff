// Stand-in for Syncfusion Blazor (not served), written from 006's caller (CRUDBlick.ConfigureServices).
using Microsoft.Extensions.DependencyInjection;

namespace Syncfusion.Blazor;

public static class SyncfusionBlazorExtensions
{
    /// <summary>
    /// The stand-in components use only what Blazor itself provides (IJSRuntime), so nothing is
    /// registered; the collection is returned for chaining.
    /// </summary>
    public static IServiceCollection AddSyncfusionBlazor(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        return services;
    }
}
