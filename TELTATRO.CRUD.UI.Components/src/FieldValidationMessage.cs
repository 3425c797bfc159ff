using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace TELTATRO.CRUD.UI.Components;

/// <summary>
/// Shows the validation messages of the form's field named For (the forms edit a record
/// dictionary, so a field is named, not bound by an expression).
/// </summary>
public class FieldValidationMessage : ComponentBase, IDisposable
{
    [CascadingParameter] private EditContext? CurrentEditContext { get; set; }

    [Parameter] public string For { get; set; } = "";

    protected override void OnParametersSet()
    {
        if (CurrentEditContext != null)
        {
            CurrentEditContext.OnValidationStateChanged -= ValidationStateChanged;
            CurrentEditContext.OnValidationStateChanged += ValidationStateChanged;
        }
    }

    private void ValidationStateChanged(object? sender, ValidationStateChangedEventArgs e) => InvokeAsync(StateHasChanged);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (CurrentEditContext == null) return;
        foreach (var message in CurrentEditContext.GetValidationMessages(CurrentEditContext.Field(For)))
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "validation-message");
            builder.AddContent(2, message);
            builder.CloseElement();
        }
    }

    public void Dispose()
    {
        if (CurrentEditContext != null) CurrentEditContext.OnValidationStateChanged -= ValidationStateChanged;
    }
}
