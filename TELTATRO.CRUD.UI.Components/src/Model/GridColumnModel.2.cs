using TELTATRO.Common.OtherExtensions;
using NodaTime;
using Syncfusion.Blazor.Grids;

namespace TELTATRO.CRUD.UI.Components.Model;

public class GridColumnModel
{
    public string Name { get; }
    public string DisplayName { get; }
    public string Width { get; }
    public Type Type { get; }
    public bool Visible { get; set; }
    public TextAlign Align { get; set; }
    public string? Format { get; }

    /// <summary>
    /// Allows specification of a IANA timezone ID when presenting date/time information. If this is not specified, the users local
    /// time is utilized for converting the value from the database (UTC) to local time, for presentation.
    /// </summary>
    public string? IANATimeZoneID { get; set; }
    public DateTimeZone? IANATimeZone => !IANATimeZoneID.IsNullOrWhiteSpace() ? DateTimeZoneProviders.Tzdb.GetZoneOrNull(IANATimeZoneID) : null;

    public bool DisableHtmlEncode { get; }

    public GridColumnModel(
        string name,
        string displayName,
        string width,
        Type type,
        bool visible,
        string format,
        TextAlign align,
        bool disableHtmlEncode = true)
    {
        Name = name;
        DisplayName = displayName;
        Width = width;
        Type = type;
        Visible = visible;
        Align = align;
        Format = format;
        DisableHtmlEncode = disableHtmlEncode;
    }
}
