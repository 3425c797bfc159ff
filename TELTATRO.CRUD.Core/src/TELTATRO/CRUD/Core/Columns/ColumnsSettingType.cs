namespace TELTATRO.CRUD.Core.Columns
{
    /// <summary>
    /// The settings a visible-column specification "Name(title=..|width=..|...)" can carry; the
    /// column helpers accept several names for some of them (Title or DisplayName, Width or ColumnWidth...).
    /// </summary>
    public enum ColumnsSettingType
    {
        Column,
        ColumnName,
        FieldName,
        Field,
        Title,
        DisplayName,
        ColumnDisplayName,
        Width,
        ColumnWidth,
        Format,
        ColumnFormatString,
        CsvExportFormat,
        HorizontalAlignment,
        ColumnDefaultAlignment,
        Visibility,
        Visible,
        ColumnIsHidden,
        ColumnCanSort,
        Type,
        IANATimeZone,
        DateTimeIANATimeZoneID,
        Timezone,
        DL,
        BV,
    }
}
