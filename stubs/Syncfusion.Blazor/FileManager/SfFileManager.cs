// Stand-in for Syncfusion Blazor (not served), written from 006's caller (DataRecordFileManager.razor):
// a file manager that shows where its file operations go.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.FileManager;

/// <summary>The entry type a file manager lists. The stand-in lists no files, so it has no members.</summary>
public class FileManagerDirectoryContent
{
}

/// <summary>
/// A &lt;div&gt; titled RootAliasName holding its settings children; FileManagerAjaxSettings shows the
/// service URLs. The stand-in calls no service and lists no files, so the selection, drag-and-drop,
/// thumbnail and hidden-item settings change nothing.
/// </summary>
public class SfFileManager<TValue> : ComponentBase
{
    [Parameter] public bool AllowMultiSelection { get; set; }
    [Parameter] public bool AllowDragAndDrop { get; set; }
    [Parameter] public bool ShowThumbnail { get; set; }
    [Parameter] public bool ShowHiddenItems { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public string? RootAliasName { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "e-filemanager");
        builder.AddAttribute(2, "style", $"width:{Width ?? "100%"}");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "e-filemanager-title");
        builder.AddContent(5, RootAliasName);
        builder.CloseElement();
        builder.AddContent(6, ChildContent);
        builder.CloseElement();
    }
}

/// <summary>The service URLs of the file operations, shown as a list.</summary>
public class FileManagerAjaxSettings : ComponentBase
{
    [Parameter] public string? Url { get; set; }
    [Parameter] public string? UploadUrl { get; set; }
    [Parameter] public string? DownloadUrl { get; set; }
    [Parameter] public string? GetImageUrl { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "dl");
        builder.AddAttribute(1, "class", "e-filemanager-urls");
        foreach (var (name, url) in new[] { ("File operations", Url), ("Upload", UploadUrl), ("Download", DownloadUrl), ("Images", GetImageUrl) })
        {
            builder.OpenElement(2, "dt");
            builder.AddContent(3, name);
            builder.CloseElement();
            builder.OpenElement(4, "dd");
            builder.AddContent(5, url);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}

/// <summary>The folder tree pane's settings. The stand-in has no folder tree, so this renders nothing.</summary>
public class FileManagerNavigationPaneSettings : ComponentBase
{
    [Parameter] public bool Visible { get; set; } = true;
}
