/*
 * Renders OneRecord over a forms_view table that is rebuilt with one Lamp row before each test,
 * laid out in two columns by one shared layout string. The tests look the record up by RecordID
 * and by FriendlyID. They check how the currency, e-mail, web link and image columns are shown,
 * and that a missing FriendlyID is both displayed and reported. With Editable set, they open an
 * edit dialog whose save updates both the view and the stored row.
 */
using Bunit;
using TELTATRO.CRUD.UI.Components;
using Xunit;

namespace TELTATRO.CRUD.UI.Tests.Forms;

public class OneRecordTests : FormsContext
{
    private const string List = "forms_view";
    private static readonly Guid Lamp = Guid.Parse("f0000000-0000-4000-8000-000000000001");

    public OneRecordTests() => Sql($@"
        DROP TABLE IF EXISTS {List};
        CREATE TABLE {List} (`_id` varchar(64) PRIMARY KEY, FriendlyID varchar(64), Name varchar(64) NOT NULL, Email varchar(100),
          Website varchar(200), Price decimal(10,2), Photo varchar(300));
        INSERT INTO {List} VALUES ('{Lamp}','V-1','Lamp','lamp@x.org','https://lamp.example.org',12.50,'https://img.example.org/lamp.png');");

    /// <summary>
    /// Loading is asynchronous and the missing-record test expects an error instead of data, so the
    /// helper waits for either a Name value or an error.
    /// </summary>
    private IRenderedComponent<OneRecord<Guid>> View(Action<ComponentParameterCollectionBuilder<OneRecord<Guid>>> parameters)
    {
        var cut = Render<OneRecord<Guid>>(p =>
        {
            p.Add(c => c.DataStoreName, Store).Add(c => c.DataListName, List).Add(c => c.ShowDataColumnsInGridColumns, "Name;Price|Email;Website;Photo");
            parameters(p);
        });
        cut.WaitForAssertion(() => Assert.True(cut.FindAll("[id^='data_Name-']").Any() || cut.FindAll(".error").Any()), Wait);
        return cut;
    }

    /// <summary>
    /// The shown text is trimmed so whitespace around the value in the markup does not affect the
    /// comparison.
    /// </summary>
    private static string Shown(IRenderedComponent<OneRecord<Guid>> cut, string name) => cut.Find($"[id^='data_{name}-']").TextContent.Trim();

    [Fact]
    public void Shows_a_record_by_id_in_its_layout_columns_with_currency_image_mail_and_link_formatting()
    {
        var cut = View(p => p.Add(c => c.RecordID, Lamp));

        Assert.Equal("Lamp", cut.Find("#data-column_0 [id^='data_Name-']").TextContent.Trim());
        // The expected text is 12.5 in the current culture's currency format, so the check holds
        // whatever culture the tests run under.
        Assert.Equal(12.5.ToString("C"), Shown(cut, "Price"));
        Assert.Equal("mailto:lamp@x.org", cut.Find("#data-column_1 [id^='data_Email-'] a").GetAttribute("href"));
        var link = cut.Find("[id^='data_Website-'] a");
        Assert.Equal(("https://lamp.example.org", "_blank"), (link.GetAttribute("href"), link.GetAttribute("target")));
        Assert.Equal("https://img.example.org/lamp.png", cut.Find("[id^='data_Photo-'] img").GetAttribute("src"));
        // Without Editable, no button is rendered.
        Assert.Empty(cut.FindAll("button"));
    }

    [Fact]
    public void Finds_a_record_by_FriendlyID_and_reports_one_that_does_not_exist()
    {
        Assert.Equal("Lamp", Shown(View(p => p.Add(c => c.FriendlyID, "V-1")), "Name"));

        Exception? reported = null;
        var missing = View(p => p.Add(c => c.FriendlyID, "V-404").Add(c => c.OnException, e => reported = e));
        // A FriendlyID that matches no row gives the generic load error on screen and also raises
        // OnException.
        Assert.Equal("Sorry, we couldn't load the record because an error occurred!", missing.Find(".error").TextContent);
        Assert.NotNull(reported);
    }

    [Fact]
    public async Task Editable_opens_the_record_in_an_edit_dialog_whose_save_updates_the_view()
    {
        var cut = View(p => p.Add(c => c.RecordID, Lamp).Add(c => c.Editable, true));

        await cut.Find("button.btn-primary").ClickAsync(new());
        Assert.Contains("Details of", cut.Find("[role=dialog] .e-dlg-header").TextContent);
        // The dialog loads the record itself, so the test waits for the value before editing it.
        cut.WaitForAssertion(() => Assert.Equal("Lamp", cut.Find("[role=dialog] input[id^='data_Name-']").GetAttribute("value")), Wait);
        await cut.Find("[role=dialog] input[id^='data_Name-']").ChangeAsync("Desk lamp");
        await cut.Find("[role=dialog] form").SubmitAsync();

        // After the save the dialog closes and the view shows the new name, which is also the
        // stored one.
        Assert.Empty(cut.FindAll("[role=dialog]"));
        Assert.Equal("Desk lamp", Shown(cut, "Name"));
        Assert.Equal("Desk lamp", (await Row(List, Lamp))!["Name"]);
    }
}
