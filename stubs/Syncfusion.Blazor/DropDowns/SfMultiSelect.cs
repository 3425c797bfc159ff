// Stand-in for Syncfusion Blazor (not served), written from 006's caller (AddEditFieldValueDialog.razor):
// a multi-select list.
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.DropDowns;

/// <summary>
/// A &lt;select multiple&gt; over DataSource: each item's option text and value are read from the
/// properties that MultiSelectFieldSettings names (the item's ToString() without them). The selected
/// values are a TValue of string[] or List&lt;string&gt;. With AllowCustomValue a text box and an Add
/// button put a typed value into the list and the selection.
/// </summary>
public class SfMultiSelect<TValue, TItem> : ComponentBase
{
    [Parameter] public TValue? Value { get; set; }
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public Expression<Func<TValue>>? ValueExpression { get; set; }
    [Parameter] public IEnumerable<TItem>? DataSource { get; set; }
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public bool AllowCustomValue { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    internal (string? Text, string? Value)? Fields { get; set; }
    private string _customText = "";
    private int _customValuesAdded;
    private FieldHost? _fieldHost;

    private IEnumerable<string> SelectedValues => Value switch
    {
        IEnumerable<string> values => values,
        null => Array.Empty<string>(),
        _ => throw new NotSupportedException($"SfMultiSelect takes string[] or List<string> values, not {typeof(TValue)}."),
    };

    private string? Read(TItem item, string? property)
        => property == null ? item?.ToString() : Convert.ToString(item?.GetType().GetProperty(property)?.GetValue(item));

    private async Task SetSelectionAsync(IEnumerable<string> values)
    {
        var array = values.Distinct().ToArray();
        Value = typeof(TValue) == typeof(List<string>) ? (TValue)(object)array.ToList() : (TValue)(object)array;
        await ValueChanged.InvokeAsync(Value);
    }

    // A multiple select reports its chosen option values as an array.
    private Task OnChange(ChangeEventArgs e)
        => SetSelectionAsync(e.Value is System.Collections.IEnumerable values and not string
            ? values.Cast<object?>().Select(v => Convert.ToString(v) ?? "")
            : Array.Empty<string>());

    private async Task AddCustomValue()
    {
        if (!string.IsNullOrWhiteSpace(_customText))
        {
            await SetSelectionAsync(SelectedValues.Append(_customText.Trim()));
            _customText = "";
            _customValuesAdded++;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var selected = SelectedValues.ToHashSet();
        var options = (DataSource ?? Enumerable.Empty<TItem>())
            .Select(item => (Text: Read(item, Fields?.Text), Value: Read(item, Fields?.Value) ?? ""))
            .ToList();
        // Selected values missing from DataSource (custom values) are listed too.
        options.AddRange(selected.Where(v => options.All(o => o.Value != v)).Select(v => ((string?)v, v)));

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "e-multiselect");
        builder.OpenElement(2, "select");
        builder.AddAttribute(3, "multiple", true);
        builder.AddAttribute(4, "aria-label", Placeholder);
        builder.AddAttribute(5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
        foreach (var option in options)
        {
            builder.OpenElement(6, "option");
            builder.AddAttribute(7, "value", option.Value);
            builder.AddAttribute(8, "selected", selected.Contains(option.Value));
            builder.AddContent(9, option.Text);
            builder.CloseElement();
        }
        builder.CloseElement();
        if (AllowCustomValue)
        {
            // No value is written back while typing (a render could overwrite what is typed); a new
            // key after each Add gives an empty box.
            builder.OpenElement(10, "input");
            builder.SetKey(_customValuesAdded);
            builder.AddAttribute(11, "type", "text");
            builder.AddAttribute(12, "placeholder", Placeholder);
            builder.AddAttribute(14, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _customText = Convert.ToString(e.Value) ?? ""));
            builder.CloseElement();
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "type", "button");
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddCustomValue));
            builder.AddContent(18, "Add");
            builder.CloseElement();
        }
        builder.OpenComponent<CascadingValue<IMultiSelectFieldHost>>(19);
        builder.AddAttribute(20, "Value", _fieldHost ??= new FieldHost(this));
        builder.AddAttribute(21, "IsFixed", true);
        builder.AddAttribute(22, "ChildContent", ChildContent);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private sealed class FieldHost(SfMultiSelect<TValue, TItem> owner) : IMultiSelectFieldHost
    {
        public void SetFields(MultiSelectFieldSettings? fields)
        {
            (string?, string?)? names = fields == null ? null : (fields.Text, fields.Value);
            if (owner.Fields != names)
            {
                owner.Fields = names;
                owner.StateHasChanged();
            }
        }
    }
}

internal interface IMultiSelectFieldHost
{
    void SetFields(MultiSelectFieldSettings? fields);
}

/// <summary>Names the item properties that give an option's text and value; renders nothing.</summary>
public class MultiSelectFieldSettings : ComponentBase, IDisposable
{
    [CascadingParameter] private IMultiSelectFieldHost? Host { get; set; }
    [Parameter] public string? Text { get; set; }
    [Parameter] public string? Value { get; set; }

    protected override void OnParametersSet() => Host?.SetFields(this);

    public void Dispose() => Host?.SetFields(null);
}
