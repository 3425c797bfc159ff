using System.Reflection;
using TELTATRO.Blicks.Contracts;
using TELTATRO.CRUD.UI.Components;
using TELTATRO.CRUD.UI.Components.Extensions;
using TELTATRO.CRUD.UI.Components.Pages;
using Microsoft.Extensions.DependencyInjection;
using Syncfusion.Blazor;

namespace TELTATRO.CRUD.UI.Components;

/// <summary>
/// Exposes the CRUD UI component primitives as an installable TELTATRO Blick.
/// </summary>
/// <remarks>
/// Registering this Blick adds the Syncfusion Blazor services, the
/// Syncfusion license activation hosted service, the CRUD component services,
/// the CRUD navigation entries, and the CRUD showcase widget.
/// </remarks>
public sealed class CRUDBlick : IBlick
{
    public static readonly string BlickVersion = GetBlickVersion();

    /// <inheritdoc />
    public string Name => "CRUD";

    /// <inheritdoc />
    public string Version => BlickVersion;

    /// <inheritdoc />
    public string Group => "TELTATRO";

    /// <inheritdoc />
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSyncfusionBlazor();
        services.AddHostedService<SyncfusionLicenseActivation>();
        services.AddCRUDComponents();
    }

    /// <inheritdoc />
    public IEnumerable<BlickNavItem> GetNavItems()
    {
        return
        [
            new BlickNavItem("CRUD", Icon: "table", Children:
            [
                new BlickNavItem("CRUD Components", "/crud/showcase", "card-list")
            ])
        ];
    }

    /// <inheritdoc />
    public IEnumerable<BlickWidget> GetWidgets()
    {
        return
        [
            new BlickWidget("CRUD Components", typeof(CRUDShowcase))
        ];
    }

    private static string GetBlickVersion()
    {
        var informationalVersion = typeof(CRUDBlick)
            .Assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion;

        if (informationalVersion == null)
        {
            informationalVersion = typeof(CRUDBlick).Assembly.GetName().Version?.ToString() ?? "1.0.0";
        }

        return informationalVersion.Split('+', StringSplitOptions.None)[0];
    }
}
