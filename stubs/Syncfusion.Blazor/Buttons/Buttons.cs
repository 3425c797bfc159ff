// Stand-in for Syncfusion Blazor (not served), written from 006's callers (DataGrid.Render.cs,
// BoolField.2.cs, GridTypeCells.cs): a plain button and a checkbox.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.Buttons;

/// <summary>
/// A &lt;button type="button"&gt;. Attributes the component does not declare (such as a raw "onclick"
/// handler or "id") are put on the button as given.
/// </summary>
public class SfButton : ComponentBase
{
    [Parameter] public string? Content { get; set; }
    [Parameter] public bool IsPrimary { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public string? IconCss { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? HtmlAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddMultipleAttributes(1, HtmlAttributes);
        builder.AddAttribute(2, "type", "button");
        builder.AddAttribute(3, "class", $"e-btn{(IsPrimary ? " e-primary" : "")} {CssClass}".Trim());
        builder.AddAttribute(4, "disabled", Disabled);
        if (!string.IsNullOrEmpty(IconCss))
        {
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", IconCss);
            builder.AddAttribute(7, "aria-hidden", "true");
            builder.CloseElement();
        }
        builder.AddContent(8, Content);
        builder.AddContent(9, ChildContent);
        builder.CloseElement();
    }
}

/// <summary>What a checkbox reports when it is ticked or cleared.</summary>
public class ChangeEventArgs<TChecked>
{
    public TChecked Checked { get; set; } = default!;
}

/// <summary>
/// A checkbox &lt;input&gt; with an optional label. A click raises CheckedChanged and ValueChange with
/// the new state. TChecked is bool or bool? (null shows as cleared). Undeclared attributes (such as
/// "id") go on the input.
/// </summary>
public class SfCheckBox<TChecked> : ComponentBase
{
    [Parameter] public TChecked Checked { get; set; } = default!;
    [Parameter] public EventCallback<TChecked> CheckedChanged { get; set; }
    [Parameter] public EventCallback<ChangeEventArgs<TChecked>> ValueChange { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public string? Label { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? HtmlAttributes { get; set; }

    private async Task OnChange(ChangeEventArgs e)
    {
        var isChecked = e.Value is bool b ? b : bool.TryParse(Convert.ToString(e.Value), out var parsed) && parsed;
        Checked = (TChecked)(object)isChecked;
        await CheckedChanged.InvokeAsync(Checked);
        await ValueChange.InvokeAsync(new ChangeEventArgs<TChecked> { Checked = Checked });
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "e-checkbox-wrapper");
        builder.OpenElement(2, "input");
        builder.AddMultipleAttributes(3, HtmlAttributes);
        builder.AddAttribute(4, "type", "checkbox");
        builder.AddAttribute(5, "checked", Checked is true);
        builder.AddAttribute(6, "disabled", Disabled);
        builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
        builder.CloseElement();
        if (!string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "e-label");
            builder.AddContent(10, Label);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
