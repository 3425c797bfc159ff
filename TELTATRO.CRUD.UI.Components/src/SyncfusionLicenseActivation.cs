using System.Threading;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using TELTATRO.CRUD.UI.Components.Configuration;
using Syncfusion.Licensing;

namespace TELTATRO.CRUD.UI.Components;

/// <summary>
/// Activates the Syncfusion license key held in
/// <see cref="CRUDBlickConfiguration.SyncfusionLicenseKey"/> through the
/// Syncfusion Licensing API when the host starts.
///
/// A blank key is a no-op.
/// </summary>
internal sealed class SyncfusionLicenseActivation : IHostedService
{
    private readonly IOptions<CRUDBlickConfiguration> _options;

    public SyncfusionLicenseActivation(IOptions<CRUDBlickConfiguration> options)
    {
        _options = options;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        var key = _options.Value.SyncfusionLicenseKey;
        if (!string.IsNullOrWhiteSpace(key))
        {
            SyncfusionLicenseProvider.RegisterLicense(key);
        }
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
