// Stand-in for Syncfusion Blazor (not served), written from 006's callers (RichTextEditor.razor.cs /
// RichTextEditor.cs, DataGrid.Settings.cs, EditOne/AddOne): a plain text area in place of the editor.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.RichTextEditor;

public enum ToolbarCommand
{
    Bold,
    Italic,
    Underline,
    StrikeThrough,
    FontName,
    FontSize,
    FontColor,
    LowerCase,
    UpperCase,
    SuperScript,
    SubScript
}

/// <summary>One toolbar entry.</summary>
public class ToolbarItemModel
{
    public ToolbarCommand Command { get; set; }
}

/// <summary>What the editor reports when its text changes: the new HTML text.</summary>
public class ChangeEventArgs
{
    public string? Value { get; set; }
}

/// <summary>
/// A &lt;textarea&gt; holding the HTML text; a change sets Value and raises RichTextEditorEvents.ValueChange.
/// The stand-in has no formatting toolbar: RichTextEditorToolbarSettings.Items are kept but not drawn.
/// </summary>
public class SfRichTextEditor : ComponentBase
{
    [Parameter] public string? ID { get; set; }
    [Parameter] public string? Value { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    internal RichTextEditorEvents? Events { get; set; }
    internal List<ToolbarItemModel>? ToolbarItems { get; set; }

    private async Task OnChange(Microsoft.AspNetCore.Components.ChangeEventArgs e)
    {
        Value = Convert.ToString(e.Value);
        if (Events != null)
        {
            await Events.ValueChange.InvokeAsync(new ChangeEventArgs { Value = Value });
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "textarea");
        builder.AddAttribute(1, "id", ID);
        builder.AddAttribute(2, "class", "e-richtexteditor");
        builder.AddAttribute(3, "rows", "8");
        builder.AddAttribute(4, "value", Value);
        builder.AddAttribute(5, "onchange", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, OnChange));
        builder.CloseElement();
        builder.OpenComponent<CascadingValue<SfRichTextEditor>>(6);
        builder.AddAttribute(7, "Value", this);
        builder.AddAttribute(8, "IsFixed", true);
        builder.AddAttribute(9, "ChildContent", ChildContent);
        builder.CloseComponent();
    }
}

/// <summary>The toolbar entries asked for; renders nothing.</summary>
public class RichTextEditorToolbarSettings : ComponentBase
{
    [CascadingParameter] private SfRichTextEditor? Editor { get; set; }
    [Parameter] public List<ToolbarItemModel>? Items { get; set; }

    protected override void OnParametersSet()
    {
        if (Editor != null)
        {
            Editor.ToolbarItems = Items;
        }
    }
}

/// <summary>Registers the editor's event callbacks with the enclosing SfRichTextEditor; renders nothing.</summary>
public class RichTextEditorEvents : ComponentBase, IDisposable
{
    [CascadingParameter] private SfRichTextEditor? Editor { get; set; }

    /// <summary>Raised with the new text when the text area loses focus after a change.</summary>
    [Parameter] public EventCallback<ChangeEventArgs> ValueChange { get; set; }

    protected override void OnParametersSet()
    {
        if (Editor != null)
        {
            Editor.Events = this;
        }
    }

    public void Dispose()
    {
        if (Editor != null && ReferenceEquals(Editor.Events, this))
        {
            Editor.Events = null;
        }
    }
}
