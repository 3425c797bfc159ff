/*
 * Two grid cell components that each read one value from an ExpandoObject row: a read-only
 * checkbox for booleans, and a date formatted for the column's IANA time zone with the given
 * format.
 */
using TELTATRO.CRUD.UI.Components.Helpers;
using TELTATRO.CRUD.UI.Components.Model;
using TELTATRO.Data.Core.Dictionaries;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.Buttons;
using System.Dynamic;

namespace TELTATRO.CRUD.UI.Components.GridCells;

public class GridBooleanCell : ComponentBase
{
    [Parameter, EditorRequired]
    public required ExpandoObject Row { get; set; }

    [Parameter, EditorRequired]
    public required string ColumnName { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        var isChecked = SafeDictionaryValues.GetSafeBooleanValue(Row, ColumnName);

        __builder.OpenComponent<SfCheckBox<bool?>>(0);
        // Disabled, so the cell only displays the value and cannot change it.
        __builder.AddAttribute(1, "Disabled", (object)true);
        __builder.AddAttribute(2, "Checked", isChecked);
        __builder.CloseComponent();
    }
}

public class GridDateCell : ComponentBase
{
    [Parameter, EditorRequired]
    public required ExpandoObject Row { get; set; }

    [Parameter, EditorRequired]
    public required GridColumnModel Column { get; set; }

    [Parameter, EditorRequired]
    public required string Format { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        var dbValue = SafeDictionaryValues.GetSafeDateTimeValue(Row, Column.Name);
        // The value is turned into text and parsed back; nothing is rendered when parsing fails or
        // the result is DateTime.MinValue.
        if (DateTime.TryParse(dbValue?.ToString(), out var value))
        {
            if (value != DateTime.MinValue)
            {
                // Column.IANATimeZoneID is asserted non-null with '!', so date columns are
                // expected to have a time zone set.
                __builder.AddContent(0, GridDateTimeZone.Format(value, Column.IANATimeZoneID!, Format));
            }
        }
    }
}
