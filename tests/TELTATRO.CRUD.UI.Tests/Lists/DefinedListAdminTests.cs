/*
 * These tests render DefinedListAdmin with bUnit over a MariaDB DefinedList table and reset only
 * the ListsColour and ListsSize rows before each test. Each test renders the admin through Admin.
 * It then calls Editor, which waits until the nested DataGrid's Value column shows the expected
 * values, because rows load asynchronously. Changes made in the UI are checked in the rendered
 * grid and, where they must persist, by querying the table directly. Collection("DataGrid") stops
 * xUnit from running these tests in parallel with other tests in that collection.
 */
using Bunit;
using TELTATRO.CRUD.Tests.MySql;
using TELTATRO.CRUD.UI.Components;
using TELTATRO.CRUD.UI.Components.Model;
using TELTATRO.CRUD.UI.Tests.Grid;
using Xunit;

namespace TELTATRO.CRUD.UI.Tests.Lists;

/// <summary>
/// DefinedListAdmin and its DefinedListEditor over the shared "DefinedList" table of the CRUD
/// service stand-in; only rows of the types ListsColour and ListsSize are touched.
/// </summary>
[Collection("DataGrid")]
public class DefinedListAdminTests : GridTestContext
{
    /// <summary>
    /// One group with two options. ListsColour comes first, so it is the type the admin shows on
    /// first render (Blue, Red).
    /// </summary>
    private static readonly DefinedListTypeGroup[] Groups =
    [
        new("Looks", [new DefinedListTypeOption("Colour", "ListsColour"), new DefinedListTypeOption("Size", "ListsSize")]),
    ];

    /// <summary>
    /// xUnit builds a new instance for every test, so this reset runs before each one. Red is
    /// seeded with sort 2 and Blue with sort 1, the reverse of insertion order, so seeing Blue
    /// before Red proves the grid sorts.
    /// </summary>
    public DefinedListAdminTests() => MariaDb.Execute(@"
        CREATE TABLE IF NOT EXISTS DefinedList (`_id` varchar(64) PRIMARY KEY, FriendlyID varchar(64), DefinedListType varchar(64), DefinedListValue varchar(64), DefinedListDescription varchar(256), DefinedListDefault bit, DefinedListSort int, DateUpdated datetime, IsArchived bit);
        ALTER TABLE DefinedList ADD COLUMN IF NOT EXISTS IsArchived bit;
        DELETE FROM DefinedList WHERE DefinedListType IN ('ListsColour', 'ListsSize');
        INSERT INTO DefinedList (`_id`, FriendlyID, DefinedListType, DefinedListValue, DefinedListSort) VALUES
          (UUID(), 'ListsColour Red', 'ListsColour', 'Red', 2), (UUID(), 'ListsColour Blue', 'ListsColour', 'Blue', 1), (UUID(), 'ListsSize Small', 'ListsSize', 'Small', 1);");

    /// <summary>
    /// A null groups argument falls back to Groups, so null TypeGroups cannot be rendered through
    /// this helper; the fallback test uses cut.Render for that.
    /// </summary>
    private IRenderedComponent<DefinedListAdmin> Admin(bool showGridAddButton = true, IReadOnlyList<DefinedListTypeGroup>? groups = null) =>
        Render<DefinedListAdmin>(p => p
            .Add(a => a.DataStoreName, Store)
            .Add(a => a.TypeGroups, groups ?? Groups)
            .Add(a => a.CreatedByUserName, "tester")
            .Add(a => a.ShowGridAddButton, showGridAddButton));

    /// <summary>The editor's grid, once its rows are drawn and the markup has settled.</summary>
    private static IRenderedComponent<DataGrid<Guid>> Editor(IRenderedComponent<DefinedListAdmin> cut, params string[] values)
    {
        // The grid is looked up inside the retried assertion, so a grid that is missing or not yet
        // filled fails only that attempt until Wait runs out.
        cut.WaitForAssertion(() => Assert.Equal(values, Column(cut.FindComponent<DataGrid<Guid>>(), "Value")), Wait);
        var grid = cut.FindComponent<DataGrid<Guid>>();
        Settle(grid);
        return grid;
    }

    [Fact]
    public void A_type_picked_from_the_groups_lists_its_values_in_sort_order()
    {
        var cut = Admin();
        // Option labels come from the option names, grouped under an optgroup labelled with the
        // group name.
        Assert.Equal(["Colour", "Size"], cut.FindAll("optgroup[label=Looks] option").Select(o => o.TextContent));
        Editor(cut, "Blue", "Red");

        cut.Find("select").Change("ListsSize");

        var grid = Editor(cut, "Small");
        Assert.Equal("ListsSize", grid.Instance.FriendlyDataListName);
        // A sorted column's header carries a ▲ or ▼ arrow, so arrows are trimmed before comparing
        // header text.
        Assert.Equal(["Value", "Description", "Is Default?", "Sort Order", "Is Archived", "Actions"], cut.FindAll("th.e-headercell").Select(h => h.TextContent.Trim().TrimEnd('▲', '▼').Trim()));
    }

    [Fact]
    public void A_value_added_under_the_picked_type_is_saved_with_its_FriendlyID_and_DateUpdated()
    {
        var cut = Admin();
        var grid = Editor(cut, "Blue", "Red");

        grid.Find("button.b3-data-grid__btn-add").Click();
        // Waiting for the value input keeps the test from typing before the add dialog has
        // rendered.
        grid.WaitForElement("input[id^='data_DefinedListValue']", Wait);
        Settle(grid);
        grid.Find("input[id^='data_DefinedListValue']").Change("Green");
        grid.Find("input[id^='data_DefinedListSort']").Change("3");
        grid.Find(".e-edit-dialog form").Submit();

        Editor(cut, "Blue", "Red", "Green");
        // CONCAT_WS joins type, FriendlyID, sort and a 1/0 flag for a DateUpdated within the last
        // hour against UTC. The FriendlyID "ListsColour Green" is the type and value joined by a
        // space, like the seeded rows.
        Assert.Equal(["ListsColour|ListsColour Green|3|1"], Query(
            "SELECT CONCAT_WS('|', DefinedListType, FriendlyID, DefinedListSort, DateUpdated > UTC_TIMESTAMP() - INTERVAL 1 HOUR) FROM DefinedList WHERE DefinedListValue = 'Green' AND DefinedListType LIKE 'Lists%'"));
    }

    [Fact]
    public void A_value_edited_in_the_editor_is_saved_with_DateUpdated_stamped()
    {
        var cut = Admin();
        var grid = Editor(cut, "Blue", "Red");
        // Seeded rows have a null DateUpdated, so the later check proves that the edit stamped it.
        Assert.Equal([""], Query("SELECT COALESCE(DateUpdated, '') FROM DefinedList WHERE DefinedListType = 'ListsColour' AND DefinedListValue = 'Red'"));

        Row(grid, "Red").QuerySelector("button.b3-cmd-builtin-edit")!.Click();
        // Waiting until the input holds Red confirms the Red row is the one in edit mode.
        grid.WaitForAssertion(() => Assert.Equal("Red", grid.Find("input[id^='data_DefinedListValue']").GetAttribute("value")), Wait);
        Settle(grid);
        grid.Find("input[id^='data_DefinedListValue']").Change("Crimson");
        Row(grid, "Red").QuerySelector("button.b3-cmd-builtin-save")!.Click();

        Editor(cut, "Blue", "Crimson");
        Assert.Equal(["1"], Query("SELECT DateUpdated > UTC_TIMESTAMP() - INTERVAL 1 HOUR FROM DefinedList WHERE DefinedListType = 'ListsColour' AND DefinedListValue = 'Crimson'"));
    }

    [Fact]
    public async Task Without_the_add_button_BeginAdd_still_opens_the_add_form()
    {
        var cut = Admin(showGridAddButton: false);
        var grid = Editor(cut, "Blue", "Red");
        Assert.Empty(grid.FindAll("button.b3-data-grid__btn-add"));
        Assert.NotEmpty(grid.FindAll("button.b3-cmd-builtin-edit"));

        // BeginAdd changes component state, so it runs through the renderer's dispatcher.
        await cut.InvokeAsync(() => cut.Instance.BeginAdd());

        // The new row is pre-filled with the picked type and cannot be changed.
        grid.WaitForAssertion(() => Assert.Equal("ListsColour", grid.Find("input[id^='data_DefinedListType']").GetAttribute("value")), Wait);
        Assert.True(grid.Find("input[id^='data_DefinedListType']").HasAttribute("readonly"));
    }

    [Fact]
    public void The_pick_falls_back_to_the_first_type_offered_and_no_types_show_no_editor()
    {
        var cut = Admin();
        cut.Find("select").Change("ListsSize");
        Editor(cut, "Small");

        // A group with null options gets no optgroup. Because ListsSize is no longer offered, the
        // pick falls back to the first offered type, ListsColour.
        cut.Render(p => p.Add(a => a.TypeGroups, [new DefinedListTypeGroup("None", null!), new("Colours", [new DefinedListTypeOption("Colour", "ListsColour")])]));
        Editor(cut, "Blue", "Red");
        Assert.Equal(["Colours"], cut.FindAll("optgroup").Select(g => g.GetAttribute("label")));

        // The cast gives Add a typed null for the parameter.
        cut.Render(p => p.Add(a => a.TypeGroups, (IReadOnlyList<DefinedListTypeGroup>?)null));
        Assert.Empty(cut.FindAll("option"));
        Assert.Empty(cut.FindComponents<DefinedListEditor>());
    }

    [Fact]
    public async Task A_read_only_admin_neither_shows_nor_begins_an_add()
    {
        // Rendered directly because the Admin helper has no way to set ReadOnly.
        var cut = Render<DefinedListAdmin>(p => p.Add(a => a.DataStoreName, Store).Add(a => a.TypeGroups, Groups).Add(a => a.CreatedByUserName, "tester").Add(a => a.ReadOnly, true));
        var grid = Editor(cut, "Blue", "Red");

        await cut.InvokeAsync(() => cut.Instance.BeginAdd());

        Settle(grid);
        // The single selector list checks that the add button, the row edit buttons and the edit
        // dialog are all absent.
        Assert.Empty(grid.FindAll("button.b3-data-grid__btn-add, button.b3-cmd-builtin-edit, .e-edit-dialog"));
    }

    /// <summary>
    /// Single throws unless exactly one row has a cell whose trimmed text equals the value.
    /// </summary>
    private static AngleSharp.Dom.IElement Row(IRenderedComponent<DataGrid<Guid>> grid, string value)
        => grid.FindAll("tr.e-row").Single(r => r.Children.Any(c => c.TextContent.Trim() == value));
}
