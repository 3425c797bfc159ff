/*
 * Exercises the server-backed DataGrid<Guid> end to end. Each test builds its own grid_ table in
 * MariaDB, renders the grid over it with Grid, and drives the markup with bUnit clicks, inputs,
 * key presses and drops. It then checks both the drawn cells, read back by header text through
 * Column, and the table itself through Query and Names. The grid reads again after each action, so
 * tests wait for the outcome with WaitForAssertion and call Settle before finding the next element
 * to act on. CRUD notifications are gathered from the shared Publisher by Notices, which must be
 * subscribed before the action that raises them.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.Common.Logging;
using TELTATRO.CRUD.DataAccess;
using TELTATRO.CRUD.Tests.MySql;
using TELTATRO.CRUD.UI.Components;
using TELTATRO.CRUD.UI.Components.ComponentParameters;
using TELTATRO.CRUD.UI.Components.Messaging;
using TELTATRO.CRUD.UI.Components.Model;
using Xunit;

namespace TELTATRO.CRUD.UI.Tests.Grid;

/// <summary>The grid's jobs, one test each, through DataGrid over a grid_ table of the CRUD service stand-in.</summary>
[Collection("DataGrid")]
public class DataGridTests : GridTestContext
{
    /// <summary>
    /// Three rows shared by most tests: two red and one blue with distinct quantities. A Colour =
    /// red filter keeps two rows, Qty &gt; 6 among them keeps only Gear, and a Name sort gives
    /// Bolt, Gear, Nut. Table numbers the rows F-1 to F-3 in this order, which is why Nut is 'F-2'.
    /// </summary>
    private static readonly (string, int, string)[] Parts = [("Bolt", 5, "red"), ("Nut", 2, "blue"), ("Gear", 9, "red")];

    [Fact]
    public void Rows_come_from_the_query_and_the_count_from_a_scalar()
    {
        var cut = Grid(Table("rows", Parts));

        // No sort is asked for, so Order() compares the names regardless of the order the query
        // returned them in.
        Assert.Equal(["Bolt", "Gear", "Nut"], Column(cut, "Name").Order());
        // Pairs the Name and Qty cells row by row, so Gear's 9 must sit in Gear's own row and not
        // merely somewhere in the column.
        Assert.Equal("9", Column(cut, "Name").Zip(Column(cut, "Qty")).Single(r => r.First == "Gear").Second);
        // The pager carries the total from the count, 3 for the three Parts rows.
        Assert.Contains("(3 items)", cut.Find(".e-pager").TextContent);
    }

    [Fact]
    public void A_header_click_sorts_the_query()
    {
        var cut = Grid(Table("sort", Parts));

        // The first click sorts Name ascending and the second descending. The header is looked up
        // again before each click because each re-read redraws it.
        cut.FindAll("th.e-headercell").Single(h => h.TextContent.Contains("Name")).Click();
        cut.WaitForAssertion(() => Assert.Equal(["Bolt", "Gear", "Nut"], Column(cut, "Name")), Wait);
        // Lets the re-read after the first sort finish, so the second click lands on the header
        // that stays on screen.
        Settle(cut);
        cut.FindAll("th.e-headercell").Single(h => h.TextContent.Contains("Name")).Click();
        cut.WaitForAssertion(() => Assert.Equal(["Nut", "Gear", "Bolt"], Column(cut, "Name")), Wait);
    }

    [Fact]
    public async Task Pre_filters_predicates_and_column_filters_narrow_the_query()
    {
        // Filters is a fixed pre-filter: Colour = red keeps Bolt and Gear before any other
        // condition applies.
        var cut = Grid(Table("filter", Parts), p => p.Add(g => g.Filters, [new FilterDataSourceBy { ColumnName = "Colour", Value = "red" }]));
        Assert.Equal(["Bolt", "Gear"], Column(cut, "Name").Order());

        // UpdatePredicate adds a typed condition on top of the pre-filter, so red rows with Qty >
        // 6 leave only Gear (9). It runs through InvokeAsync because it changes component state on
        // the renderer's dispatcher.
        await cut.InvokeAsync(() => cut.Instance.UpdatePredicate([new CustomWhereFilter { Field = "Qty", Operator = ">", value = 6, Type = typeof(int) }]));
        cut.WaitForAssertion(() => Assert.Equal(["Gear"], Column(cut, "Name")), Wait);

        // Calling UpdatePredicate with no arguments drops the Qty condition. The Name column
        // filter 'contains ol' then keeps only Bolt among the red rows.
        await cut.InvokeAsync(() => cut.Instance.UpdatePredicate());
        await cut.InvokeAsync(() => cut.Instance.TheGrid!.FilterByColumnAsync("Name", "contains", "ol"));
        cut.WaitForAssertion(() => Assert.Equal(["Bolt"], Column(cut, "Name")), Wait);

        // A filter on a column that the list does not have is left out.
        await cut.InvokeAsync(() => cut.Instance.TheGrid!.FilterByColumnAsync("Missing", "contains", "x"));
        // Clearing the Name filter brings back both red rows, while the Colour pre-filter still
        // keeps Nut out.
        await cut.InvokeAsync(() => cut.Instance.TheGrid!.ClearFilteringAsync("Name"));
        cut.WaitForAssertion(() => Assert.Equal(["Bolt", "Gear"], Column(cut, "Name").Order()), Wait);
    }

    [Fact]
    public void The_toolbar_search_looks_in_every_column()
    {
        var cut = Grid(Table("search", Parts));

        // 'blu' appears only in Nut's Colour, so Nut can only be found if the search reaches
        // columns other than Name. The search runs on the Enter key.
        var search = cut.Find("input.e-search");
        search.Input("blu");
        search.KeyDown(new KeyboardEventArgs { Key = "Enter" });
        cut.WaitForAssertion(() => Assert.Equal(["Nut"], Column(cut, "Name")), Wait);
    }

    [Fact]
    public void Pages_are_read_with_offset_and_fetch()
    {
        // With PageSize 2 and an initial sort on Name, page one is Bolt and Gear and page two is
        // Nut. Without the sort, which rows fall on which page would not be fixed.
        var cut = Grid(Table("paging", Parts), p => p.Add(g => g.PageSize, 2).Add(g => g.InitialSortColumns, "Name"));
        cut.WaitForAssertion(() => Assert.Equal(["Bolt", "Gear"], Column(cut, "Name")), Wait);
        // Three rows at two per page round up to two pages.
        Assert.Contains("Page 1 of 2 (3 items)", cut.Find(".e-pager").TextContent);
        Settle(cut);

        // Next reads the second page, skipping two rows, which leaves the one remaining row.
        cut.FindAll(".e-pager button").Single(b => b.TextContent.Contains("Next")).Click();
        cut.WaitForAssertion(() => Assert.Equal(["Nut"], Column(cut, "Name")), Wait);
    }

    [Fact]
    public async Task SelectAllRows_selects_every_row_of_the_page()
    {
        var cut = Grid(Table("selectall", Parts), p => p.Add(g => g.PageSize, 2).Add(g => g.InitialSortColumns, "Name"));
        cut.WaitForAssertion(() => Assert.Equal(["Bolt", "Gear"], Column(cut, "Name")), Wait);

        // Only the rows of the current page, Bolt and Gear, are expected to be selected, not Nut
        // on page two.
        await cut.InvokeAsync(() => cut.Instance.SelectAllRows());

        // SelectedRecords hold rows as dictionaries keyed by column name, hence the cast before
        // reading Name.
        Assert.Equal(["Bolt", "Gear"], cut.Instance.TheGrid!.SelectedRecords.Select(r => ((IDictionary<string, object?>)r)["Name"]));
        // Every drawn row must also show as selected to assistive technology.
        Assert.All(cut.FindAll("tr.e-row"), r => Assert.Equal("true", r.GetAttribute("aria-selected")));
    }

    [Fact]
    public void Groups_have_captions_whose_buttons_report_the_group()
    {
        // Records the key and group name of each caption button click. The callback finishes
        // synchronously, so the list is complete right after the click.
        var clicked = new List<(string?, string?)>();
        var cut = Grid(Table("groups", Parts), p => p
            .Add(g => g.EnableGrouping, true)
            .Add(g => g.GroupColumns, ["Colour"])
            .Add(g => g.DataGridGroupButtonConfigurations,
            [
                new DataGridGroupButtonConfiguration
                {
                    ButtonKey = "order", ButtonText = "Order all",
                    ButtonClicked = e => { clicked.Add((e.ButtonKey, e.GroupName)); return Task.CompletedTask; },
                },
            ]));

        // Grouping by Colour gives two caption rows, one for red and one for blue.
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("tr.e-groupcaptionrow").Count), Wait);
        var red = cut.FindAll("tr.e-groupcaptionrow").Single(c => c.TextContent.Contains("Colour: red"));
        // The red group counts Bolt and Gear.
        Assert.Contains("(Count: 2)", red.TextContent);

        // The button inside the red caption reports its configuration's key, "order", together
        // with the group value "red".
        red.QuerySelectorAll("button").Single(b => b.TextContent.Contains("Order all")).Click();
        Assert.Equal([("order", "red")], clicked);
    }

    [Fact]
    public void A_record_added_in_the_dialog_is_saved_shown_and_announced()
    {
        var table = Table("add", Parts);
        // Subscribed before rendering, so the create notification cannot be missed.
        var notices = Notices();
        var cut = Grid(table, p => p.Add(g => g.EditFields, "Name;Qty"));

        cut.Find("button.b3-data-grid__btn-add").Click();
        // The editors are matched on the start of their id only.
        cut.WaitForElement("input[id^='data_Name']", Wait);
        Settle(cut);
        cut.Find("input[id^='data_Name']").Change("Washer");
        cut.Find("input[id^='data_Qty']").Change("7");
        // Submitting the dialog's form saves the new record.
        cut.Find(".e-edit-dialog form").Submit();

        // The new row appears, exactly one notification arrives and the dialog closes. Each is
        // awaited on its own because they can happen at different times.
        cut.WaitForAssertion(() => Assert.Contains("Washer", Column(cut, "Name")), Wait);
        cut.WaitForAssertion(() => Assert.Single(notices), Wait);
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".e-edit-dialog")), Wait);
        // Reads the table directly so the check does not rest on the grid. The '7' typed as text
        // is stored in the int column and read back as "7".
        Assert.Equal(["7"], Query($"SELECT Qty FROM {table} WHERE Name = 'Washer'"));
        var notice = notices[0];
        // The notification names the operation, the store and the list written to.
        Assert.Equal((CRUDOperationType.Create, Store, table), (notice.OperationType, notice.DataStoreName, notice.DataListName));
    }

    [Fact]
    public void A_record_edited_in_the_dialog_is_saved_by_the_grid_save_and_announced()
    {
        var table = Table("edit", Parts);
        var notices = Notices();
        var cut = Grid(table, p => p.Add(g => g.EditFields, "Name;Qty"));

        // Nut's built-in edit button opens its editor. The wait checks that the Name editor was
        // filled from that row.
        Row(cut, "Nut").QuerySelector("button.b3-cmd-builtin-edit")!.Click();
        cut.WaitForAssertion(() => Assert.Equal("Nut", cut.Find("input[id^='data_Name']").GetAttribute("value")), Wait);
        Settle(cut);
        cut.Find("input[id^='data_Name']").Change("Lock nut");
        // The change is saved with the row's own save button rather than by submitting a dialog.
        Row(cut, "Nut").QuerySelector("button.b3-cmd-builtin-save")!.Click();

        cut.WaitForAssertion(() => Assert.Contains("Lock nut", Column(cut, "Name")), Wait);
        cut.WaitForAssertion(() => Assert.Single(notices), Wait);
        // Names orders by Name, so "Lock nut" sorts after Gear.
        Assert.Equal(["Bolt", "Gear", "Lock nut"], Names(table));
        var notice = notices[0];
        // The notification's ID must equal the row's _id, looked up by its new name.
        Assert.Equal((CRUDOperationType.Update, Query($"SELECT `_id` FROM {table} WHERE Name = 'Lock nut'")[0]), (notice.OperationType, notice.ID));
    }

    [Fact]
    public void A_row_is_deleted_after_confirmation_and_announced()
    {
        var table = Table("delete", Parts);
        var notices = Notices();
        var cut = Grid(table);

        // Nut is the second Parts row, so its FriendlyID is F-2.
        Row(cut, "Nut").QuerySelector("button.b3-cmd-builtin-delete")!.Click();
        cut.WaitForElement("#delete-row-confirmation-dialog", Wait);
        Settle(cut);
        // The confirmation names the record by its FriendlyID.
        Assert.Contains("delete record 'F-2'", cut.Find("#delete-row-confirmation-dialog").TextContent);
        // Nothing is deleted before the confirmation is answered.
        Assert.Equal(3, Names(table).Length);

        cut.Find("#delete-row-confirmation-dialog button.delete-row-yes").Click();
        cut.WaitForAssertion(() => Assert.Equal(["Bolt", "Gear"], Column(cut, "Name").Order()), Wait);
        Assert.Equal(["Bolt", "Gear"], Names(table));
        cut.WaitForAssertion(() => Assert.Single(notices), Wait);
        var notice = notices[0];
        // The delete notification carries the FriendlyID of the removed row.
        Assert.Equal((CRUDOperationType.Delete, "F-2"), (notice.OperationType, notice.FriendlyID));
    }

    [Fact]
    public async Task Selected_rows_are_deleted_by_query()
    {
        var table = Table("delsel", Parts);
        // ShowSelectionCheckbox draws a checkbox in each row.
        var cut = Grid(table, p => p.Add(g => g.ShowSelectionCheckbox, true));

        // Settle between ticks, because each tick redraws the rows and the second checkbox must be
        // found in the new markup.
        Row(cut, "Bolt").QuerySelector("input[type=checkbox]")!.Change(true);
        Settle(cut);
        Row(cut, "Nut").QuerySelector("input[type=checkbox]")!.Change(true);
        Settle(cut);
        // With rows ticked, this button opens the delete-selected dialog; in the delete-all test,
        // with nothing ticked, it opens the delete-all dialog.
        cut.Find("button.b3-data-grid__btn-delete-all").Click();
        cut.WaitForElement("#delete-selected-confirmation-dialog", Wait);
        Settle(cut);
        // The prompt counts the two ticked rows, Bolt and Nut.
        Assert.Contains("DELETE the 2 selected rows?", cut.Find("#delete-selected-confirmation-dialog").TextContent);

        cut.Find("#delete-selected-confirmation-dialog button.delete-selected-ok").Click();
        cut.WaitForAssertion(() => Assert.Equal(["Gear"], Column(cut, "Name")), Wait);
        Assert.Equal(["Gear"], Names(table));
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("#delete-selected-confirmation-dialog")), Wait);

        // No ids delete no rows.
        await new CustomDataGridAdaptor { DataListWrite = Services.GetRequiredService<IDataListWrite>(), DataStoreName = Store, DataListNameForEdit = table }.RemoveSelectedRowsAsync([]);
        Assert.Equal(["Gear"], Names(table));
    }

    [Fact]
    public void Delete_all_removes_the_filtered_rows_once_YES_is_typed()
    {
        var table = Table("delall", Parts);
        // The red pre-filter leaves Bolt and Gear in view.
        var cut = Grid(table, p => p.Add(g => g.Filters, [new FilterDataSourceBy { ColumnName = "Colour", Value = "red" }]));
        Assert.Equal(2, Column(cut, "Name").Length);

        // No rows are ticked, so the delete-all dialog opens.
        cut.Find("button.b3-data-grid__btn-delete-all").Click();
        cut.WaitForElement("#delete-all-confirmation-dialog", Wait);
        Settle(cut);
        // The OK button only deletes once the prompt holds YES.
        cut.Find("#delete-confirm-prompt").Input("YES");
        Settle(cut);
        cut.Find("#delete-all-confirmation-dialog button.delete-all-ok").Click();

        // The grid is left empty because the pre-filter matches no remaining row.
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("tr.e-row")), Wait);
        // Only blue Nut survives, so the delete covered only the filtered rows and not the whole
        // table.
        Assert.Equal(["Nut"], Names(table));
    }

    [Fact]
    public void The_column_chooser_choice_is_kept_in_local_storage()
    {
        var table = Table("chooser", Parts);
        // The saved choice is read under the key "{Store}_{table}". Answering Name and Qty hides
        // Colour from the first render.
        JSInterop.Setup<string>("localStorage.getItem", $"{Store}_{table}").SetResult("[\"Name\",\"Qty\"]");
        var cut = Grid(table, p => p.Add(g => g.ShowColumnChooser, true));
        // Actions is the command column, which is drawn after the chosen data columns.
        cut.WaitForAssertion(() => Assert.Equal(["Name", "Qty", "Actions"], Headers(cut)), Wait);
        Settle(cut);

        cut.FindAll(".e-toolbar button").Single(b => b.TextContent == "Columns").Click();
        // Unticking Qty in the chooser dialog hides that column.
        cut.FindAll(".e-ccdlg label").Single(l => l.TextContent == "Qty").QuerySelector("input")!.Change(false);

        cut.WaitForAssertion(() => Assert.Equal(["Name", "Actions"], Headers(cut)), Wait);
        cut.WaitForAssertion(() => Assert.NotEmpty(JSInterop.Invocations["localStorage.setItem"]), Wait);
        // The last setItem call holds the newest choice.
        var saved = JSInterop.Invocations["localStorage.setItem"].Last();
        Assert.Equal($"{Store}_{table}", saved.Arguments[0]);
        // The saved JSON array may hold nulls, so OfType<string> keeps only the names before
        // comparing.
        Assert.Equal(["Name"], System.Text.Json.JsonSerializer.Deserialize<string?[]>((string)saved.Arguments[1]!)!.OfType<string>());
    }

    [Fact]
    public void A_dropped_row_writes_the_new_order_of_every_row()
    {
        // This table needs a SortOrder column in place of Qty and Colour, so Table cannot build
        // it. Rows A to D start with orders 1 to 4.
        var table = "grid_reorder";
        MariaDb.Execute($@"DROP TABLE IF EXISTS {table};
            CREATE TABLE {table} (`_id` varchar(64) PRIMARY KEY, FriendlyID varchar(64), Name varchar(64), SortOrder int);
            INSERT INTO {table} VALUES ('{Guid.NewGuid()}','F-1','A',1),('{Guid.NewGuid()}','F-2','B',2),('{Guid.NewGuid()}','F-3','C',3),('{Guid.NewGuid()}','F-4','D',4);");
        // The specification names the column the grid rewrites after a drop.
        var cut = Grid(table, p => p.Add(g => g.RowsDragAndDropSpecification, new GridRowsDragAndDropSpecification("SortOrder")));
        Assert.Equal(["A", "B", "C", "D"], Column(cut, "Name"));

        // Row 0 (A) is dropped on row 2 (C), and the expected result exchanges them: C, B, A, D.
        cut.FindAll("tr.e-row")[0].DragStart();
        Settle(cut);
        cut.FindAll("tr.e-row")[2].Drop();

        cut.WaitForAssertion(() => Assert.Equal(["C", "B", "A", "D"], Column(cut, "Name")), Wait);
        // The table read in SortOrder order must match what the grid shows.
        Assert.Equal(["C", "B", "A", "D"], Names(table, "SortOrder"));
        // The orders stay 1 to 4 with no gap or repeat, so every row's order was rewritten, not
        // only those of the two moved rows.
        Assert.Equal(["1", "2", "3", "4"], Query($"SELECT SortOrder FROM {table} ORDER BY SortOrder"));
    }

    [Fact]
    public void Custom_commands_run_from_their_button_and_from_a_double_click()
    {
        // Records the row id and Name that each command run receives.
        var ran = new List<(Guid, object?)>();
        var command = new GridCustomCommandSpecification<Guid>("reorder")
        {
            CommandText = "Reorder",
            CustomCommandEventCallback = EventCallback.Factory.Create<CustomCommandEventCallbackArgs<Guid>>(this,
                e => ran.Add((e.ID, ((IDictionary<string, object?>)e.RowData)["Name"]))),
        };
        // A command whose row function fails leaves the grid and the other commands working.
        var failing = new GridCustomCommandSpecification<Guid>("audit") { CommandText = "Audit", IsVisibleForRow = _ => throw new InvalidOperationException("No audit") };
        var log = new List<string>();
        // Replaces the default logger so the failure of Audit's visibility function can be read
        // back. The dependency injection container resolves the last registration made.
        Services.AddSingleton<IErrorLogger>(new Lists.DataGridInMemoryTests.Log(log));
        var table = Table("commands", Parts);
        // DoubleClickCommandIDs names "reorder", so a double-click on a row runs that command.
        var cut = Grid(table, p => p.Add(g => g.GridCustomCommandSpecifications, [command, failing]).Add(g => g.DoubleClickCommandIDs, "reorder"));
        // Reads a row's _id from the table to compare with the Guid the command receives.
        Guid Id(string name) => Guid.Parse(Query($"SELECT `_id` FROM {table} WHERE Name = '{name}'")[0]);

        Row(cut, "Bolt").QuerySelectorAll("button").Single(b => b.TextContent == "Reorder").Click();
        Settle(cut);
        Row(cut, "Nut").DoubleClick();

        // The button click on Bolt and the double-click on Nut each run the command once, in that
        // order, with that row's id and data.
        Assert.Equal([(Id("Bolt"), (object?)"Bolt"), (Id("Nut"), "Nut")], ran);
        // The double-click runs the command instead of opening the edit dialog.
        Assert.Empty(cut.FindAll(".e-edit-dialog"));
        // The throwing IsVisibleForRow is logged rather than breaking the grid.
        Assert.Contains(log, e => e.Contains("command state function failed"));
    }

    [Fact]
    public async Task CSV_export_writes_the_rows_and_has_the_browser_download_them()
    {
        // Answers the helpers module import by path prefix, since the version query string after
        // "?v=" is not fixed.
        var helpers = JSInterop.SetupModule(i => i.Arguments.FirstOrDefault() is string path
            && path.StartsWith("./_content/B3.CRUD.UI.Components/B3_CRUD_UI_Components_helpers.js?v="), false);
        // Loose mode lets other module calls return defaults instead of failing.
        helpers.Mode = JSRuntimeMode.Loose;
        var cut = Grid(Table("export", Parts));

        cut.Find("button.b3-data-grid__btn-export-csv").Click();

        cut.WaitForAssertion(() => Assert.NotEmpty(helpers.Invocations["B3_CRUD_UI_Components_triggerFileDownload"]), Wait);
        // The first argument is the file name and the second a web path to the written file.
        var download = helpers.VerifyInvoke("B3_CRUD_UI_Components_triggerFileDownload");
        Assert.Equal("data.csv", download.Arguments[0]);
        // The web path begins with '/', so it is trimmed before it is joined to WebRoot.
        var result = Path.Combine(WebRoot, ((string)download.Arguments[1]!).TrimStart('/'));
        var lines = File.ReadAllLines(result);
        // One header line plus the three Parts rows gives 4 lines.
        Assert.Equal(4, lines.Length);
        Assert.Contains("Name", lines[0]);
        Assert.Contains(lines, l => l.Contains("Bolt") && l.Contains("red"));

        // The export leaves the web root with the grid.
        await DisposeComponentsAsync();
        // Disposing the grid removes the export's folder. WebRoot itself is deleted next by the
        // test.
        Assert.False(Directory.Exists(Path.GetDirectoryName(result)));
        Directory.Delete(WebRoot, recursive: true);
    }

    /// <summary>
    /// Finds the single drawn row with a cell whose trimmed text equals the name. Single throws if
    /// no row or several rows match.
    /// </summary>
    private static AngleSharp.Dom.IElement Row(IRenderedComponent<Components.DataGrid<Guid>> cut, string name)
        => cut.FindAll("tr.e-row").Single(r => r.Children.Any(c => c.TextContent.Trim() == name));

    /// <summary>
    /// Header texts as drawn, including Actions. Unlike Column, it does not strip sort arrows, so
    /// it is only used where no column is sorted.
    /// </summary>
    private static string[] Headers(IRenderedComponent<Components.DataGrid<Guid>> cut)
        => cut.FindAll("th.e-headercell").Select(h => h.TextContent.Trim()).ToArray();

    /// <summary>
    /// Collects every CRUD notification the grid publishes. Each add is taken under a lock on the
    /// list, in case notices arrive while a wait is reading it.
    /// </summary>
    private List<CRUDOperationNotification> Notices()
    {
        var notices = new List<CRUDOperationNotification>();
        Publisher.Subscribe(n => { lock (notices) notices.Add(n); return Task.CompletedTask; });
        return notices;
    }
}
