/*
 * Holds the editor's settings: a title, base addresses for query and write requests, an API key
 * and a component license key, with empty strings meaning unset.
 */
namespace TELTATRO.CRUD.UI.Components.Configuration;

/// <summary>
/// This configuration class is intended to be preconfigured for an AzureBlick.
/// </summary>
public sealed class CRUDBlickConfiguration
{
    /// <summary>
    /// This title is used unless configuration sets another.
    /// </summary>
    public string Title { get; set; } = "TELTATRO CRUD Components";

    /// <summary>
    /// The Base API URL for all query requests.
    /// </summary>
    public string QueryAPIBaseURL { get; set; } = string.Empty;

    /// <summary>
    /// The Base API URL for all write requests.
    /// </summary>
    public string WriteAPIBaseURL { get; set; } = string.Empty;

    /// <summary>
    /// A static subscription key for Ctm requests. If not specified user specific keys will be used.
    /// </summary>
    public string APIKey { get; set; } = string.Empty;

    /// <summary>
    /// The license key for Syncfusion components used in this project.
    /// </summary>
    public string SyncfusionLicenseKey { get; set; } = string.Empty;

    /// <summary>
    /// A constant section name for these settings, shared by every instance.
    /// </summary>
    public const string SectionName = "CRUDBlick";
}
