/*
 * Covers the grid's parameter rules and error paths on small tables built from the three Parts
 * tuples. A bad parameter set is reported to OnException as a SimpleFriendlyException, and the
 * values in that set are not applied. Further tests check that the FriendlyID edit-field rule
 * makes the grid read-only, that delete-all needs YES typed exactly, and that a failed read shows
 * the grid error. They also cover archived rows, calculated columns, VisibleColumns options,
 * header tooltips, and the adaptor's update with no cached row.
 */
using System.Dynamic;
using Bunit;
using Microsoft.AspNetCore.Components;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.Tests.MySql;
using TELTATRO.CRUD.UI.Components;
using TELTATRO.CRUD.UI.Components.Model;
using Xunit;

namespace TELTATRO.CRUD.UI.Tests.Grid;

/// <summary>The rules and error paths the grid's jobs rest on.</summary>
[Collection("DataGrid")]
public class DataGridRuleTests : GridTestContext
{
    /// <summary>
    /// Qty values 5, 2 and 9 put the rows in the order Nut, Bolt, Gear when sorted by Qty.
    /// </summary>
    private static readonly (string, int, string)[] Parts = [("Bolt", 5, "red"), ("Nut", 2, "blue"), ("Gear", 9, "red")];

    [Fact]
    public void An_empty_list_name_is_refused_before_any_parameter_is_taken()
    {
        var table = Table("noname", Parts);
        var errors = new List<SimpleFriendlyException>();
        var cut = Grid(table, p => p.Add(g => g.OnException, e => errors.Add(e)));

        // An empty DataListName refuses the whole render: the error names the earlier table, and
        // neither it nor PageSize 2 is applied, so PageSize stays 0.
        cut.Render(p => p.Add(g => g.DataListName, "").Add(g => g.PageSize, 2));

        var error = Assert.Single(errors);
        Assert.Equal($"Error: could not load records for '{table}'.", error.Error);
        Assert.IsType<ArgumentNullException>(error.InnerException);
        Assert.Equal((table, 0), (cut.Instance.DataListName, cut.Instance.PageSize));
    }

    [Fact]
    public void Row_drag_and_drop_refuses_an_initial_sort()
    {
        var errors = new List<SimpleFriendlyException>();
        // Drag and drop keyed on Qty keeps rows in Qty order, so an initial sort given in the same
        // render is refused.
        var dragAndDrop = new GridRowsDragAndDropSpecification("Qty");
        var cut = Grid(Table("dragsort", Parts), p => p.Add(g => g.RowsDragAndDropSpecification, dragAndDrop).Add(g => g.OnException, e => errors.Add(e)));

        cut.Render(p => p.Add(g => g.RowsDragAndDropSpecification, dragAndDrop).Add(g => g.InitialSortColumns, "Name"));

        Assert.Equal("InitialSortColumns cannot be used with RowsDragAndDropSpecification", Assert.Single(errors).InnerException!.Message);
        Assert.Null(cut.Instance.InitialSortColumns);
        // Rows stay in Qty order 2, 5, 9, not in Name order.
        Assert.Equal(["Nut", "Bolt", "Gear"], Column(cut, "Name"));
    }

    [Fact]
    public void The_FriendlyID_convention_makes_the_grid_read_only()
    {
        var table = Table("friendly", Parts);
        // With the FriendlyID rule on, listing FriendlyID among the edit fields shows an error and
        // makes the grid read-only, with no add or edit buttons.
        var cut = Grid(table, p => p.Add(g => g.EditFields, "Name;FriendlyID"), friendlyIDRule: true);

        Assert.Contains("List of edit fields contains FriendlyID", cut.Find(".b3-error-message").TextContent);
        Assert.True(cut.Instance.ReadOnly);
        Assert.Empty(cut.FindAll("button.b3-data-grid__btn-add"));
        Assert.Empty(cut.FindAll("button.b3-cmd-builtin-edit"));
    }

    [Fact]
    public void Delete_all_does_nothing_until_exactly_YES_is_typed()
    {
        var table = Table("delyes", Parts);
        var cut = Grid(table);

        cut.Find("button.b3-data-grid__btn-delete-all").Click();
        cut.WaitForElement("#delete-all-confirmation-dialog", Wait);
        Settle(cut);
        // Lower-case 'yes' does not match YES, so OK stays disabled and the click deletes nothing.
        cut.Find("#delete-confirm-prompt").Input("yes");
        Assert.True(cut.Find("button.delete-all-ok").HasAttribute("disabled"));
        cut.Find("button.delete-all-ok").Click();
        Settle(cut);

        // All three rows remain, both in the table and in the grid.
        Assert.Equal(3, Names(table).Length);
        Assert.Equal(3, cut.FindAll("tr.e-row").Count);
    }

    [Fact]
    public void A_read_that_fails_shows_the_grid_error()
    {
        var table = Table("broken", Parts);
        var cut = Grid(table);

        // The table is dropped after the first load, so the read that sorting by Name triggers
        // fails.
        MariaDb.Execute($"DROP TABLE {table}");
        cut.FindAll("th.e-headercell").Single(h => h.TextContent.Contains("Name")).Click();

        cut.WaitForAssertion(() => Assert.Equal("Error: the data could not be loaded.", cut.Find(".b3-error-message").TextContent), Wait);
    }

    [Fact]
    public void Archived_rows_are_left_out_unless_asked_for()
    {
        var table = "grid_archive";
        // IsArchived is 0, 1 and NULL. NULL counts as not archived, so only Nut is left out by
        // default.
        MariaDb.Execute($@"DROP TABLE IF EXISTS {table};
            CREATE TABLE {table} (`_id` varchar(64) PRIMARY KEY, FriendlyID varchar(64), Name varchar(64), IsArchived BOOLEAN NULL);
            INSERT INTO {table} VALUES ('{Guid.NewGuid()}','F-1','Bolt',0),('{Guid.NewGuid()}','F-2','Nut',1),('{Guid.NewGuid()}','F-3','Gear',NULL);");

        var current = Grid(table);
        Assert.Equal(["Bolt", "Gear"], Column(current, "Name").Order());
        Assert.Contains("(2 items)", current.Find(".e-pager").TextContent);

        var all = Grid(table, p => p.Add(g => g.IncludeArchivedRecords, true));
        Assert.Equal(["Bolt", "Gear", "Nut"], Column(all, "Name").Order());
    }

    [Fact]
    public void A_calculated_column_the_rows_lack_is_blank_and_not_sortable()
    {
        // Total is a calculated int column that no row carries and no transformer fills.
        var total = ColumnDefinitionFactory.GetColumnDefinition("Total", typeof(int), false, null);
        var cut = Grid(Table("calc", Parts), p => p.Add(g => g.CalculatedColumns, [total]));

        Assert.Equal(["", "", ""], Column(cut, "Total"));
        cut.FindAll("th.e-headercell").Single(h => h.TextContent.Contains("Total")).Click();
        Settle(cut);
        // Clicking its header does not sort: no aria-sort attribute appears.
        Assert.Null(cut.FindAll("th.e-headercell").Single(h => h.TextContent.Contains("Total")).GetAttribute("aria-sort"));
    }

    [Fact]
    public void A_sortable_calculated_column_sorts_by_its_stored_column()
    {
        var total = ColumnDefinitionFactory.GetColumnDefinition("Total", typeof(int), false, null);
        var cut = Grid(Table("calcsort", Parts), p => p
            .Add(g => g.CalculatedColumns, [total])
            .Add(g => g.SortableCalculatedColumns, [new Dictionary<string, object> { ["DisplayName"] = "Total", ["ColumnName"] = "Qty" }])
            .Add(g => g.DataTransformer, rows =>
            {
                foreach (var row in rows) row["Total"] = Convert.ToInt32(row["Qty"]) * 10;
                return Task.CompletedTask;
            }));

        cut.FindAll("th.e-headercell").Single(h => h.TextContent.Contains("Total")).Click();

        // Qty 2, 5 and 9 give Totals 20, 50 and 90, ascending.
        cut.WaitForAssertion(() => Assert.Equal(["20", "50", "90"], Column(cut, "Total")), Wait);
        Assert.Equal(["Nut", "Bolt", "Gear"], Column(cut, "Name"));
    }

    [Fact]
    public void VisibleColumns_picks_titles_and_sizes_the_columns()
    {
        // Options go in parentheses: the title may hold a semicolon without splitting the column
        // list, and width=80 sets the header width.
        var cut = Grid(Table("visible", Parts), p => p.Add(g => g.VisibleColumns, "Name(title=Part; name);Qty(width=80)"));

        // Only the listed columns are shown, plus Actions.
        Assert.Equal(["Part; name", "Qty", "Actions"], cut.FindAll("th.e-headercell").Select(h => h.TextContent.Trim()));
        Assert.Contains("width:80", cut.FindAll("th.e-headercell")[1].GetAttribute("style"));
        // No not-found marker appears, since both names match table columns.
        Assert.Empty(cut.FindAll(".visiblecolnotfound"));
    }

    [Fact]
    public void Header_tooltips_take_the_override_for_the_column_name()
    {
        var cut = Grid(Table("tooltips", Parts), p => p
            .Add(g => g.EnableHeaderTooltips, true)
            .Add(g => g.HeaderTooltipOverrides, new Dictionary<string, object> { ["FriendlyID"] = "Reference number" }));

        // Headers show the display form, so FriendlyID appears as 'Friendly ID'. The override is
        // keyed by the column name, and a column without one takes its name as the tooltip.
        string? Tooltip(string header) => cut.FindAll("th.e-headercell").Single(h => h.TextContent.Trim() == header).QuerySelector(".e-tooltip")!.GetAttribute("title");
        Assert.Equal("Reference number", Tooltip("Friendly ID"));
        Assert.Equal("Name", Tooltip("Name"));
    }

    [Fact]
    public async Task The_adaptor_hands_an_update_back_when_it_has_no_cached_row()
    {
        var row = new ExpandoObject();
        ((IDictionary<string, object?>)row)["_id"] = Guid.NewGuid().ToString();

        // With no cached row, UpdateAsync hands back the very object it was given, and the null
        // arguments raise no error on this path.
        Assert.Same(row, await new CustomDataGridAdaptor().UpdateAsync(null!, row, "_id", null!));
    }
}
