/*
 * Options bound from the "CRUDBlick" section. A blank query or write URL makes that service
 * resolve to its not-configured variant, and a blank APIKey sends no key header.
 */
namespace TELTATRO.CRUD.UI.Components.Configuration;

public sealed class CRUDBlickConfiguration
{
    public const string SectionName = "CRUDBlick";

    public string Title { get; set; } = "TELTATRO CRUD Components";

    public string QueryAPIBaseURL { get; set; } = string.Empty;
    public string WriteAPIBaseURL { get; set; } = string.Empty;
    public string APIKey { get; set; } = string.Empty;
    public string SyncfusionLicenseKey { get; set; } = string.Empty;
}
