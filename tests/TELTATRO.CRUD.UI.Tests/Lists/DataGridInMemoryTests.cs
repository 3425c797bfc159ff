/*
 * Tests DataGridInMemory, which shows dictionaries handed in through Rows and reports picks
 * through OnSelectionChanged. Grid renders it with a selection mode and any extra parameters,
 * sends every selection event to _picks, and waits for drawn cells. Picked turns those events into
 * arrays of row ids for comparison. The keyboard tests answer the row-pick script module, take the
 * DotNetObjectReference the grid passes to its attach call, and call MovePickFocusAsync on it as
 * the script would. Errors go to Log, which DataGridTests also uses to catch logged failures.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using TELTATRO.Common.Logging;
using TELTATRO.CRUD.UI.Components;
using TELTATRO.CRUD.UI.Components.Events;
using TELTATRO.CRUD.UI.Components.Model;
using Xunit;

namespace TELTATRO.CRUD.UI.Tests.Lists;

/// <summary>DataGridInMemory over rows handed in: shown, sorted, and picked with the mouse and the keyboard.</summary>
public class DataGridInMemoryTests : BunitContext
{
    /// <summary>
    /// Import path of the module that wires the arrow keys to row picking.
    /// </summary>
    private const string RowPickScript = "./_content/B3.CRUD.UI.Components/B3_CRUD_UI_Components_rowpick.js";
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Ids fixed per test instance, so the reported picks can be compared with known rows.
    /// </summary>
    private readonly Guid _bolt = Guid.NewGuid(), _nut = Guid.NewGuid(), _gear = Guid.NewGuid();
    private readonly List<string> _log = new();
    private readonly List<RowSelectionChangedEventArgs> _picks = new();

    public DataGridInMemoryTests()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddSingleton<IErrorLogger>(new Log(_log));
    }

    /// <summary>
    /// Builds new dictionaries on each call, so a test can change or remove values without touching
    /// later grids. _id holds each row's key.
    /// </summary>
    private List<IDictionary<string, object?>> Parts() =>
    [
        new Dictionary<string, object?> { ["_id"] = _bolt, ["Name"] = "Bolt", ["Qty"] = 5 },
        new Dictionary<string, object?> { ["_id"] = _nut, ["Name"] = "Nut", ["Qty"] = 2 },
        new Dictionary<string, object?> { ["_id"] = _gear, ["Name"] = "Gear", ["Qty"] = 9 },
    ];

    private IRenderedComponent<DataGridInMemory> Grid(RowSelectionMode mode = RowSelectionMode.None, IReadOnlyList<IDictionary<string, object?>>? rows = null,
        Action<ComponentParameterCollectionBuilder<DataGridInMemory>>? more = null)
    {
        var cut = Render<DataGridInMemory>(p =>
        {
            p.Add(g => g.Rows, rows ?? Parts());
            p.Add(g => g.SelectionMode, mode);
            // Every selection event is recorded in the order raised.
            p.Add(g => g.OnSelectionChanged, e => _picks.Add(e));
            more?.Invoke(p);
        });
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll("tr.e-row td")), Wait);
        return cut;
    }

    /// <summary>
    /// Header texts with any sort arrow removed, so a sorted column still matches its plain title.
    /// </summary>
    private static string[] Headers(IRenderedComponent<DataGridInMemory> cut)
        => cut.FindAll("th.e-headercell").Select(h => h.TextContent.Trim().TrimEnd('▲', '▼').Trim()).ToArray();

    private static string[] Column(IRenderedComponent<DataGridInMemory> cut, string header)
    {
        var index = Array.IndexOf(Headers(cut), header);
        Assert.True(index >= 0, $"No column '{header}'");
        return cut.FindAll("tr.e-row").Select(r => r.Children[index].TextContent.Trim()).ToArray();
    }

    private static AngleSharp.Dom.IElement Row(IRenderedComponent<DataGridInMemory> cut, string name)
        => cut.FindAll("tr.e-row").Single(r => r.Children.Any(c => c.TextContent.Trim() == name));

    /// <summary>
    /// Each event's picked ids as an array, in event order.
    /// </summary>
    private List<Guid[]> Picked => _picks.Select(p => p.SelectedRowIDs.ToArray()).ToList();

    [Fact]
    public void The_rows_handed_in_are_shown_under_their_visible_column_titles()
    {
        // Columns are separated by ';', and "(title=...)" sets the header text. Without a sort,
        // rows keep the order they were handed in.
        var cut = Grid(more: p => p.Add(g => g.VisibleColumns, "Name(title=Part);Qty"));

        Assert.Equal(["Part", "Qty"], Headers(cut));
        Assert.Equal(["Bolt", "Nut", "Gear"], Column(cut, "Part"));
        Assert.Equal(["5", "2", "9"], Column(cut, "Qty"));
    }

    [Fact]
    public void A_header_click_sorts_the_rows_one_way_then_the_other()
    {
        var cut = Grid();

        // Qty ascending is 2, 5, 9, giving Nut, Bolt, Gear. The second click reverses it.
        cut.FindAll("th.e-headercell").Single(h => h.TextContent.Contains("Qty")).Click();
        cut.WaitForAssertion(() => Assert.Equal(["Nut", "Bolt", "Gear"], Column(cut, "Name")), Wait);
        cut.FindAll("th.e-headercell").Single(h => h.TextContent.Contains("Qty")).Click();
        cut.WaitForAssertion(() => Assert.Equal(["Gear", "Bolt", "Nut"], Column(cut, "Name")), Wait);
    }

    [Fact]
    public async Task In_single_selection_a_pick_button_picks_its_row_in_place_of_the_last()
    {
        var cut = Grid(RowSelectionMode.Single);
        // Each pick button is labelled with its row's Name.
        Assert.Equal("Select Nut", Row(cut, "Nut").QuerySelector("button.b3-row-pick")!.GetAttribute("aria-label"));

        Row(cut, "Nut").QuerySelector("button.b3-row-pick")!.Click();
        Row(cut, "Bolt").QuerySelector("button.b3-row-pick")!.Click();
        // Gives the selection callbacks time to run before the events are checked.
        await Task.Delay(300);

        // Each pick reports only the row just picked, replacing the earlier one.
        Assert.Equal([[_nut], [_bolt]], Picked);
        // SelectedRows carries the picked row's data as well as its id.
        Assert.Equal("Bolt", Assert.Single(_picks[^1].SelectedRows).Single(kv => kv.Key == "Name").Value);
        // Exactly one button shows as pressed after the second pick.
        Assert.Equal(["true"], cut.FindAll("button.b3-row-pick[aria-pressed=true]").Select(b => b.GetAttribute("aria-pressed")));
        Assert.Equal(_bolt.ToString(), cut.Find("button.b3-row-pick[aria-pressed=true]").GetAttribute("data-row-key"));
    }

    [Fact]
    public void In_multiple_selection_checkboxes_pick_rows_reported_in_data_order()
    {
        var cut = Grid(RowSelectionMode.Multiple);

        // Trace: tick Gear gives [gear]; tick Bolt gives [bolt, gear], in data order and not click
        // order; untick Gear gives [bolt]; the header box gives all three, then none.
        Row(cut, "Gear").QuerySelector("input[type=checkbox]")!.Change(true);
        Row(cut, "Bolt").QuerySelector("input[type=checkbox]")!.Change(true);
        Row(cut, "Gear").QuerySelector("input[type=checkbox]")!.Change(false);
        cut.Find("th input[type=checkbox]").Change(true);
        cut.Find("th input[type=checkbox]").Change(false);

        Assert.Equal([[_gear], [_bolt, _gear], [_bolt], [_bolt, _nut, _gear], []], Picked);
    }

    [Fact]
    public async Task The_arrow_keys_move_the_pick_focus_through_MovePickFocusAsync_and_the_focused_button_picks()
    {
        var script = JSInterop.SetupModule(RowPickScript);
        script.Mode = JSRuntimeMode.Loose;
        var cut = Grid(RowSelectionMode.Single);
        var attach = script.VerifyInvoke("B3_CRUD_UI_Components_attachPickKeys");
        // The grid passes itself to the script as the second argument of the attach call.
        var grid = Assert.IsType<DotNetObjectReference<DataGridInMemory>>(attach.Arguments[1]).Value;
        // The row whose pick button holds tabindex 0 is the single tab stop.
        string TabStop() => cut.Find("button.b3-row-pick[tabindex='0']").GetAttribute("data-row-key")!;
        // Before any key press, the first row holds the tab stop.
        cut.WaitForAssertion(() => Assert.Equal(_bolt.ToString(), TabStop()), Wait);

        // Trace: down from Bolt moves to Nut, then to Gear. Down from the last row, Gear, moves
        // nowhere. Up returns to Nut. So four calls produce three focus calls.
        await cut.InvokeAsync(() => grid.MovePickFocusAsync(_bolt.ToString(), "ArrowDown"));
        await cut.InvokeAsync(() => grid.MovePickFocusAsync(_nut.ToString(), "ArrowDown"));
        await cut.InvokeAsync(() => grid.MovePickFocusAsync(_gear.ToString(), "ArrowDown"));
        await cut.InvokeAsync(() => grid.MovePickFocusAsync(_gear.ToString(), "ArrowUp"));

        Assert.Equal(_nut.ToString(), TabStop());
        Assert.Equal(3, JSInterop.Invocations.Count(i => i.Identifier == "Blazor._internal.domWrapper.focus"));
        // Clicking the button that holds the tab stop picks its row.
        cut.Find("button.b3-row-pick[tabindex='0']").Click();
        Assert.Equal([[_nut]], Picked);

        // Disposing the grid must detach the key handling from the script.
        await DisposeComponentsAsync();
        script.VerifyInvoke("B3_CRUD_UI_Components_detachPickKeys");
    }

    [Fact]
    public async Task After_a_sort_the_arrow_key_focuses_the_button_of_the_row_in_its_new_place()
    {
        var script = JSInterop.SetupModule(RowPickScript);
        script.Mode = JSRuntimeMode.Loose;
        var cut = Grid(RowSelectionMode.Single);
        var grid = Assert.IsType<DotNetObjectReference<DataGridInMemory>>(script.VerifyInvoke("B3_CRUD_UI_Components_attachPickKeys").Arguments[1]).Value;
        // Id of the element passed to the most recent focus call.
        string Focused() => ((ElementReference)JSInterop.Invocations.Last(i => i.Identifier == "Blazor._internal.domWrapper.focus").Arguments[0]!).Id;
        // Down from Nut focuses the third row's button, which at this point shows Gear.
        await cut.InvokeAsync(() => grid.MovePickFocusAsync(_nut.ToString(), "ArrowDown"));
        var thirdRowButton = Focused();

        // The Name sort moves Gear from the third row to the second.
        cut.FindAll("th.e-headercell").Single(h => h.TextContent.Contains("Name")).Click();
        cut.WaitForAssertion(() => Assert.Equal(["Bolt", "Gear", "Nut"], Column(cut, "Name")), Wait);
        // Down from Bolt must now reach Gear in its new place.
        await cut.InvokeAsync(() => grid.MovePickFocusAsync(_bolt.ToString(), "ArrowDown"));

        // Gear moved from the third row to the second: the third row's button now shows Nut.
        Assert.Equal(_gear.ToString(), cut.Find("button.b3-row-pick[tabindex='0']").GetAttribute("data-row-key"));
        // Focus follows the row and not its old position, so a different element is focused this
        // time.
        Assert.NotEqual(thirdRowButton, Focused());
    }

    [Fact]
    public void A_column_named_only_in_VisibleColumns_is_shown_under_its_title()
    {
        // Notes is in no row, yet it is shown under its title with empty cells.
        var cut = Grid(more: p => p.Add(g => g.VisibleColumns, "Name;Notes(title=Remarks)"));

        Assert.Equal(["Name", "Remarks"], Headers(cut));
        Assert.Equal(["", "", ""], Column(cut, "Remarks"));
    }

    [Fact]
    public void Without_VisibleColumns_every_key_but_the_row_key_is_a_column()
    {
        var row = new Dictionary<string, object?> { ["_id"] = _bolt };
        foreach (var i in Enumerable.Range(1, 12)) row[$"C{i}"] = i;

        // The row holds _id and C1 to C12.
        var cut = Grid(rows: [row]);

        // All twelve keys become columns, none dropped and _id left out. Their titles are shown as
        // "C 1" to "C 12".
        Assert.Equal(Enumerable.Range(1, 12).Select(i => $"C {i}"), Headers(cut));
    }

    [Fact]
    public void Missing_values_sort_last_in_both_directions_when_asked()
    {
        var rows = Parts();
        // Nut's Qty is missing.
        rows[1]["Qty"] = null;
        var cut = Grid(rows: rows, more: p => p.Add(g => g.MissingValuesSortLast, true));

        // Ascending gives 5, 9 and then the missing value: Bolt, Gear, Nut. Descending gives 9, 5
        // and still the missing value last: Gear, Bolt, Nut.
        cut.FindAll("th.e-headercell").Single(h => h.TextContent.Contains("Qty")).Click();
        cut.WaitForAssertion(() => Assert.Equal(["Bolt", "Gear", "Nut"], Column(cut, "Name")), Wait);
        cut.FindAll("th.e-headercell").Single(h => h.TextContent.Contains("Qty")).Click();
        cut.WaitForAssertion(() => Assert.Equal(["Gear", "Bolt", "Nut"], Column(cut, "Name")), Wait);
    }

    [Fact]
    public void A_seeded_pick_keeps_only_rows_present_and_loses_rows_taken_away()
    {
        // One seeded id matches no row and is dropped. The remaining two are reported once, in
        // data order: Nut before Gear.
        var cut = Grid(RowSelectionMode.Multiple, more: p => p.Add(g => g.InitialSelectedRowIDs, [_gear, Guid.NewGuid(), _nut]));
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("tr.e-row.e-active").Count), Wait);
        Assert.Equal([[_nut, _gear]], Picked);

        // Rows handed in again without Gear raise a new event holding only Nut.
        cut.Render(p => p.Add(g => g.Rows, Parts().Where(r => !Equals(r["_id"], _gear)).ToList()));

        Assert.Equal([[_nut, _gear], [_nut]], Picked);
        cut.WaitForAssertion(() => Assert.Contains("Nut", cut.Find("tr.e-row.e-active").TextContent), Wait);
    }

    [Fact]
    public void Single_selection_keeps_the_first_seeded_row()
    {
        // Only the first seeded id, Gear, is kept. It also takes the tab stop, and seeding raises
        // no event.
        var cut = Grid(RowSelectionMode.Single, more: p => p.Add(g => g.InitialSelectedRowIDs, [_gear, _nut]));

        cut.WaitForAssertion(() => Assert.Equal(_gear.ToString(), cut.Find("button.b3-row-pick[aria-pressed=true]").GetAttribute("data-row-key")), Wait);
        Assert.Equal(_gear.ToString(), cut.Find("button.b3-row-pick[tabindex='0']").GetAttribute("data-row-key"));
        Assert.Empty(_picks);
    }

    [Fact]
    public void Rows_without_a_key_are_logged_when_rows_can_be_picked()
    {
        var rows = Parts();
        // Gear's row loses its key, which the log reports as one of three rows.
        rows[2].Remove("_id");

        Grid(RowSelectionMode.Multiple, rows);

        Assert.Contains(_log, e => e.Contains("1 of 3 rows carry no Guid under '_id'"));
    }

    /// <summary>
    /// Keeps the logged texts in the given list. For overloads that take a message, the message is
    /// kept rather than the exception text, and system log entries are dropped.
    /// </summary>
    internal sealed class Log(List<string> entries) : IErrorLogger
    {
        public void AddToErrorLog(Exception exception, LogMetaData? metaData = null) => entries.Add(exception.Message);
        public void AddToErrorLog(Exception exception, object? message, LogMetaData? metaData = null) => entries.Add($"{message}");
        public void AddToErrorLog(Exception exception, object? message, string? hint, LogMetaData? metaData = null) => entries.Add($"{message}");
        public void AddToErrorLog(string message, LogMetaData? metaData = null) => entries.Add(message);
        public void AddWarningToErrorLog(string message, LogMetaData? metaData = null) => entries.Add(message);
        public void AddToSystemLog(string message, LogMetaData? metaData = null) { }
    }
}
