// Stand-in for the files service that DataRecordFileManager (006) points the file manager at (its
// NotesServiceUrl; the service is not in this repository): the routes file-operations, upload,
// download and get-image under api/catalogs/{ds}/datalists/{dl}/{id}/files/, in the file manager's
// file-operations protocol reduced to read, delete, upload and download. Each record's files are kept
// in a folder per store, list and record under the setting FilesFolder (by default record-files under
// the app's content root, the build output).
using System.Text.Json;
using Microsoft.AspNetCore.StaticFiles;

namespace TELTATRO.CRUD.Service;

public static class RecordFiles
{
    private const string Route = "api/catalogs/{ds}/datalists/{dl}/{id}/files/";

    private sealed record FileOperation(string? Action, string? Path, string[]? Names);

    private static object Entry(FileSystemInfo item) => new
    {
        name = item.Name,
        size = item is FileInfo file ? file.Length : 0,
        dateModified = item.LastWriteTime,
        isFile = item is FileInfo,
        type = item.Extension,
        hasChild = false,
        filterPath = "/",
    };

    public static void MapRecordFiles(this WebApplication app)
    {
        var root = app.Configuration["FilesFolder"] ?? Path.Combine(app.Environment.ContentRootPath, "record-files");
        DirectoryInfo Folder(string ds, string dl, string id) => new(Path.Combine(root, ds, dl, id));
        FileInfo? Find(DirectoryInfo folder, string? name) =>
            new FileInfo(Path.Combine(folder.FullName, Path.GetFileName(name ?? ""))) is { Exists: true } file ? file : null;

        app.MapPost(Route + "file-operations", (string ds, string dl, string id, FileOperation operation) =>
        {
            var folder = Folder(ds, dl, id);
            switch (operation.Action)
            {
                case "read":
                    return Results.Json(new { cwd = Entry(folder), files = folder.Exists ? folder.GetFiles().Select(Entry) : [], error = (object?)null });
                case "delete":
                    var deleted = (operation.Names ?? []).Select(name => Find(folder, name)).OfType<FileInfo>().ToList();
                    deleted.ForEach(file => file.Delete());
                    return Results.Json(new { cwd = (object?)null, files = deleted.Select(Entry), error = (object?)null });
                default:
                    return Results.Json(new { cwd = (object?)null, files = (object?)null, error = new { code = "400", message = $"The action '{operation.Action}' is not supported" } });
            }
        });
        app.MapPost(Route + "upload", async (string ds, string dl, string id, HttpRequest request) =>
        {
            var folder = Folder(ds, dl, id);
            folder.Create();
            foreach (var upload in (await request.ReadFormAsync()).Files.GetFiles("uploadFiles"))
            {
                await using var stream = File.Create(Path.Combine(folder.FullName, Path.GetFileName(upload.FileName)));
                await upload.CopyToAsync(stream);
            }
        });
        app.MapPost(Route + "download", async (string ds, string dl, string id, HttpRequest request) =>
        {
            var operation = JsonSerializer.Deserialize<FileOperation>((await request.ReadFormAsync())["downloadInput"].ToString(), JsonSerializerOptions.Web);
            return Find(Folder(ds, dl, id), operation?.Names?.FirstOrDefault()) is { } file
                ? Results.File(file.FullName, "application/octet-stream", file.Name)
                : Results.NotFound();
        });
        app.MapGet(Route + "get-image", (string ds, string dl, string id, string path) =>
            Find(Folder(ds, dl, id), path) is { } file
                ? Results.File(file.FullName, new FileExtensionContentTypeProvider().TryGetContentType(file.Name, out var type) ? type : "application/octet-stream")
                : Results.NotFound());
    }
}
