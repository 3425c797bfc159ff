// Stand-in for Syncfusion.Licensing (not served), written from 006's caller (SyncfusionLicenseActivation).
namespace Syncfusion.Licensing;

/// <summary>The stand-in components need no licence.</summary>
public static class SyncfusionLicenseProvider
{
    /// <summary>Accepts the key and does nothing with it.</summary>
    public static void RegisterLicense(string licenseKey)
    {
        // Deliberately empty: the stand-in validates nothing, marks nothing as licensed and stores
        // no key.
    }
}
