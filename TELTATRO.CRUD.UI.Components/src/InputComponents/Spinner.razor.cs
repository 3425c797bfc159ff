/*
 * Shows a labelled Bootstrap-style Syncfusion spinner inside a div. When Show is false, the
 * wrapper gets d-none so it takes no space, and the spinner's Visible flag follows the same value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.Spinner;

namespace TELTATRO.CRUD.UI.Components.InputComponents;

public class Spinner : ComponentBase
{
    [Parameter] public bool Show { get; set; }

    [Parameter] public string Text { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "height:inherit");
        // Hiding the wrapper as well as the spinner stops the empty row from keeping its height.
        builder.AddAttribute(2, "class", Show ? "row" : "d-none row");
        builder.OpenComponent<SfSpinner>(3);
        builder.AddAttribute(4, "Type", SpinnerType.Bootstrap);
        builder.AddAttribute(5, "Size", "70");
        builder.AddAttribute(6, "Visible", Show);
        builder.AddAttribute(7, "Label", Text);
        builder.CloseComponent();
        builder.CloseElement();
    }
}
