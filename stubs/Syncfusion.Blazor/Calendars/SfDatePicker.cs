// Stand-in for Syncfusion Blazor (not served), written from 006's caller (DataGrid.Render.cs, the
// date columns' filter): a date picker.
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Calendars;

/// <summary>
/// An &lt;input type="date"&gt; of a DateTime or DateTime? value: a picked date raises ValueChanged
/// with it, a cleared one with the default (null). ShowTodayButton adds a Today button that picks
/// today's date.
/// </summary>
public class SfDatePicker<TValue> : ComponentBase
{
    [Parameter] public bool ShowTodayButton { get; set; }
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }

    private DateTime? _value;

    private async Task PickAsync(DateTime? date)
    {
        _value = date;
        await ValueChanged.InvokeAsync(date is { } picked ? (TValue)(object)picked : default!);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "e-date-wrapper");
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "type", "date");
        builder.AddAttribute(4, "value", _value?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.AddAttribute(5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            PickAsync(DateTime.TryParseExact(Convert.ToString(e.Value), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : null)));
        builder.CloseElement();
        if (ShowTodayButton)
        {
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "type", "button");
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickAsync(DateTime.Today)));
            builder.AddContent(9, "Today");
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
