// Stand-in for Syncfusion Blazor (not served), written from 006's callers (Spinner.razor.cs,
// OneRecord.razor, DataGrid.Render.cs): a busy indicator.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.Spinner;

/// <summary>The look asked for; the stand-in draws every type the same way.</summary>
public enum SpinnerType
{
    Bootstrap
}

/// <summary>A &lt;div role="status"&gt; with the label while Visible; nothing otherwise. Size is only written as data-size.</summary>
public class SfSpinner : ComponentBase
{
    [Parameter] public bool Visible { get; set; }
    [Parameter] public string? Size { get; set; }
    [Parameter] public string? Label { get; set; }
    [Parameter] public SpinnerType Type { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!Visible)
        {
            return;
        }
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "e-spinner-pane e-spin-show");
        builder.AddAttribute(2, "role", "status");
        builder.AddAttribute(3, "aria-live", "polite");
        builder.AddAttribute(4, "data-size", Size);
        builder.AddContent(5, string.IsNullOrEmpty(Label) ? "Loading…" : Label);
        builder.CloseElement();
    }
}
