/*
 * Exercises EditOne against a forms_edit table that is rebuilt with one Bolt row before every
 * test. Each test renders the form through Edit, changes inputs found by their data_<name>- ids,
 * submits, and reads the stored row back through Row. The layout string splits columns by '|' and
 * fields by ';', and per-field rules go in parentheses. The tests cover load and save with
 * role-based hiding, every validation rule, loading through a separate edit list, cancelling in
 * RecordBeforeSave, load and layout errors, and a JSON array edited in its dialog.
 */
using Bunit;
using TELTATRO.CRUD.UI.Components;
using TELTATRO.CRUD.UI.Components.Events;
using TELTATRO.CRUD.UI.Components.Model;
using Xunit;

namespace TELTATRO.CRUD.UI.Tests.Forms;

public class EditOneTests : FormsContext
{
    private const string List = "forms_edit";
    /// <summary>
    /// A fixed id for the seeded row, so every test loads and reads back the same record.
    /// </summary>
    private static readonly Guid Bolt = Guid.Parse("e0000000-0000-4000-8000-000000000001");

    /// <summary>
    /// xUnit makes a new instance for each test, so this constructor resets the table and its
    /// single row each time. The doubled quotes make Tags the JSON array ["red","blue"].
    /// </summary>
    public EditOneTests() => Sql($@"
        DROP TABLE IF EXISTS {List};
        CREATE TABLE {List} (`_id` varchar(64) PRIMARY KEY, FriendlyID varchar(64), Name varchar(64) NOT NULL, Email varchar(100),
          Website varchar(200), Qty int, Price decimal(10,2), Active bit, Code varchar(20), Due datetime, Tags varchar(400));
        INSERT INTO {List} VALUES ('{Bolt}','E-1','Bolt','bolt@x.org','https://x.org',5,2.50,1,'AB','2024-05-01','[""red"",""blue""]');");

    /// <summary>
    /// The record loads asynchronously and there is no form to query until the load has finished,
    /// so the helper waits for a form before returning.
    /// </summary>
    private IRenderedComponent<EditOne<Guid>> Edit(string layout, Action<ComponentParameterCollectionBuilder<EditOne<Guid>>>? more = null)
    {
        var cut = Render<EditOne<Guid>>(p =>
        {
            p.Add(c => c.DataStoreName, Store).Add(c => c.DataListName, List).Add(c => c.RecordID, Bolt)
             .Add(c => c.ShowDataColumnsInGridColumns, layout);
            more?.Invoke(p);
        });
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll("form")), Wait);
        return cut;
    }

    /// <summary>
    /// Inputs get ids of the form data_&lt;field&gt;-&lt;suffix&gt;, so a prefix match finds one
    /// without knowing the suffix.
    /// </summary>
    private static AngleSharp.Dom.IElement Field(IRenderedComponent<EditOne<Guid>> cut, string name) => cut.Find($"[id^='data_{name}-']");

    private static string[] Messages(IRenderedComponent<EditOne<Guid>> cut) =>
        cut.FindAll(".validation-message").Select(m => m.TextContent).ToArray();

    [Fact]
    public async Task Loads_the_record_into_its_layout_columns_hides_fields_by_role_and_saves_the_edits()
    {
        // The user holds only Stock. Qty, viewable by Stock, shows, while Price, viewable only by
        // Sales, is left out of the form.
        Auth.SetRoles("Stock");
        RecordBeforeSaveEventArgs? before = null;
        RecordSavedEventArgs? saved = null;
        // Two columns: Name and Email in the first, and Qty, Active and Price in the second.
        var cut = Edit("Name;Email|Qty;Active;Price", p => p
            .Add(c => c.FieldSecuritySpecifications, new[]
            {
                new ColumnSecuritySpecification("Price") { RolesWithViewRights = new[] { "Sales" } },
                new ColumnSecuritySpecification("Qty") { RolesWithViewRights = new[] { "Stock" } },
            })
            .Add(c => c.RecordBeforeSave, e => before = e)
            .Add(c => c.RecordSaved, e => saved = e));

        var first = cut.Find("#form-column_0");
        var second = cut.Find("#form-column_1");
        Assert.Equal("Bolt", first.QuerySelector("[id^='data_Name-']")!.GetAttribute("value"));
        Assert.Equal("5", second.QuerySelector("[id^='data_Qty-']")!.GetAttribute("value"));
        Assert.True(second.QuerySelector("[id^='data_Active-']")!.HasAttribute("checked"));
        Assert.Empty(cut.FindAll("[id^='data_Price-']"));

        await Field(cut, "Name").ChangeAsync("Big bolt");
        await Field(cut, "Qty").ChangeAsync("7");
        await Field(cut, "Active").ChangeAsync(false);
        await cut.Find("form").SubmitAsync();

        // The submit has finished only once the record is saved and RecordSaved raised.
        Assert.NotNull(saved);
        Assert.False(saved!.IsNew);
        Assert.Equal(Bolt.ToString(), saved.ID);
        Assert.Equal(Bolt.ToString(), before!.ID);
        var row = (await Row(List, Bolt))!;
        // The read returns Qty as a long and Price as a double, so the expected values use those
        // types. Email and the hidden Price were not edited and keep their stored values.
        Assert.Equal(new object[] { "Big bolt", 7L, false, "bolt@x.org", 2.5 }, new[] { row["Name"], row["Qty"], row["Active"], row["Email"], row["Price"] });
    }

    [Fact]
    public async Task Validates_every_rule_keeps_Save_disabled_and_writes_nothing_until_the_form_is_valid()
    {
        RecordSavedEventArgs? saved = null;
        // Website must be a url. Qty must be a number from 1 to 10. Code must be 2 to 5 characters
        // and match the capitals pattern, with v= giving its own message. Due must be a valid
        // date.
        var cut = Edit("Name;Email;Website(t=Url)|Qty(min=1|max=10);Code(min=2|max=5|r=^[A-Z]+$|v=Code takes capitals only);Due",
            p => p.Add(c => c.RecordSaved, e => saved = e));

        // Each change breaks one rule, five messages in all. 'ab' meets Code's length rule, so
        // only the pattern message shows for it.
        await Field(cut, "Name").ChangeAsync("");
        await Field(cut, "Website").ChangeAsync("not a url");
        await Field(cut, "Qty").ChangeAsync("abc");
        await Field(cut, "Code").ChangeAsync("ab");
        await Field(cut, "Due").ChangeAsync("1700-01-01");
        var messages = Messages(cut);
        Assert.Equal(5, messages.Length);
        Assert.Contains("Name is required!", messages);
        Assert.Contains("Website is not a valid url!", messages);
        Assert.Contains("Qty is not a number!", messages);
        Assert.Contains("Code takes capitals only", messages);
        Assert.Contains("Invalid date!", messages);
        // Save stays disabled while the form holds any error.
        Assert.Contains("disabled", cut.Find("button[type=submit].btn-primary").ClassName);

        // These values hit the bounds from both sides: 11 > 10 and 'A' has length 1 < 2; then 0 <
        // 1 and 'ABCDEF' has length 6 > 5.
        await Field(cut, "Qty").ChangeAsync("11");
        await Field(cut, "Code").ChangeAsync("A");
        Assert.Contains("Qty is bigger than the allowed value (10)!", Messages(cut));
        Assert.Contains("Code is shorter than the required length (2)!", Messages(cut));
        await Field(cut, "Qty").ChangeAsync("0");
        await Field(cut, "Code").ChangeAsync("ABCDEF");
        Assert.Contains("Qty is less than the allowed value (1)!", Messages(cut));
        Assert.Contains("Code is longer than the allowed length (5)!", Messages(cut));

        // An invalid form raises no RecordSaved and the stored Name is still Bolt.
        await cut.Find("form").SubmitAsync();
        Assert.Null(saved);
        Assert.Equal("Bolt", (await Row(List, Bolt))!["Name"]);

        await Field(cut, "Name").ChangeAsync("Nut");
        await Field(cut, "Email").ChangeAsync("nut@x.org");
        await Field(cut, "Website").ChangeAsync("https://nut.example.org");
        // 10 sits on the max bound and is accepted, and 'NUT' meets both the length rule and the
        // pattern.
        await Field(cut, "Qty").ChangeAsync("10");
        await Field(cut, "Code").ChangeAsync("NUT");
        await Field(cut, "Due").ChangeAsync("2025-02-03");
        Assert.Empty(Messages(cut));
        await cut.Find("form").SubmitAsync();

        Assert.NotNull(saved);
        var row = (await Row(List, Bolt))!;
        // The date-only input reads back as a DateTime at midnight.
        Assert.Equal(new object[] { "Nut", "nut@x.org", "https://nut.example.org", 10L, "NUT", new DateTime(2025, 2, 3) },
            new[] { row["Name"], row["Email"], row["Website"], row["Qty"], row["Code"], row["Due"] });
    }

    [Fact]
    public void With_an_edit_list_the_record_is_loaded_from_it()
    {
        // The view upper-cases Name, so seeing 'Bolt' rather than 'BOLT' shows that the record was
        // loaded from DataListNameForEdit.
        Sql($"CREATE OR REPLACE VIEW forms_edit_shown AS SELECT `_id`, FriendlyID, UPPER(Name) AS Name FROM {List};");
        var cut = Render<EditOne<Guid>>(p => p.Add(c => c.DataStoreName, Store).Add(c => c.DataListName, "forms_edit_shown")
            .Add(c => c.DataListNameForEdit, List).Add(c => c.RecordID, Bolt).Add(c => c.ShowDataColumnsInGridColumns, "Name"));
        cut.WaitForAssertion(() => Assert.Equal("Bolt", Field(cut, "Name").GetAttribute("value")), Wait);
    }

    [Fact]
    public async Task RecordBeforeSave_can_cancel_the_save_and_a_missing_record_or_layout_is_reported()
    {
        // The handler reads cancel each time it runs, so setting it to false later lets the second
        // submit save.
        var cancel = true;
        var canceled = 0;
        RecordSavedEventArgs? saved = null;
        var cut = Edit("Name", p => p
            .Add(c => c.RecordBeforeSave, e => e.Cancelled = cancel)
            .Add(c => c.Canceled, () => canceled++)
            .Add(c => c.RecordSaved, e => saved = e));

        await Field(cut, "Name").ChangeAsync("Washer");
        await cut.Find("form").SubmitAsync();
        Assert.Equal(1, canceled);
        Assert.Null(saved);
        Assert.Equal("Bolt", (await Row(List, Bolt))!["Name"]);
        cancel = false;
        await cut.Find("form").SubmitAsync();
        Assert.Equal("Washer", (await Row(List, Bolt))!["Name"]);

        // A fresh Guid matches no row, so the component shows the not-found error and renders no
        // form.
        var missing = Render<EditOne<Guid>>(p => p.Add(c => c.DataStoreName, Store).Add(c => c.DataListName, List)
            .Add(c => c.RecordID, Guid.NewGuid()).Add(c => c.ShowDataColumnsInGridColumns, "Name"));
        missing.WaitForAssertion(() => Assert.Contains("Record was not found.", missing.Find(".error").TextContent), Wait);
        Assert.Empty(missing.FindAll("form"));

        // A five-column layout is refused with the layout error, where the two-column layouts
        // above render.
        var tooWide = Render<EditOne<Guid>>(p => p.Add(c => c.DataStoreName, Store).Add(c => c.DataListName, List)
            .Add(c => c.RecordID, Bolt).Add(c => c.ShowDataColumnsInGridColumns, "Name|Email|Qty|Code|Due"));
        tooWide.WaitForAssertion(() => Assert.Contains("Sorry, we couldn't show the form", tooWide.Find(".error").TextContent), Wait);
    }

    [Fact]
    public async Task A_JSON_array_value_is_edited_in_its_dialog_and_saved()
    {
        var cut = Edit("Name;Tags");
        var tags = Field(cut, "Tags");
        // A JSON array value makes the input read-only, so it can be changed only through the
        // dialog that the Edit button opens.
        Assert.True(tags.HasAttribute("readonly"));

        await cut.FindAll("button").Single(b => b.TextContent.StartsWith("Edit")).ClickAsync(new());
        var dialog = cut.Find("[role=dialog]");
        // The dialog preselects each item of the stored array.
        Assert.Equal(new[] { "red", "blue" }, dialog.QuerySelectorAll("option[selected]").Select(o => o.GetAttribute("value")));
        // The text typed and added with Add joins the list. Save writes the whole array back to
        // the field as JSON and closes the dialog.
        await cut.Find("[role=dialog] input[type=text]").InputAsync("green");
        await cut.FindAll("[role=dialog] button").Single(b => b.TextContent == "Add").ClickAsync(new());
        await cut.FindAll("[role=dialog] button").Single(b => b.TextContent == "Save").ClickAsync(new());

        Assert.Empty(cut.FindAll("[role=dialog]"));
        // Compact JSON with no spaces, with the new item last.
        Assert.Equal("[\"red\",\"blue\",\"green\"]", Field(cut, "Tags").GetAttribute("value"));
        await cut.Find("form").SubmitAsync();
        Assert.Equal("[\"red\",\"blue\",\"green\"]", (await Row(List, Bolt))!["Tags"]);
    }
}
