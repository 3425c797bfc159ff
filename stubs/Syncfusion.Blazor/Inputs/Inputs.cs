// Stand-in for Syncfusion Blazor (not served), written from 006's callers (DataGrid.Render.cs,
// ImageControl.razor.cs / ImageControl.cs): a text box and a file uploader.
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.Inputs;

/// <summary>
/// A text &lt;input&gt;. Each keystroke sets Value and raises ValueChanged and then OnInput (whose
/// ChangeEventArgs.Value is the text).
/// </summary>
public class SfTextBox : ComponentBase
{
    [Parameter] public string? ID { get; set; }
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public Expression<Func<string>>? ValueExpression { get; set; }
    [Parameter] public EventCallback<ChangeEventArgs> OnInput { get; set; }

    private async Task HandleInput(ChangeEventArgs e)
    {
        Value = Convert.ToString(e.Value);
        await ValueChanged.InvokeAsync(Value);
        await OnInput.InvokeAsync(e);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "id", ID);
        builder.AddAttribute(2, "type", "text");
        builder.AddAttribute(3, "class", "e-input");
        builder.AddAttribute(4, "value", Value);
        builder.AddAttribute(5, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleInput));
        builder.CloseElement();
    }
}

/// <summary>One picked file, read into memory.</summary>
public class UploadFile
{
    public MemoryStream Stream { get; set; } = new();
}

/// <summary>The files picked in one go.</summary>
public class UploadChangeEventArgs
{
    public List<UploadFile> Files { get; set; } = new();
}

/// <summary>
/// An &lt;input type="file"&gt; (Blazor's InputFile) limited to AllowedExtensions. Picked files are
/// read into memory (up to 20 MB each) and handed to UploaderEvents.ValueChange; nothing is sent to
/// a server, so AutoUpload changes nothing. ShowFileList lists the names of the last picked files.
/// </summary>
public class SfUploader : ComponentBase
{
    private const long MaxFileBytes = 20 * 1024 * 1024;

    [Parameter] public bool AutoUpload { get; set; } = true;
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public bool AllowMultiple { get; set; } = true;
    [Parameter] public bool ShowFileList { get; set; } = true;
    [Parameter] public string? AllowedExtensions { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    internal UploaderEvents? Events { get; set; }
    private List<string> _lastNames = new();

    private async Task OnChange(InputFileChangeEventArgs e)
    {
        var picked = AllowMultiple ? e.GetMultipleFiles(int.MaxValue) : new[] { e.File };
        var args = new UploadChangeEventArgs();
        _lastNames = new List<string>();
        foreach (var file in picked)
        {
            var memory = new MemoryStream();
            await using (var stream = file.OpenReadStream(MaxFileBytes))
            {
                await stream.CopyToAsync(memory);
            }
            memory.Position = 0;
            args.Files.Add(new UploadFile { Stream = memory });
            _lastNames.Add(file.Name);
        }
        if (Events != null)
        {
            await Events.ValueChange.InvokeAsync(args);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"e-upload {CssClass}".Trim());
        builder.OpenComponent<InputFile>(2);
        builder.AddAttribute(3, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnChange));
        builder.AddAttribute(4, "accept", AllowedExtensions);
        builder.AddAttribute(5, "multiple", AllowMultiple);
        builder.CloseComponent();
        if (ShowFileList && _lastNames.Count > 0)
        {
            builder.OpenElement(6, "ul");
            builder.AddAttribute(7, "class", "e-upload-files");
            foreach (var name in _lastNames)
            {
                builder.OpenElement(8, "li");
                builder.AddContent(9, name);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.OpenComponent<CascadingValue<SfUploader>>(10);
        builder.AddAttribute(11, "Value", this);
        builder.AddAttribute(12, "IsFixed", true);
        builder.AddAttribute(13, "ChildContent", ChildContent);
        builder.CloseComponent();
        builder.CloseElement();
    }
}

/// <summary>Registers the uploader's event callbacks with the enclosing SfUploader; renders nothing.</summary>
public class UploaderEvents : ComponentBase, IDisposable
{
    [CascadingParameter] private SfUploader? Uploader { get; set; }

    /// <summary>Raised with the picked files, each with its content in Stream.</summary>
    [Parameter] public EventCallback<UploadChangeEventArgs> ValueChange { get; set; }

    protected override void OnParametersSet()
    {
        if (Uploader != null)
        {
            Uploader.Events = this;
        }
    }

    public void Dispose()
    {
        if (Uploader != null && ReferenceEquals(Uploader.Events, this))
        {
            Uploader.Events = null;
        }
    }
}
