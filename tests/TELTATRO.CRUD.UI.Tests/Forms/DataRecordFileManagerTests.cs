/*
 * Renders DataRecordFileManager against the CRUD service that FormsContext sets up. The first test
 * uploads one file for each of two new record IDs, then reopens the first record and checks that
 * it lists only its own file. The second re-renders with a blank RecordID and then a relative
 * NotesServiceUrl. Each bad value is reported through OnException as an ArgumentException that
 * names the parameter.
 */
using Bunit;
using Microsoft.AspNetCore.Components.Forms;
using TELTATRO.CRUD.Tests.Http;
using TELTATRO.CRUD.UI.Components;
using Xunit;

namespace TELTATRO.CRUD.UI.Tests.Forms;

public class DataRecordFileManagerTests : FormsContext
{
    private IRenderedComponent<DataRecordFileManager> Manager(string recordID) => Render<DataRecordFileManager>(p => p
        .Add(c => c.DataStoreName, Store).Add(c => c.DataListName, "Forms_Items").Add(c => c.RecordID, recordID).Add(c => c.NotesServiceUrl, CrudService.BaseUrl));

    /// <summary>
    /// Reads the file names the component lists, in rendered order.
    /// </summary>
    private static string[] Files(IRenderedComponent<DataRecordFileManager> cut) => cut.FindAll(".e-file-name").Select(n => n.TextContent).ToArray();

    [Fact]
    public void A_file_uploaded_for_a_record_is_listed_for_it_and_not_for_another()
    {
        string first = Guid.NewGuid().ToString(), second = Guid.NewGuid().ToString();
        foreach (var (record, name) in new[] { (first, "first.txt"), (second, "second.txt") })
        {
            var cut = Manager(record);
            cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("notes of " + record, name));
            // The upload and the refreshed list finish asynchronously, so the test polls until the
            // list holds just this file.
            cut.WaitForAssertion(() => Assert.Equal([name], Files(cut)), Wait);
        }

        var reopened = Manager(first);
        reopened.WaitForAssertion(() => Assert.Equal(["first.txt"], Files(reopened)), Wait);
    }

    [Fact]
    public void A_missing_record_or_a_bad_service_url_is_reported()
    {
        var errors = new List<Exception>();
        var cut = Render<DataRecordFileManager>(p => p.Add(c => c.DataStoreName, "Crud").Add(c => c.DataListName, "Forms_Items")
            .Add(c => c.RecordID, "R-7").Add(c => c.NotesServiceUrl, CrudService.BaseUrl).Add(c => c.OnException, e => errors.Add(e)));

        // Each re-render changes one parameter and keeps the others, so each bad value adds its
        // own error, in this order.
        cut.Render(p => p.Add(c => c.RecordID, ""));
        cut.Render(p => p.Add(c => c.NotesServiceUrl, "notes"));
        Assert.Equal(new[] { "RecordID", "NotesServiceUrl" },
            errors.Select(e => Assert.IsAssignableFrom<ArgumentException>(e.InnerException).ParamName));
    }
}
