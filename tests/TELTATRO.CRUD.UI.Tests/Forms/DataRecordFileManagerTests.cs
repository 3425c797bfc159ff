using Bunit;
using TELTATRO.CRUD.UI.Components;
using Xunit;

namespace TELTATRO.CRUD.UI.Tests.Forms;

public class DataRecordFileManagerTests : FormsContext
{
    [Fact]
    public void Points_the_file_manager_at_the_record_s_file_service_urls_and_reports_a_missing_record_or_bad_url()
    {
        var errors = new List<Exception>();
        var cut = Render<DataRecordFileManager>(p => p.Add(c => c.DataStoreName, "Crud").Add(c => c.DataListName, "Forms_Items")
            .Add(c => c.RecordID, "R-7").Add(c => c.NotesServiceUrl, "https://notes.example.org/").Add(c => c.OnException, e => errors.Add(e)));

        const string files = "https://notes.example.org/api/catalogs/crud/datalists/forms_items/r-7/files/";
        Assert.Equal("Files", cut.Find(".e-filemanager-title").TextContent);
        Assert.Equal(new[] { files + "file-operations", files + "upload", files + "download", files + "get-image" },
            cut.FindAll(".e-filemanager-urls dd").Select(d => d.TextContent));

        cut.Render(p => p.Add(c => c.RecordID, ""));
        cut.Render(p => p.Add(c => c.NotesServiceUrl, "notes"));
        Assert.Equal(new[] { "RecordID", "NotesServiceUrl" },
            errors.Select(e => Assert.IsAssignableFrom<ArgumentException>(e.InnerException).ParamName));
        Assert.Equal(files + "upload", cut.FindAll(".e-filemanager-urls dd")[1].TextContent);
    }
}
