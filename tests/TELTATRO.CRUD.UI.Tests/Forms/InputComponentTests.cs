/*
 * Renders each input component on its own, sets its parameters, and checks both the markup it
 * produces and what its ValueChanged or other callback reports when the input changes. The first
 * test covers the text, JSON-array text, number, currency, text area, rich text and address
 * inputs. The second covers the date field's conversion and error reporting, the checkbox, and
 * image upload and removal. The third covers the foreign-key select, which reads its options from
 * two tables created just before the render.
 */
using Bunit;
using Microsoft.AspNetCore.Components.Forms;
using TELTATRO.CRUD.UI.Components.BlockComponents;
using TELTATRO.CRUD.UI.Components.EditFields;
using TELTATRO.CRUD.UI.Components.InputComponents;
using TELTATRO.CRUD.UI.Components.InputComponents.Model;
using TELTATRO.CRUD.UI.Components.Model.Blocks;
using Xunit;

namespace TELTATRO.CRUD.UI.Tests.Forms;

public class InputComponentTests : FormsContext
{
    [Fact]
    public async Task Text_number_currency_text_area_rich_text_and_address_inputs_report_what_is_typed()
    {
        // Each callback writes into these locals, so each assertion sees the last value reported.
        object? text = null, number = null, currency = null, area = null;
        string? rich = null;
        (string, object)? address = null;
        (string, string, string)? editClicked = null;

        // The decimal MaxLength 20 renders as the maxlength attribute "20", and the Email input
        // type renders as type=email.
        var textField = Render<TextField>(p => p.Add(c => c.ID, "t").Add(c => c.Value, "a").Add(c => c.HtmlInputType, DataInputType.Email)
            .Add(c => c.MaxLength, 20m).Add(c => c.ValueChanged, v => text = v));
        Assert.Equal(("email", "a", "20"), (textField.Find("input").GetAttribute("type"), textField.Find("input").GetAttribute("value"), textField.Find("input").GetAttribute("maxlength")));
        await textField.Find("input").ChangeAsync("b");
        Assert.Equal("b", text);

        // A JSON array value makes the input read-only. With AllowEdit set, a button reports the
        // value, the friendly name and the field name as one tuple.
        var arrayField = Render<TextField>(p => p.Add(c => c.Value, "[\"x\",\"y\"]").Add(c => c.AllowEdit, true)
            .Add(c => c.FriendlyName, "Tags").Add(c => c.FieldName, "Tags").Add(c => c.OnEditIconClick, v => editClicked = v));
        Assert.True(arrayField.Find("input").HasAttribute("readonly"));
        await arrayField.Find("button").ClickAsync(new());
        Assert.Equal(("[\"x\",\"y\"]", "Tags", "Tags"), editClicked);

        var numberField = Render<NumberField>(p => p.Add(c => c.HtmlInputType, DataInputType.Number).Add(c => c.Value, 5).Add(c => c.Min, 1m)
            .Add(c => c.ValueChanged, v => number = v));
        Assert.Equal(("number", "5", "1"), (numberField.Find("input").GetAttribute("type"), numberField.Find("input").GetAttribute("value"), numberField.Find("input").GetAttribute("min")));
        await numberField.Find("input").ChangeAsync("7");
        // NumberField reports the typed text "7" as it is, not a parsed number.
        Assert.Equal("7", number);

        // CurrencyField shows a $ prefix before the input and, like NumberField, reports the typed
        // text as a string.
        var currencyField = Render<CurrencyField>(p => p.Add(c => c.Value, "2.50").Add(c => c.ValueChanged, v => currency = v));
        Assert.Equal("$", currencyField.Find(".input-group-text").TextContent);
        await currencyField.Find("input").ChangeAsync("12.5");
        Assert.Equal("12.5", currency);

        // Height becomes an inline pixel style: 80 gives height:80px.
        var areaField = Render<TextAreaField>(p => p.Add(c => c.Rows, 4).Add(c => c.Height, 80).Add(c => c.ValueChanged, v => area = v));
        Assert.Equal(("4", "height:80px"), (areaField.Find("textarea").GetAttribute("rows"), areaField.Find("textarea").GetAttribute("style")));
        await areaField.Find("textarea").ChangeAsync("two\nlines");
        Assert.Equal("two\nlines", area);

        // An empty value with IsRequired set marks the wrapper div is-invalid before any edit.
        var editor = Render<RichTextEditor>(p => p.Add(c => c.Value, "").Add(c => c.IsRequired, true).Add(c => c.ValueChanged, v => rich = v));
        Assert.Equal("is-invalid", editor.Find("div").ClassName);
        await editor.Find("textarea").ChangeAsync("<p>Hi</p>");
        Assert.Equal("<p>Hi</p>", rich);

        // Street2 is null and State has no key. The model maps each address part to a key of this
        // dictionary.
        var record = new Dictionary<string, object> { ["Street"] = "1 Main St", ["Street2"] = null!, ["City"] = "Springfield" };
        var block = Render<AddressBlock>(p => p.Add(c => c.ComponentID, "a").Add(c => c.Record, record)
            .Add(c => c.AddressBlockModel, new AddressBlockModel { AddressHeaderText = "Home", Address1ColumnName = "Street", Address2ColumnName = "Street2", CityColumnName = "City", StateColumnName = "State", IsRequired = true })
            .Add(c => c.ValueChanged, v => address = v));
        Assert.Equal("Home", block.Find("#label_AddressBlock-a").TextContent);
        Assert.Equal(("1 Main St", "Springfield"), (block.Find("#data_Address1-a").GetAttribute("value"), block.Find("#data_City-a").GetAttribute("value")));
        // The required block flags the empty Address2 input with border-danger.
        Assert.Contains("border-danger", block.Find("#data_Address2-a").ClassName);
        Assert.Empty(block.FindAll("#data_State-a"));
        await block.Find("#data_City-a").ChangeAsync("Shelbyville");
        // The change is reported with the record's column name, City, not the input id.
        Assert.Equal(("City", (object)"Shelbyville"), address);
    }

    [Fact]
    public async Task Date_bool_and_image_inputs_convert_their_values()
    {
        var dates = new List<DateTime?>();
        Exception? dateError = null;
        // Every reported value is collected, so the order of the reports can be checked.
        var dateField = Render<DateField>(p => p.Add(c => c.Value, new DateTime(2024, 5, 1)).Add(c => c.ValueChanged, v => dates.Add(v))
            .Add(c => c.OnException, e => dateError = e));
        Assert.Equal("2024-05-01", dateField.Find("input[type=date]").GetAttribute("value"));
        await dateField.Find("input").ChangeAsync("2024-06-02");
        // The button brings back the value the field was given, so the list holds 2024-06-02 and
        // then 2024-05-01.
        await dateField.Find("button").ClickAsync(new());
        Assert.Equal(new DateTime?[] { new DateTime(2024, 6, 2), new DateTime(2024, 5, 1) }, dates);
        // A value that is not a date is passed to OnException as an ArgumentException naming
        // Value, both on a re-render and on a first render.
        dateField.Render(p => p.Add(c => c.Value, "not a date"));
        Assert.Equal("Value", Assert.IsType<ArgumentException>(dateError).ParamName);
        Exception? firstRenderError = null;
        Render<DateField>(p => p.Add(c => c.Value, "not a date").Add(c => c.OnException, e => firstRenderError = e));
        Assert.IsType<ArgumentException>(firstRenderError);

        bool? flag = null;
        var boolField = Render<BoolField>(p => p.Add(c => c.ID, "b").Add(c => c.Value, true).Add(c => c.Text, "Active").Add(c => c.ValueChanged, v => flag = v));
        Assert.True(boolField.Find("#b").HasAttribute("checked"));
        Assert.Equal("Active", boolField.Find(".e-label").TextContent);
        await boolField.Find("#b").ChangeAsync(false);
        Assert.False(flag);

        var image = new List<string?>();
        // The bytes are uploaded as p.png. The control reports them as Base64 text and shows them
        // in an image/png data URL.
        var png = new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
        var imageControl = Render<ImageControl>(p => p.Add(c => c.ValueChanged, v => image.Add(v)));
        Assert.Empty(imageControl.FindAll("img"));
        imageControl.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(png, "p.png"));
        // The upload finishes asynchronously, so the test waits for exactly one reported value.
        imageControl.WaitForAssertion(() => Assert.Equal(Convert.ToBase64String(png), Assert.Single(image)));
        Assert.Equal("data:image/png;base64," + Convert.ToBase64String(png), imageControl.Find("img").GetAttribute("src"));
        await imageControl.Find("a.remove-image").ClickAsync(new());
        // Removing the image reports an empty or null value and takes the img out of the markup.
        Assert.True(string.IsNullOrEmpty(image[^1]));
        Assert.Empty(imageControl.FindAll("img"));
    }

    [Fact]
    public async Task ForeignKeySelectField_offers_the_referenced_records_and_reports_the_chosen_or_the_blank_one()
    {
        // The referencing column's name carries the referenced table in brackets, and the
        // ForeignKey parameter gives the same name.
        Sql(@"
            DROP TABLE IF EXISTS forms_fk; DROP TABLE IF EXISTS forms_owners;
            CREATE TABLE forms_owners (`_id` varchar(64) PRIMARY KEY, FriendlyID varchar(64), FriendlyName varchar(64));
            INSERT INTO forms_owners VALUES ('0a000000-0000-4000-8000-000000000001','bob','Bob Jones'),('0a000000-0000-4000-8000-000000000002','ann','Ann Smith');
            CREATE TABLE forms_fk (`_id` varchar(64) PRIMARY KEY, FriendlyID varchar(64), `Owner[forms_owners]` varchar(64));");
        var picked = new List<SelectListItem?>();
        var cut = Render<ForeignKeySelectField>(p => p.Add(c => c.DataStoreName, Store).Add(c => c.DataListName, "forms_fk")
            .Add(c => c.ForeignKey, "Owner[forms_owners]").Add(c => c.Value, "bob").Add(c => c.SelectedItemChanged, i => picked.Add(i)));
        // Three options are expected: a blank one plus the two owners, after the asynchronous
        // load.
        cut.WaitForAssertion(() => Assert.Equal(3, cut.FindAll("option").Count), Wait);

        // Options show FriendlyName sorted by it, with the blank first. Each option's value is the
        // FriendlyID, so 'bob' preselects Bob Jones.
        Assert.Equal(new[] { "", "Ann Smith", "Bob Jones" }, cut.FindAll("option").Select(o => o.TextContent));
        Assert.Equal("bob", cut.Find("option[selected]").GetAttribute("value"));
        await cut.Find("select").ChangeAsync("ann");
        // Choosing the blank option still reports an item, whose FriendlyID is null, rather than a
        // null item.
        await cut.Find("select").ChangeAsync("");

        Assert.Equal(2, picked.Count);
        // The reported item carries both the FriendlyID and the record's _id.
        Assert.Equal(("ann", "0a000000-0000-4000-8000-000000000002"), (picked[0]!.FriendlyID, picked[0]!.ID));
        Assert.NotNull(picked[1]);
        Assert.Null(picked[1]!.FriendlyID);
    }
}
