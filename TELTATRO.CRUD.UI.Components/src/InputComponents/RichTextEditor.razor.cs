/*
 * Wraps the Syncfusion rich-text editor in a div that gets the is-invalid class when the field is
 * required and blank. Toolbar items given as a parameter are copied into a list on each parameter
 * set. Edits from the editor's ValueChange event are forwarded to ValueChanged, so the parent owns
 * the text and sends it back in through Value.
 */
using System.Collections.Generic;
using System.Linq;
using TELTATRO.Common.OtherExtensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.RichTextEditor;

namespace TELTATRO.CRUD.UI.Components.InputComponents;

public class RichTextEditor : ComponentBase
{
    /// <summary>
    /// Starts empty. It is replaced only when non-empty toolbar items arrive, so a later null or
    /// empty parameter keeps the previous tools.
    /// </summary>
    List<ToolbarItemModel> _wysiwygTools = [];

    [Parameter] public string ID { get; set; }

    [Parameter] public string Value { get; set; }

    [Parameter] public bool IsRequired { get; set; }

    [Parameter] public EventCallback<string> ValueChanged { get; set; }

    [Parameter] public ToolbarItemModel[] WysiwygToolbarItems { get; set; }

    /// <summary>
    /// A value that is only whitespace counts as blank, so such a value is still flagged as
    /// invalid.
    /// </summary>
    private bool HasInvalidState => IsRequired && string.IsNullOrWhiteSpace(Value);

    protected override void OnParametersSet()
    {
        if (!WysiwygToolbarItems.IsNullOrEmpty())
        {
            _wysiwygTools = WysiwygToolbarItems.ToList();
        }

        base.OnParametersSet();
    }

    /// <summary>
    /// Forwards the editor's new value unchanged. The parent must update Value, or the next render
    /// sends the old text back.
    /// </summary>
    private async System.Threading.Tasks.Task OnValueChanged(Syncfusion.Blazor.RichTextEditor.ChangeEventArgs args) => await ValueChanged.InvokeAsync(args.Value);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // When the field is valid, the class is an empty string, so the wrapper carries no invalid
        // styling.
        builder.AddAttribute(1, "class", HasInvalidState ? "is-invalid" : "");
        builder.OpenComponent<SfRichTextEditor>(2);
        builder.AddAttribute(3, "ID", ID);
        builder.AddAttribute(4, "Value", Value);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(editorBuilder =>
        {
            editorBuilder.OpenComponent<RichTextEditorToolbarSettings>(6);
            editorBuilder.AddAttribute(7, "Items", _wysiwygTools);
            editorBuilder.CloseComponent();

            editorBuilder.OpenComponent<RichTextEditorEvents>(8);
            editorBuilder.AddAttribute(9, "ValueChange",
                EventCallback.Factory.Create<Syncfusion.Blazor.RichTextEditor.ChangeEventArgs>(this, OnValueChanged));
            editorBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
