/*
 * Renders the AddOne<Guid> form with bUnit over a MariaDB table that refers to a table of two
 * companies; the constructor creates both through FormsContext. The tests find inputs by id
 * prefix, wait for data that loads asynchronously and submit the form. They then check both the
 * rendered validation messages and the row written to the database. RecordSaved reports each save,
 * and its ID is parsed as a Guid to read the row back.
 */
using Bunit;
using TELTATRO.CRUD.UI.Components;
using TELTATRO.CRUD.UI.Components.Events;
using TELTATRO.CRUD.UI.Components.Model.Blocks;
using Xunit;

namespace TELTATRO.CRUD.UI.Tests.Forms;

public class AddOneTests : FormsContext
{
    private const string List = "forms_add";

    public AddOneTests() => Sql($@"
        DROP TABLE IF EXISTS {List}; DROP TABLE IF EXISTS forms_companies;
        CREATE TABLE {List} (`_id` varchar(64) PRIMARY KEY, FriendlyID varchar(64), Name varchar(64) NOT NULL, Email varchar(100), Qty int, `Company[forms_companies]` varchar(64));
        CREATE TABLE forms_companies (`_id` varchar(64) PRIMARY KEY, FriendlyID varchar(64), FriendlyName varchar(64));
        INSERT INTO forms_companies VALUES ('0c000000-0000-4000-8000-000000000001','acme','Acme'),('0c000000-0000-4000-8000-000000000002','globex','Globex');");

    [Fact]
    public async Task Shows_errors_of_touched_fields_only_then_saves_a_new_record_with_its_defaults_and_resets_the_form()
    {
        var saved = new List<RecordSavedEventArgs>();
        var cut = Render<AddOne<Guid>>(p => p
            .Add(c => c.DataStoreName, Store).Add(c => c.DataListName, List)
            .Add(c => c.ShowDataColumnsInGridColumns, "Name;Email(t=Email)|Qty(min=1)")
            .Add(c => c.DefaultValues, new Dictionary<string, object> { ["Qty"] = 3 })
            .Add(c => c.ValidationTiming, ValidationTiming.TouchedFields)
            .Add(c => c.RecordSaved, e => saved.Add(e)));
        // DefaultValues fills Qty with 3 only after the columns have loaded, so the test waits for
        // it.
        cut.WaitForAssertion(() => Assert.Equal("3", cut.Find("[id^='data_Qty-']").GetAttribute("value")), Wait);
        string[] Messages() => cut.FindAll(".validation-message").Select(m => m.TextContent).ToArray();

        // The email validation is not licensed (EditFieldValidator and its email validator as AddCRUDUIDependencies registers them).
        Assert.Equal("email", cut.Find("[id^='data_Email-']").GetAttribute("type"));
        // With TouchedFields, changing a value alone shows nothing. Leaving the field's row marks
        // the field touched, and only then is it validated.
        await cut.Find("[id^='data_Email-']").ChangeAsync("w@x.org");
        Assert.Empty(Messages());
        await cut.Find("[id^='row_Email-']").FocusOutAsync(new());
        Assert.Contains(Messages(), m => m.StartsWith("The email validation is not licensed"));
        Assert.Single(Messages());

        // Submitting validates every field, so the required Name reports even though it was never
        // touched, and no record is saved.
        await cut.Find("form").SubmitAsync();
        Assert.Contains("Name is required!", Messages());
        Assert.Empty(saved);

        await cut.Find("[id^='data_Name-']").ChangeAsync("Widget");
        // Clearing Email leaves nothing for the email validator to check, so the form can save.
        await cut.Find("[id^='data_Email-']").ChangeAsync("");
        await cut.Find("form").SubmitAsync();

        var added = Assert.Single(saved);
        Assert.True(added.IsNew);
        var row = (await Row(List, Guid.Parse(added.ID)))!;
        // The empty Email is stored as NULL, and Qty keeps its default of 3, which is read back as
        // a long.
        Assert.Equal(new object?[] { "Widget", null, 3L }, new[] { row["Name"], row["Email"], row["Qty"] });
        // After a save the form resets: Name empties, Qty returns to its default and the messages
        // clear.
        cut.WaitForAssertion(() => Assert.Equal("", cut.Find("[id^='data_Name-']").GetAttribute("value") ?? ""));
        Assert.Equal("3", cut.Find("[id^='data_Qty-']").GetAttribute("value"));
        Assert.Empty(Messages());

        await cut.Find("[id^='data_Name-']").ChangeAsync("Gadget");
        await cut.Find("form").SubmitAsync();
        Assert.Equal(2, saved.Count);
        // A second save from the reset form adds a new record with its own ID rather than updating
        // the first one.
        Assert.NotEqual(saved[0].ID, saved[1].ID);
    }

    [Fact]
    public async Task Saves_the_record_picked_from_a_foreign_key_list()
    {
        RecordSavedEventArgs? saved = null;
        var cut = Render<AddOne<Guid>>(p => p
            .Add(c => c.DataStoreName, Store).Add(c => c.DataListName, List)
            .Add(c => c.ShowDataColumnsInGridColumns, "Name;Company[forms_companies]")
            .Add(c => c.RecordSaved, e => saved = e));
        // The select holds the two company rows plus one further option; it is ready once all
        // three options exist.
        cut.WaitForAssertion(() => Assert.Equal(3, cut.FindAll("select[id^='data_Company-'] option").Count), Wait);

        await cut.Find("[id^='data_Name-']").ChangeAsync("Widget");
        // Each option carries a FriendlyID, and that value, not the _id, is what gets stored in
        // the row.
        await cut.Find("select[id^='data_Company-']").ChangeAsync("globex");
        await cut.Find("form").SubmitAsync();

        Assert.Equal("globex", (await Row(List, Guid.Parse(saved!.ID)))!["Company[forms_companies]"]);
    }

    [Fact]
    public void Without_a_layout_an_address_block_over_the_list_columns_loads()
    {
        Sql("DROP TABLE IF EXISTS forms_sites; CREATE TABLE forms_sites (`_id` varchar(64) PRIMARY KEY, FriendlyID varchar(64), Street varchar(64), City varchar(64));");
        var cut = Render<AddOne<Guid>>(p => p.Add(c => c.DataStoreName, Store).Add(c => c.DataListName, "forms_sites")
            .Add(c => c.AddressBlockModels, new[] { new AddressBlockModel { Address1ColumnName = "Street", CityColumnName = "City" } }));
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll("[id^='data_Street-']")), Wait);
        Assert.Empty(cut.FindAll(".error"));
    }
}
