/*
 * Wraps the Syncfusion rich text editor as a bound string field. The editor receives Value and the
 * toolbar items, and its ValueChange events are forwarded to ValueChanged. The wrapper div is
 * marked is-invalid when a required value is blank.
 */
using TELTATRO.Common.OtherExtensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.RichTextEditor;

namespace TELTATRO.CRUD.UI.Components.InputComponents;

public class RichTextEditor : ComponentBase
{
    private List<ToolbarItemModel> _wysiwygTools = new List<ToolbarItemModel>();

    [Parameter]
    public string ID { get; set; }

    [Parameter]
    public string Value { get; set; }

    [Parameter]
    public bool IsRequired { get; set; }

    [Parameter]
    public EventCallback<string> ValueChanged { get; set; }

    [Parameter]
    public ToolbarItemModel[] WysiwygToolbarItems { get; set; }

    /// <summary>
    /// Whitespace counts as blank, so a Value of "  " on a required field is invalid. Value is
    /// changed only by the parent, so this state follows the parent's copy.
    /// </summary>
    private bool HasInvalidState => IsRequired && String.IsNullOrWhiteSpace(Value);

    protected override void OnParametersSet()
    {
        // A null or empty item array keeps the current list, which starts empty; a non-empty array
        // is copied.
        if (!WysiwygToolbarItems.IsNullOrEmpty())
        {
            this._wysiwygTools = WysiwygToolbarItems.ToList();
        }

        base.OnParametersSet();
    }

    private async Task OnValueChanged(Syncfusion.Blazor.RichTextEditor.ChangeEventArgs args)
    {
        // The editor's new text is passed on without being stored here.
        await this.ValueChanged.InvokeAsync(args.Value);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", HasInvalidState ? "is-invalid" : "");

        builder.OpenComponent<SfRichTextEditor>(2);
        builder.AddAttribute(3, "ID", this.ID);
        builder.AddAttribute(4, "Value", this.Value);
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
