/*
 * Checks the read-only change-log grid. The constructor makes sure the _ChangeLog table exists
 * through MySqlDataStore and replaces all lists_ entries with three known ones. The test then
 * renders ChangeLogDataGrid and takes its inner DataGrid<Guid> with FindComponent. That is needed
 * before the shared Settle and Column helpers, which take a DataGrid<Guid>, can read it. Finally
 * the grid is narrowed through its filter row.
 */
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.CRUD.Core.ExceptionParser;
using TELTATRO.CRUD.InfrastructureCommon.ExceptionParser;
using TELTATRO.CRUD.MySql;
using TELTATRO.CRUD.MySql.ExceptionParser;
using TELTATRO.CRUD.Tests.MySql;
using TELTATRO.CRUD.UI.Components;
using TELTATRO.CRUD.UI.Tests.Grid;
using Xunit;

namespace TELTATRO.CRUD.UI.Tests.Lists;

/// <summary>
/// ChangeLogDataGrid over the _ChangeLog list that 001's MySqlDataStore creates; the test writes
/// the entries (of lists named lists_...), since nothing in the code does.
/// </summary>
[Collection("DataGrid")]
public class ChangeLogDataGridTests : GridTestContext
{
    public ChangeLogDataGridTests()
    {
        var services = new ServiceCollection();
        // The store needs an exception parser provider, built here from its own service collection
        // with the MySQL parser added.
        services.AddDbExceptionParser().AddMySqlParser(_ => { });
        var store = new MySqlDataStore(MariaDb.Logger, services.BuildServiceProvider().GetRequiredService<IDbExceptionParserProvider>(), Store, MariaDb.ConnectionString, "");
        Assert.True(store.CreateChangeLogTableIfNotExist().GetAwaiter().GetResult());
        // The escaped underscore in LIKE matches a literal '_', so only entries of lists named
        // lists_... are removed before the three entries are inserted.
        MariaDb.Execute(@"DELETE FROM _ChangeLog WHERE DataListName LIKE 'lists\_%';
            INSERT INTO _ChangeLog (`_id`, Event, DataListName, ChangedBy, ChangedDate, IPAddress, RecordID, RecordFriendlyID, ChangedColumnName, OldValue, NewValue, DateCreated, DateUpdated) VALUES
              (UUID(), 'Create', 'lists_parts', 'ann', '2024-05-01 10:00:00', '10.0.0.1', 'r1', 'P-1', NULL, NULL, NULL, NOW(), NOW()),
              (UUID(), 'Update', 'lists_parts', 'bob', '2024-05-02 11:00:00', '10.0.0.2', 'r1', 'P-1', 'Qty', '5', '7', NOW(), NOW()),
              (UUID(), 'Delete', 'lists_tools', 'ann', '2024-05-03 12:00:00', '10.0.0.1', 'r2', 'T-1', NULL, NULL, NULL, NOW(), NOW());");
    }

    [Fact]
    public void The_change_log_entries_are_listed_read_only_and_filtered_in_the_filter_row()
    {
        var cut = Render<ChangeLogDataGrid>(p => p.Add(c => c.DataStoreName, Store));
        var grid = cut.FindComponent<DataGrid<Guid>>();
        Assert.Equal("_ChangeLog", grid.Instance.DataListName);
        grid.WaitForAssertion(() => Assert.NotEmpty(grid.FindAll("tr.e-row td")), Wait);
        Settle(grid);

        // The DataListName filter keeps the three inserted entries apart from any others in the
        // table.
        grid.Find("input[aria-label='Filter DataListName']").Change("lists_");
        grid.WaitForAssertion(() => Assert.Equal(["Create", "Delete", "Update"], Column(grid, "Event").Order()), Wait);
        // Being read-only, the grid has no add, edit or delete buttons.
        Assert.Empty(grid.FindAll("button.b3-data-grid__btn-add"));
        Assert.Empty(grid.FindAll("button.b3-cmd-builtin-edit, button.b3-cmd-builtin-delete"));

        Settle(grid);
        // The date filter keeps only the entry changed on that day, the Update.
        grid.Find("tr.e-filterbar input[type=date]").Change("2024-05-02");
        grid.WaitForAssertion(() => Assert.Equal(["Update"], Column(grid, "Event")), Wait);
        Assert.Equal(("bob", "Qty", "5", "7"), (Column(grid, "Changed By")[0], Column(grid, "Changed Column Name")[0], Column(grid, "Old Value")[0], Column(grid, "New Value")[0]));
    }
}
