/*
 * Renders a wrapper div holding a Syncfusion bootstrap-style spinner, size 70, whose visibility
 * and label come from the Show and Text parameters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.Spinner;

namespace TELTATRO.CRUD.UI.Components.InputComponents
{
    public class Spinner : ComponentBase
    {
        [Parameter]
        public bool Show { get; set; }

        [Parameter]
        public string Text { get; set; }

        /// <summary>
        /// The sequence numbers are fixed literals so that Blazor can match frames between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "style", "height:inherit");
            // When Show is false the wrapper also gets d-none, so it is hidden as well as the
            // spinner, whose Visible flag comes from the same value.
            __builder.AddAttribute(2, "class", Show ? "row" : "d-none row");
            __builder.AddMarkupContent(3, "\n    ");
            __builder.OpenComponent<SfSpinner>(4);
            __builder.AddAttribute(5, "Type", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<SpinnerType>(SpinnerType.Bootstrap));
            __builder.AddAttribute(6, "Size", (object)"70");
            __builder.AddAttribute(7, "Visible", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(Show));
            __builder.AddAttribute(8, "Label", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Text));
            __builder.CloseComponent();
            __builder.AddMarkupContent(9, "\n");
            __builder.CloseElement();
        }
    }
}
