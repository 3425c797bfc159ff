// Stand-in for Syncfusion Blazor (not served), written from 006's caller (DataRecordFileManager.razor):
// a file manager that works the URLs of its FileManagerAjaxSettings with the file manager's
// file-operations protocol, reduced to read, delete, upload and download, on one folder ("/").
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.FileManager;

/// <summary>One entry of a folder, as the file operations answer it.</summary>
public class FileManagerDirectoryContent
{
    public string Name { get; set; } = "";
    public long Size { get; set; }
    public DateTime DateModified { get; set; }
    public bool IsFile { get; set; }
}

/// <summary>
/// A &lt;div&gt; titled RootAliasName that, on its first render, reads its folder through the
/// file-operations URL (action "read") and lists the files it gets back (name, size, date), each
/// with a Download button that posts the file's name to DownloadUrl (the browser then downloads
/// the answer) and, with ShowThumbnail, an image's thumbnail from GetImageUrl. A picked file is
/// uploaded to UploadUrl (form fields path, action "save", data and the file as uploadFiles);
/// the files ticked in the list are deleted through the file-operations URL (action "delete").
/// AllowMultiSelection lets several files be picked and ticked at once; AllowDragAndDrop changes
/// nothing. A failed operation shows its error above the list.
/// </summary>
public class SfFileManager<TValue> : ComponentBase, IFileManagerHost
{
    private const long MaxFileBytes = 20 * 1024 * 1024;
    private static readonly HttpClient Http = new();
    private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".webp", ".svg" };

    [Parameter] public bool AllowMultiSelection { get; set; }
    [Parameter] public bool AllowDragAndDrop { get; set; }
    [Parameter] public bool ShowThumbnail { get; set; }
    [Parameter] public bool ShowHiddenItems { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public string? RootAliasName { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    private FileManagerAjaxSettings? Ajax { get; set; }

    FileManagerAjaxSettings? IFileManagerHost.Ajax { get => Ajax; set => Ajax = value; }

    private List<FileManagerDirectoryContent> _files = new();
    private readonly HashSet<string> _ticked = new();
    private string? _error;

    private sealed record OperationResult(List<FileManagerDirectoryContent>? Files, OperationError? Error);

    private sealed record OperationError(string? Code, string? Message);

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await ReadAsync();
        }
    }

    private static object Operation(string action, params string[] names)
        => new { action, path = "/", names, data = Array.Empty<object>() };

    private async Task<OperationResult?> PostOperationAsync(object operation)
    {
        try
        {
            using var response = await Http.PostAsJsonAsync(Ajax?.Url, operation);
            var result = await response.Content.ReadFromJsonAsync<OperationResult>();
            _error = result?.Error?.Message ?? (response.IsSuccessStatusCode ? null : $"{(int)response.StatusCode} {response.ReasonPhrase}");
            return result;
        }
        catch (Exception ex)
        {
            _error = ex.Message;
            return null;
        }
    }

    private async Task ReadAsync()
    {
        var result = await PostOperationAsync(new { action = "read", path = "/", showHiddenItems = ShowHiddenItems, data = Array.Empty<object>() });
        // Folder entries in the answer are dropped, so only files are listed; Syncfusion's file
        // manager lists folders too and opens them.
        _files = result?.Files?.Where(f => f.IsFile).ToList() ?? new();
        _ticked.IntersectWith(_files.Select(f => f.Name));
        StateHasChanged();
    }

    private async Task DeleteAsync()
    {
        await PostOperationAsync(Operation("delete", _ticked.ToArray()));
        _ticked.Clear();
        await ReadAsync();
    }

    private async Task UploadAsync(InputFileChangeEventArgs e)
    {
        try
        {
            foreach (var file in e.GetMultipleFiles(AllowMultiSelection ? 100 : 1))
            {
                using var content = new MultipartFormDataContent
                {
                    { new StringContent("/"), "path" },
                    { new StringContent("save"), "action" },
                    { new StringContent("[]"), "data" },
                    { new StreamContent(file.OpenReadStream(MaxFileBytes)), "uploadFiles", file.Name },
                };
                using var response = await Http.PostAsync(Ajax?.UploadUrl, content);
                response.EnsureSuccessStatusCode();
            }
        }
        catch (Exception ex)
        {
            _error = ex.Message;
            StateHasChanged();
            return;
        }
        await ReadAsync();
    }

    private void Tick(string name, bool ticked)
    {
        if (!ticked)
        {
            _ticked.Remove(name);
            return;
        }
        if (!AllowMultiSelection)
        {
            _ticked.Clear();
        }
        _ticked.Add(name);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "e-filemanager");
        builder.AddAttribute(2, "style", $"width:{Width ?? "100%"}");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "e-filemanager-title");
        builder.AddContent(5, RootAliasName);
        builder.CloseElement();
        builder.OpenComponent<CascadingValue<IFileManagerHost>>(6);
        builder.AddAttribute(7, "Value", this);
        builder.AddAttribute(8, "IsFixed", true);
        builder.AddAttribute(9, "ChildContent", ChildContent);
        builder.CloseComponent();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "e-toolbar");
        builder.OpenElement(12, "label");
        builder.AddContent(13, "Upload ");
        builder.OpenComponent<InputFile>(14);
        builder.AddAttribute(15, "multiple", AllowMultiSelection);
        builder.AddAttribute(16, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, UploadAsync));
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(17, "button");
        builder.AddAttribute(18, "type", "button");
        builder.AddAttribute(19, "class", "e-btn e-delete");
        builder.AddAttribute(20, "disabled", _ticked.Count == 0);
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteAsync));
        builder.AddContent(22, "Delete");
        builder.CloseElement();
        builder.CloseElement();

        if (_error != null)
        {
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "e-filemanager-error text-danger");
            builder.AddContent(25, _error);
            builder.CloseElement();
        }

        builder.OpenElement(26, "table");
        builder.AddAttribute(27, "class", "e-filemanager-files");
        builder.AddMarkupContent(28, "<thead><tr><th></th><th>Name</th><th>Size</th><th>Date modified</th><th></th></tr></thead>");
        builder.OpenElement(29, "tbody");
        foreach (var file in _files)
        {
            builder.OpenElement(30, "tr");
            builder.SetKey(file.Name);
            builder.OpenElement(31, "td");
            builder.OpenElement(32, "input");
            builder.AddAttribute(33, "type", "checkbox");
            builder.AddAttribute(34, "aria-label", $"Pick {file.Name}");
            builder.AddAttribute(35, "checked", _ticked.Contains(file.Name));
            builder.AddAttribute(36, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Tick(file.Name, e.Value is true)));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(37, "td");
            builder.AddAttribute(38, "class", "e-file-name");
            if (ShowThumbnail && ImageExtensions.Contains(Path.GetExtension(file.Name).ToLowerInvariant()))
            {
                builder.OpenElement(39, "img");
                builder.AddAttribute(40, "src", $"{Ajax?.GetImageUrl}?path=/{Uri.EscapeDataString(file.Name)}");
                builder.AddAttribute(41, "alt", "");
                builder.AddAttribute(42, "style", "max-height:2em");
                builder.CloseElement();
            }
            builder.AddContent(43, file.Name);
            builder.CloseElement();
            builder.OpenElement(44, "td");
            // The size is written as the raw byte count, such as 2048; Syncfusion's details view
            // shows it in KB or MB instead.
            builder.AddContent(45, file.Size);
            builder.CloseElement();
            builder.OpenElement(46, "td");
            builder.AddContent(47, file.DateModified.ToString("g"));
            builder.CloseElement();
            builder.OpenElement(48, "td");
            builder.OpenElement(49, "form");
            builder.AddAttribute(50, "method", "post");
            builder.AddAttribute(51, "action", Ajax?.DownloadUrl);
            builder.OpenElement(52, "input");
            builder.AddAttribute(53, "type", "hidden");
            builder.AddAttribute(54, "name", "downloadInput");
            builder.AddAttribute(55, "value", JsonSerializer.Serialize(Operation("download", file.Name)));
            builder.CloseElement();
            builder.OpenElement(56, "button");
            builder.AddAttribute(57, "type", "submit");
            builder.AddAttribute(58, "class", "e-btn e-download");
            builder.AddContent(59, "Download");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}

internal interface IFileManagerHost
{
    FileManagerAjaxSettings? Ajax { get; set; }
}

/// <summary>The service URLs of the file operations, handed to the enclosing SfFileManager; renders nothing.</summary>
public class FileManagerAjaxSettings : ComponentBase
{
    [CascadingParameter] private IFileManagerHost? Owner { get; set; }
    [Parameter] public string? Url { get; set; }
    [Parameter] public string? UploadUrl { get; set; }
    [Parameter] public string? DownloadUrl { get; set; }
    [Parameter] public string? GetImageUrl { get; set; }

    protected override void OnParametersSet()
    {
        if (Owner != null)
        {
            Owner.Ajax = this;
        }
    }
}

/// <summary>The folder tree pane's settings. The stand-in has no folder tree, so this renders nothing.</summary>
public class FileManagerNavigationPaneSettings : ComponentBase
{
    [Parameter] public bool Visible { get; set; } = true;
}
