/*
 * Describes how one grid column is shown: its name, caption, width, data type, visibility,
 * alignment, format and HTML encoding. Visible, Align and the time zone ID can change after
 * construction; the other values are fixed.
 */
namespace TELTATRO.CRUD.UI.Components.Model
{
    using TELTATRO.Common.OtherExtensions;
    using NodaTime;
    using Syncfusion.Blazor.Grids;

    public class GridColumnModel
    {
        public string Name { get; }
        public string DisplayName { get; }

        public string Width { get; }
        public Type Type { get; }

        public bool Visible { get; set; }

        /// <summary>
        /// Gets or sets the text alignment of the column
        /// </summary>
        public TextAlign Align { get; set; }

        public string? Format { get; }

        public string? IANATimeZoneID { get; set; }

        public DateTimeZone? IANATimeZone
        {
            get
            {
                // A null, empty or whitespace ID and an ID unknown to the TZDB provider both yield
                // null; the zone is looked up again on every read.
                if (!IANATimeZoneID.IsNullOrWhiteSpace())
                {
                    // Will return the zone if the ID is a valid NodaTime IANA zone, and null otherwise.
                    return DateTimeZoneProviders.Tzdb.GetZoneOrNull(IANATimeZoneID);
                }
                return null;
            }
        }

        public bool DisableHtmlEncode { get; }

        public GridColumnModel(string name, string displayName, string width, 
            Type type, bool visible, string format, TextAlign align,
            bool disableHtmlEncode = true)
        {
            Name = name;
            DisplayName = displayName;
            Width = width;
            Type = type;
            Visible = visible;
            Align = align;
            Format = format;
            // HTML encoding stays disabled unless the caller passes false explicitly.
            DisableHtmlEncode = disableHtmlEncode;
        }
    }
}
