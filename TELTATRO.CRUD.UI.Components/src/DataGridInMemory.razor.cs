/*
 * Shows in-memory dictionary rows in a Syncfusion grid and optionally lets users pick one row or
 * several by a Guid key. OnParametersSet rebuilds the rows and columns only when the row list, its
 * count or the visible-column text changes. It also drops picks whose rows are gone and applies a
 * changed selection seed, and OnParametersSetAsync then reports any pick that was dropped. The
 * grid loses its own selection on every rebind, so RestoreSelectionAsync re-applies the stored
 * keys from OnDataBound and OnAfterRenderAsync, and flags make the select and deselect handlers
 * ignore the events this raises. Single mode draws a pick button per row, with one tab stop that
 * JavaScript arrow-key handling moves through MovePickFocusAsync. Record-link columns draw links,
 * and double-clicking a row navigates to its record.
 */
using System.Dynamic;
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.UI.Components.GridCells;
using TELTATRO.CRUD.UI.Components.Helpers;
using TELTATRO.CRUD.UI.Components.JsModules;
using TELTATRO.CRUD.UI.Components.Events;
using TELTATRO.CRUD.UI.Components.Model;
using TELTATRO.Common.Logging;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.Data.Core.Dictionaries;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Grids;

namespace TELTATRO.CRUD.UI.Components;

/// <summary>
/// The pick is held in _selectedKeys and the grid is treated as a view of that set, because the
/// grid's own selection does not survive a rebind; the JS modules and the .NET reference handed to
/// JavaScript are released in DisposeAsync.
/// </summary>
public class DataGridInMemory : ComponentBase, IAsyncDisposable
{
    // The message used to report a record-link conflict to the error log. Tracked so that
    // the component does not report the same conflict repeatedly.
    private string? _reportedRecordLinkConflict;

    //********************************************
    // Record-link routing
    //********************************************

    private bool IsRecordLinkColumn(string columnName)
    {
        // Without a record-link specification no column is a link column.
        return RecordLinkSpecification?.IsLinkColumn(columnName) ?? false;
    }

    private RenderFragment<object> GetCellTemplate(GridColumnTemplateSpecification? columnTemplateSpec, string columnName)
    {
        // The link check comes first, so a link column always gets the link cell even when a
        // template specification also names it; that clash is only logged, by
        // ReportRecordLinkTemplateConflict.
        if (IsRecordLinkColumn(columnName))
        {
            return GridRecordLinkCell.Create(RecordLinkSpecification!, columnName);
        }

        return GridCellTemplate.Create(columnTemplateSpec, columnName);
    }

    private void OnRecordDoubleClick(RecordDoubleClickEventArgs<ExpandoObject> args)
    {
        // A double-click does nothing when no link specification is set or the event carries no
        // row data.
        if (RecordLinkSpecification is null || args?.RowData is null)
        {
            return;
        }

        RecordLinkSpecification.NavigateToRecord(NavigationManager, args.RowData);
    }

    // Reports the first record-link conflict found with the supplied column templates to
    // the error log, once.
    private void ReportRecordLinkTemplateConflict()
    {
        // The result is null when there is no link specification, so nothing is reported.
        var conflict = RecordLinkSpecification?.FindTemplateConflict(GridColumnTemplateSpecifications);

        // Only a message that differs from the last one reported is logged; the stored message is
        // never cleared, so a conflict that goes away and comes back is not logged again.
        if (conflict is null || conflict == _reportedRecordLinkConflict)
        {
            return;
        }

        _reportedRecordLinkConflict = conflict;
        // Logged as an exception tagged with the grid id, so several grids on one page can be told
        // apart.
        ErrorLogger.AddToErrorLog(new System.InvalidOperationException($"DataGridInMemory '{GridId}': {conflict}"), LogMetaData.None);
    }

    /// <summary>
    /// Each dictionary is one row; the columns are taken from the keys found across all rows, plus
    /// any named in VisibleColumns.
    /// </summary>
    [Parameter]
    public IReadOnlyList<IDictionary<string, object?>>? Rows { get; set; }

    /// <summary>
    /// A change to this text rebuilds the columns and rows on the next parameter set.
    /// </summary>
    [Parameter]
    public string? VisibleColumns { get; set; }

    [Parameter]
    public GridColumnTemplateSpecification[]? GridColumnTemplateSpecifications { get; set; }

    [Parameter]
    public bool AutoWrapContentText { get; set; }

    /// <summary>
    /// Zero or a negative value falls back to 10 through SafePageSize.
    /// </summary>
    [Parameter]
    public int PageSize { get; set; } = 10;

    /// <summary>
    /// The default is unique for each instance; the id also names the accessible region element
    /// (with "-a11y" appended) and tags logged conflicts.
    /// </summary>
    [Parameter]
    public string GridId { get; set; } = $"data-grid-in-memory-{Guid.NewGuid():N}";

    [Parameter]
    public string Height { get; set; } = "100%";

    [Parameter]
    public bool EnableToolBar { get; set; } = true;

    [Parameter]
    public bool AllowPaging { get; set; } = true;

    [Parameter]
    public bool AllowSorting { get; set; } = true;

    // The message shown when the grid has no rows. Empty means the Syncfusion default is used.
    [Parameter]
    public string? EmptyMessage { get; set; }

    // The accessible name for the data region. When empty, no label is set.
    [Parameter]
    public string? AccessibleName { get; set; }

    // Pins the row-command (Actions) column so it stays visible while the grid scrolls
    // horizontally. The pin is owned by the app's stylesheet.
    [Parameter]
    public bool PinActionsColumn { get; set; }

    // Renders each row as a card instead of as cells, for small screens.
    [Parameter]
    public bool IsRenderedForSmallScreen { get; set; }

    /// <summary>
    /// Applied to each row as the grid draws it, in OnRowDataBound.
    /// </summary>
    [Parameter]
    public GridRowSpecification? GridRowSpecification { get; set; }

    // True to sort missing values after the shown ones in both directions ("last"); false to
    // sort them first, as Syncfusion does.
    [Parameter]
    public bool MissingValuesSortLast { get; set; }

    /// <summary>
    /// None turns grid selection off; Single adds a pick-button column; Multiple adds a checkbox
    /// column.
    /// </summary>
    [Parameter]
    public RowSelectionMode SelectionMode { get; set; }

    /// <summary>
    /// Receives the picked rows in the order of the data, not the order they were picked, together
    /// with their keys.
    /// </summary>
    [Parameter]
    public EventCallback<RowSelectionChangedEventArgs> OnSelectionChanged { get; set; }

    // The picked rows carried over from another grid. The grid starts with these picked, when
    // they are in the rows it was given, so switching from the table to the grid keeps the pick.
    //
    // The value is read from, never written back: the grid only applies it when the page hands
    // in a different collection - otherwise a deselection would be undone.
    [Parameter]
    public System.Collections.Generic.IReadOnlyCollection<Guid>? InitialSelectedRowIDs { get; set; }

    // The label read for a row's pick button. A blank label, or a function that fails, falls
    // back to "Select" and the row's first shown value.
    [Parameter]
    public System.Func<IDictionary<string, object?>, string?>? PickButtonLabelForRow { get; set; }

    //********************************************
    // Record-link column (renders a value as a page link)
    //********************************************

    // When set, the identified column renders its value as a link built from a route template,
    // with the record's key appended as the argument.
    [Parameter]
    public RecordLinkSpecification? RecordLinkSpecification { get; set; }

    [Inject]
    public IErrorLogger ErrorLogger { get; set; } = default!;

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    /// <summary>
    /// Column models from DataGridColumnLoader; replaced only in RebuildRows.
    /// </summary>
    private IList<GridColumnModel> _columns = new List<GridColumnModel>();
    /// <summary>
    /// The rows handed to the grid, one ExpandoObject per input row with one field per column
    /// definition.
    /// </summary>
    private List<ExpandoObject> _data = new();
    /// <summary>
    /// Starts at -1 so the first parameter set always rebuilds: with Rows null, the reference and
    /// column checks match, but the count 0 differs from -1.
    /// </summary>
    private int _lastRowCount = -1;
    /// <summary>
    /// One comparer serves every column; OnActionBegin tells it which column and direction are
    /// being sorted.
    /// </summary>
    private readonly MissingValuesLastComparer _missingValuesLastComparer = new();

    private const string _mainCssClass = "b3-data-grid";
    /// <summary>
    /// Reset in OnDataBound, so at most one row-function failure is logged per data binding.
    /// </summary>
    private bool _rowFunctionFailureLogged;

    private IReadOnlyList<IDictionary<string, object?>>? _lastRows;
    private string? _lastVisibleColumns;

    // The picked rows, by their key.
    private readonly HashSet<Guid> _selectedKeys = new();
    private SfGrid<ExpandoObject>? _grid;
    private ElementReference _wrapper;
    private DotNetObjectReference<DataGridInMemory>? _selfReference;
    private RowPickJsModule? _pickJsModule;
    private ComponentHelpersJsModule? _helpersJsModule;
    /// <summary>
    /// Set only after the script succeeds, so a failed attempt is tried again on the next data
    /// binding.
    /// </summary>
    private bool _isCommandKeyboardEnabled;
    /// <summary>
    /// Set before attaching is tried, so arrow-key handling is set up at most once even when the
    /// attempt fails.
    /// </summary>
    private bool _pickKeysAttached;
    /// <summary>
    /// Set while parameters are applied and cleared by OnParametersSetAsync, which reports the
    /// changed selection.
    /// </summary>
    private bool _selectionPruned;
    /// <summary>
    /// One stored button reference per row key, so element capture and focusing use the same object
    /// across renders; cleared when rows are rebuilt.
    /// </summary>
    private readonly Dictionary<Guid, PickButtonReference> _pickButtons = new();
    /// <summary>
    /// The row whose pick button alone has tabindex 0; null until RestoreSelectionAsync or a pick
    /// sets it.
    /// </summary>
    private Guid? _tabStopKey;
    /// <summary>
    /// True from when new rows or a new seed arrive until RestoreSelectionAsync runs; selection
    /// events in that window are ignored.
    /// </summary>
    private bool _selectionRestorePending;
    /// <summary>
    /// True only while RestoreSelectionAsync drives the grid, so the events its own calls raise are
    /// not taken as user picks.
    /// </summary>
    private bool _restoringSelection;
    /// <summary>
    /// Compared by reference with the incoming seed to tell whether a new seed was handed in.
    /// </summary>
    private IReadOnlyCollection<Guid>? _lastInitialSelection;
    /// <summary>
    /// Asks the next restore to clear the grid's selection first, so a seed replaces rather than
    /// adds to what the grid holds.
    /// </summary>
    private bool _clearGridSelectionPending;
    /// <summary>
    /// Asks OnAfterRenderAsync to restore the selection when a new seed arrives without a rebuild,
    /// since no data binding will follow to do it.
    /// </summary>
    private bool _gridSyncPending;

    // Set while a Single grid's deselection waits to be reported.
    private bool _deselectReportPending;
    /// <summary>
    /// Checked by delayed and JavaScript work so it stops once the component is disposed.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// How long a Single grid waits before reporting a deselection; a new pick within this time
    /// cancels the report.
    /// </summary>
    private const int DeselectGraceMilliseconds = 100;

    /// <summary>
    /// Static and shared by every instance; the toolbar shows only the search box.
    /// </summary>
    private static readonly List<string> _toolbarItems = new() { "Search" };

    //********************************************
    // Row selection (picking rows)
    //********************************************

    // Gives the button reference kept for a row's pick button.
    private PickButtonReference GetPickButton(Guid? rowKey)
    {
        // A row without a key gets a fresh, unstored reference, so MovePickFocusAsync can never
        // focus its button.
        if (rowKey is null)
        {
            return new PickButtonReference();
        }

        // Created on first request and kept, so the element captured at render is found later by
        // key.
        if (!_pickButtons.TryGetValue(rowKey.Value, out var button))
        {
            button = new PickButtonReference();
            _pickButtons[rowKey.Value] = button;
        }

        return button;
    }

    /// <summary>
    /// Both Single and Multiple count as selectable.
    /// </summary>
    private bool IsSelectable => SelectionMode != RowSelectionMode.None;

    /// <summary>
    /// For example, PageSize 0 or -5 gives 10, and 25 gives 25.
    /// </summary>
    private int SafePageSize => PageSize <= 0 ? 10 : PageSize;

    /// <summary>
    /// Null leaves every column on the grid's default ordering.
    /// </summary>
    private IComparer<object>? SortComparer => MissingValuesSortLast ? _missingValuesLastComparer : null;

    // Tells the comparer which column is sorted, and in which direction.
    private void OnActionBegin(ActionEventArgs<ExpandoObject> args)
    {
        // Paging, searching and other actions leave the comparer's column and direction unchanged.
        if (args.RequestType != Syncfusion.Blazor.Grids.Action.Sorting)
        {
            return;
        }

        _missingValuesLastComparer.SortedColumn = args.ColumnName;
        _missingValuesLastComparer.Direction = args.Direction;
    }

    // Keeps the record-link conflict report current, and applies a changed selection seed.
    protected override void OnParametersSet()
    {
        // For example, a row appended to the same list changes the count from 5 to 6 and forces a
        // rebuild, while a value edited in place with the same count does not.
        var rebuilt = !ReferenceEquals(_lastRows, Rows)
            || _lastVisibleColumns != VisibleColumns
            || _lastRowCount != (Rows?.Count ?? 0);

        // A changed set of rows or columns is copied into the grid's own list and columns.
        if (rebuilt)
        {
            RebuildRows();
        }

        // Checked on every parameter set, since the template specifications can change without the
        // rows changing.
        ReportRecordLinkTemplateConflict();

        // Compared by reference: a new collection with the same ids is applied again, while items
        // added to the same collection are not seen.
        if (ReferenceEquals(_lastInitialSelection, InitialSelectedRowIDs))
        {
            return;
        }

        // Stored before the mode check, so a seed handed in while selection is off is not applied
        // later when selection turns on, unless a new collection arrives.
        _lastInitialSelection = InitialSelectedRowIDs;

        if (!IsSelectable || InitialSelectedRowIDs is null)
        {
            return;
        }

        // Runs after RebuildRows, so the seed is checked against the rows just built.
        ApplyInitialSelection(InitialSelectedRowIDs);

        // A rebuild restores the selection when the grid binds the new rows; otherwise it is
        // restored after the next render.
        if (!rebuilt)
        {
            // With no rebuild there is no data binding to restore the pick, so the restore waits
            // for the next render instead.
            _gridSyncPending = true;
        }
    }

    // Picks the rows named in the seed, kept to rows this grid is given. A mode that keeps one
    // pick keeps only its first row, and the seed's first row takes the pick button.
    private void ApplyInitialSelection(IReadOnlyCollection<Guid> seed)
    {
        // Keys of the rows the grid currently holds; rows without a key are left out.
        var presentKeys = _data
            .Select(GetRowKey)
            .Where(k => k.HasValue)
            .Select(k => k!.Value)
            .ToHashSet();

        // Distinct keeps the order of first appearance. For example, a seed A, B, A, X over rows A
        // and B gives [A, B], and X is dropped.
        var seedKeys = seed.Distinct().Where(presentKeys.Contains).ToList();

        // Single mode keeps one pick. A seed carried over from the table can name several rows.
        if (SelectionMode == RowSelectionMode.Single)
        {
            // With the example above, Single mode keeps only [A].
            seedKeys = seedKeys.Take(1).ToList();
        }

        // Only ids missing from the rows set this, so the host hears that the pick differs from
        // its seed; an id left out by Single mode's limit of one does not set it.
        if (seed.Any(id => !presentKeys.Contains(id)))
        {
            _selectionPruned = true;
        }

        // The seed replaces any existing pick rather than adding to it.
        _selectedKeys.Clear();

        foreach (var key in seedKeys)
        {
            _selectedKeys.Add(key);
        }

        // Multiple mode leaves the tab stop where it was.
        if (SelectionMode == RowSelectionMode.Single && seedKeys.Count > 0)
        {
            _tabStopKey = seedKeys[0];
        }

        // The grid's own selection is cleared and the seed applied again when the selection is
        // next restored.
        _clearGridSelectionPending = true;
        // These two flags are consumed by RestoreSelectionAsync, which runs from OnDataBound after
        // a rebuild or from OnAfterRenderAsync otherwise.
        _selectionRestorePending = true;
    }

    // Copies a changed set of rows into the grid's own list and columns, and drops picks whose
    // rows are gone.
    private void RebuildRows()
    {
        // The inputs are recorded first, so the change check in OnParametersSet matches them until
        // they change again.
        _lastRows = Rows;
        _lastVisibleColumns = VisibleColumns;
        _lastRowCount = Rows?.Count ?? 0;

        // Null rows are handled as an empty list; the columns then come only from VisibleColumns.
        var rows = Rows ?? System.Array.Empty<IDictionary<string, object?>>();

        var definitions = BuildColumnDefinitions(rows, VisibleColumns);

        _columns = new DataGridColumnLoader().LoadColumns(definitions, VisibleColumns, int.MaxValue);

        // Every row gets every defined column, with null where the input row has no value.
        _data = rows.Select(row => ToExpando(row, definitions)).ToList();

        var presentKeys = _data
            .Select(GetRowKey)
            .Where(k => k.HasValue)
            .Select(k => k!.Value)
            .ToHashSet();

        // The count before pruning. For example, with 3 picks and one picked row gone, the count
        // drops to 2 and the pruning is reported.
        var countBeforePruning = _selectedKeys.Count;
        _selectedKeys.IntersectWith(presentKeys);

        // A pick whose row is gone is reported as a changed selection.
        if (_selectedKeys.Count < countBeforePruning)
        {
            _selectionPruned = true;
        }

        // A selectable grid reports rows that carry no key, since they cannot be picked.
        var rowsMissingKeys = IsSelectable
            ? _data.Count(row => GetRowKey(row) is null)
            : 0;

        if (rowsMissingKeys > 0)
        {
            ReportMissingRowKeys(rowsMissingKeys, _data.Count);
        }

        // The pick buttons belong to the old rows. They are asked for again when the rows are
        // told to the grid.
        _pickButtons.Clear();

        // A tab stop on a row that is gone is dropped, and RestoreSelectionAsync chooses a new
        // one.
        if (_tabStopKey is not null && !presentKeys.Contains(_tabStopKey.Value))
        {
            _tabStopKey = null;
        }

        // The pick is applied to the grid again once it is given the new rows.
        _selectionRestorePending = IsSelectable;
    }

    protected override async Task OnParametersSetAsync()
    {
        // Only a pick pruned during OnParametersSet is reported here.
        if (!_selectionPruned)
        {
            return;
        }

        // Cleared before raising, so each pruning is reported once.
        _selectionPruned = false;

        await RaiseSelectionChangedAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Re-applies the pick after a changed selection seed, which the grid's own data
        // binding does not do on its own.
        if (_gridSyncPending)
        {
            // Cleared first, so a render caused by the restore does not restore again.
            _gridSyncPending = false;

            await RestoreSelectionAsync();
        }

        // Only Single mode has pick buttons that need arrow keys, and they are attached once.
        if (SelectionMode != RowSelectionMode.Single || _pickKeysAttached)
        {
            return;
        }

        _pickKeysAttached = true;

        try
        {
            // The reference lets the script call MovePickFocusAsync on this instance.
            _selfReference = DotNetObjectReference.Create(this);
            _pickJsModule = new RowPickJsModule(JSRuntime);

            await _pickJsModule.LoadJsModule();
            await _pickJsModule.AttachPickKeys(_wrapper, _selfReference);
        }
        catch (JSDisconnectedException)
        {
            // The circuit is gone; the flag stays set, so attaching is not tried again.
            return;
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Set first, so a waiting deselection report and the data-bound JavaScript calls do
        // nothing from here on.
        _disposed = true;

        if (_helpersJsModule is not null)
        {
            await _helpersJsModule.DisposeAsync();
        }

        if (_pickJsModule is not null)
        {
            try
            {
                // Detaching is tried only when attaching was tried; a lost connection is ignored
                // here.
                if (_pickKeysAttached)
                {
                    await _pickJsModule.DetachPickKeys(_wrapper);
                }
            }
            catch (JSDisconnectedException)
            {
            }

            await _pickJsModule.DisposeAsync();
        }

        // Released last, after the script that uses it is detached.
        _selfReference?.Dispose();
    }

    private void ReportMissingRowKeys(int missing, int total)
    {
        // Logged on every rebuild that finds rows without keys, with the number missing and the
        // total.
        ErrorLogger?.AddToErrorLog(
            $"DataGridInMemory row selection is on, but {missing} of {total} rows carry no Guid under '{RowKeyField}', " +
            "so they cannot be picked. Check RowKeyField and the row values.",
            LogMetaData.None);
    }

    /// <summary>
    /// The field holding each row's Guid key, used to track picks; it is also added as a hidden
    /// primary-key column while rows can be picked.
    /// </summary>
    [Parameter]
    public string RowKeyField { get; set; } = "_id";

    /// <summary>
    /// The start of the fallback label for pick buttons.
    /// </summary>
    [Parameter]
    public string PickButtonLabel { get; set; } = "Select";

    private Guid? GetRowKey(ExpandoObject row)
    {
        // A null key marks a row that cannot be picked: it is left out of picks and counted by
        // ReportMissingRowKeys.
        return row.GetSafeGuidValue(RowKeyField);
    }

    private string GetPickLabel(ExpandoObject? row)
    {
        // An ExpandoObject can be read as a dictionary of its field names and values.
        IDictionary<string, object?>? values = row;

        if (PickButtonLabelForRow is not null && values is not null)
        {
            try
            {
                var label = PickButtonLabelForRow(values);

                // A blank or whitespace-only label falls through to the built label.
                if (!string.IsNullOrWhiteSpace(label))
                {
                    return label.Trim();
                }
            }
            catch (System.Exception ex)
            {
                // Logged once per data binding, through the same flag as the row functions.
                ReportRowFunctionFailure(ex, "The grid's pick button label function failed; the buttons are labelled from the first shown value.");
            }
        }

        // The first visible column that is not the key column. For example, with PickButtonLabel
        // "Select" and a Name column holding "Ada", the label is "Select Ada"; with a null value
        // it is "Select".
        var firstColumn = _columns.FirstOrDefault(c => c.Visible && c.Name != RowKeyField);
        var value = firstColumn is not null && values is not null && values.TryGetValue(firstColumn.Name, out var raw)
            ? raw?.ToString()
            : null;

        return $"{PickButtonLabel} {value}".Trim();
    }

    // The pressed state of a row's pick button.
    private string GetPickedText(Guid? rowKey)
    {
        // The text for aria-pressed; a row without a key always shows "false".
        return rowKey is not null && _selectedKeys.Contains(rowKey.Value) ? "true" : "false";
    }

    // The tabindex that puts exactly one pick button of the pick in the focus order.
    private int GetPickTabIndex(Guid? rowKey)
    {
        // Rows without a key, and every row while the tab stop is null, get -1.
        return rowKey is not null && rowKey == _tabStopKey ? 0 : -1;
    }

    private async Task OnRowSelected(RowSelectEventArgs<ExpandoObject> args)
    {
        // A selection change while the stored one is being applied (in either direction) is the
        // grid restoring the pick, not a pick.
        if (_restoringSelection || _selectionRestorePending)
        {
            return;
        }

        // A new pick supersedes a deselection still waiting to be reported.
        _deselectReportPending = false;

        // Single mode replaces the pick and moves the tab stop to the picked row; a row without a
        // key clears the pick.
        if (SelectionMode == RowSelectionMode.Single)
        {
            var key = GetRowKey(args.Data);

            _selectedKeys.Clear();

            if (key is not null)
            {
                _selectedKeys.Add(key.Value);
            }

            _tabStopKey = key;
        }
        else
        {
            // Multiple mode adds the row's key and any keys the event reports in Datas, such as
            // all rows after a header-checkbox click.
            foreach (var key in KeysOf(args.Data, args.Datas))
            {
                _selectedKeys.Add(key);
            }
        }

        // Re-rendered so the pick column shows the new pressed state and tab order.
        StateHasChanged();

        await RaiseSelectionChangedAsync();
    }

    private async Task OnRowDeselected(RowDeselectEventArgs<ExpandoObject> args)
    {
        if (_restoringSelection || _selectionRestorePending)
        {
            return;
        }

        // A header-checkbox click deselects every row it reports in Datas; otherwise only the
        // row itself is deselected.
        var keys = args.IsHeaderCheckboxClicked ? KeysOf(args.Data, args.Datas) : KeysOf(args.Data, null);

        foreach (var key in keys)
        {
            _selectedKeys.Remove(key);
        }

        StateHasChanged();

        // A Single grid reports a deselection after a short grace period, so a pick that moves
        // to another row is reported once, as a selection.
        if (SelectionMode == RowSelectionMode.Single)
        {
            _deselectReportPending = true;

            // Not awaited, so the handler returns at once; a RowSelected within the grace period
            // clears the flag and the report is skipped.
            ReportDeselectAfterGraceAsync();

            return;
        }

        await RaiseSelectionChangedAsync();
    }

    private async Task ReportDeselectAfterGraceAsync()
    {
        try
        {
            await Task.Delay(DeselectGraceMilliseconds);

            // The delayed work runs back through the renderer's dispatcher before touching
            // component state.
            await InvokeAsync(async () =>
            {
                // Skipped when the component is gone or a new pick has already been reported.
                if (_disposed || !_deselectReportPending)
                {
                    return;
                }

                _deselectReportPending = false;

                await RaiseSelectionChangedAsync();
            });
        }
        catch (System.Exception e) when (e is ObjectDisposedException or JSDisconnectedException or TaskCanceledException)
        {
            // Moved on or closed.
        }
        catch (System.Exception ex)
        {
            ErrorLogger?.AddToErrorLog(ex, "The grid could not report a cleared pick.", LogMetaData.None);
        }
    }

    private List<Guid> KeysOf(ExpandoObject data, IEnumerable<ExpandoObject>? datas)
    {
        // The row itself is appended after Datas; null rows and rows without a key are skipped,
        // and duplicates removed. For example, Datas [A, B] with Data B gives [A, B].
        return (datas ?? Enumerable.Empty<ExpandoObject>())
            .Append(data)
            .Where(row => row is not null)
            .Select(GetRowKey)
            .Where(k => k.HasValue)
            .Select(k => k!.Value)
            .Distinct()
            .ToList();
    }

    private async Task RaiseSelectionChangedAsync()
    {
        // Without a listener the pick is still kept, but nothing is built or sent.
        if (!OnSelectionChanged.HasDelegate)
        {
            return;
        }

        // Built from _data, so the rows come in data order and picks whose rows are gone cannot
        // appear.
        var picked = _data
            .Where(row => GetRowKey(row) is { } key && _selectedKeys.Contains(key))
            .ToList();

        var ids = picked.Select(row => GetRowKey(row)!.Value).ToList();

        await OnSelectionChanged.InvokeAsync(new RowSelectionChangedEventArgs(picked, ids));
    }

    // The arrow keys move focus between a Single grid's pick buttons, like radio buttons. The
    // next button is found from the grid's current view rather than from the DOM.
    [JSInvokable]
    public async Task MovePickFocusAsync(string rowKeyText, string key)
    {
        if (!Guid.TryParse(rowKeyText, out var rowKey) || _grid is null)
        {
            return;
        }

        // Only ArrowDown and ArrowUp move focus; any other key does nothing.
        var step = key switch
        {
            "ArrowDown" => 1,
            "ArrowUp" => -1,
            _ => 0
        };

        if (step == 0)
        {
            return;
        }

        // The order of the rows that can carry a pick, as the grid shows them.
        var shown = (await _grid.GetCurrentViewRecordsAsync()).ToList();

        // A key not in the view gives FindIndex -1, so ArrowDown then lands on the first row and
        // ArrowUp stops.
        var index = shown.FindIndex(row => GetRowKey(row) == rowKey) + step;

        // Focus does not wrap: ArrowUp on the first row gives -1 and ArrowDown on the last gives
        // Count, and both stop.
        if (index < 0 || index >= shown.Count)
        {
            return;
        }

        var nextKey = GetRowKey(shown[index]);

        // The next row must have a key and a rendered button to take focus.
        if (nextKey is null || !_pickButtons.TryGetValue(nextKey.Value, out var button))
        {
            return;
        }

        _tabStopKey = nextKey;

        // Re-rendered before focusing, so the new button already has tabindex 0 when it gets
        // focus.
        await InvokeAsync(StateHasChanged);

        await button.Element.FocusAsync();
    }

    // Restores the stored selection in the grid. When asked to, the grid's own selection is
    // cleared first, then the picked rows of the current view that the grid does not hold yet
    // are selected. This runs again from OnDataBound, since rebinding the rows clears the
    // grid's own selection.
    private async Task RestoreSelectionAsync()
    {
        // Before the grid reference is captured there is nothing to restore, and the pending flags
        // stay set.
        if (_grid is null)
        {
            return;
        }

        // Set so the events raised by the calls below are ignored by OnRowSelected and
        // OnRowDeselected.
        _selectionRestorePending = false;
        _restoringSelection = true;

        try
        {
            if (_clearGridSelectionPending)
            {
                _clearGridSelectionPending = false;

                await _grid.ClearSelectionAsync();
            }

            // Only rows on the current page are handled; picks on other pages are applied when
            // those pages bind, through OnDataBound.
            var view = (await _grid.GetCurrentViewRecordsAsync()).ToList();
            var viewKeys = view.Select(GetRowKey).ToList();

            // The first row's key, which may be null when that row has no key or the view is
            // empty.
            var anchor = viewKeys.FirstOrDefault();

            // The tab stop stays on its row while the view shows it; otherwise it moves to the
            // first picked row shown, or else to the first row.
            Guid? selectTabKey;

            if (_tabStopKey is null || !viewKeys.Contains(_tabStopKey))
            {
                // For example, with picks on rows C and E and a view of B, C, D, the tab stop
                // moves to C; with no picks shown it moves to B.
                var kept = viewKeys.FirstOrDefault(k => k is { } key && _selectedKeys.Contains(key));

                selectTabKey = kept ?? anchor;
            }
            else
            {
                selectTabKey = _tabStopKey;
            }

            var tabStopChanged = selectTabKey != _tabStopKey;
            _tabStopKey = selectTabKey;

            if (_selectedKeys.Count > 0)
            {
                // Rows the grid already holds are skipped, so they are not selected twice.
                var alreadySelected = (await _grid.GetSelectedRecordsAsync())
                    .Select(row => GetRowKey(row))
                    .ToHashSet();

                // Positions within the current view, which is what the grid's select calls take.
                var indexes = Enumerable.Range(0, view.Count)
                    .Where(i => viewKeys[i] is { } key && _selectedKeys.Contains(key) && !alreadySelected.Contains(key))
                    .ToArray();

                if (indexes.Length > 0)
                {
                    if (SelectionMode == RowSelectionMode.Single)
                    {
                        // Single mode selects only the first matching row.
                        await _grid.SelectRowAsync(indexes[0], null, false);
                    }
                    else
                    {
                        await _grid.SelectRowsAsync(indexes);
                    }
                }
            }

            // The pick buttons' tab order follows the tab stop, so a moved tab stop is shown
            // straight away.
            if (tabStopChanged)
            {
                // Re-rendered only when the tab stop moved, since the restore itself changes no
                // pick.
                StateHasChanged();
            }
        }
        finally
        {
            // Reset even when a grid call fails; otherwise every later pick would be ignored.
            _restoringSelection = false;
        }
    }

    /// <summary>
    /// Columns follow the order in which keys are first met across rows. Each column's type stays
    /// string until a non-null, non-string value is met, and that value's type then stays: for
    /// values null, 3, "a", 4.5 the column becomes Int32.
    /// </summary>
    private static IColumnDefinition[] BuildColumnDefinitions(IReadOnlyList<IDictionary<string, object?>> rows, string? visibleColumns)
    {
        var columnNames = new List<string>();
        var types = new Dictionary<string, Type>();

        foreach (var row in rows)
        {
            foreach (var (key, value) in row)
            {
                if (!types.ContainsKey(key))
                {
                    columnNames.Add(key);
                    types[key] = typeof(string);
                }

                if (value is not null && types[key] == typeof(string) && value is not string)
                {
                    types[key] = value.GetType();
                }
            }
        }

        // Columns named in the visible-column settings get a definition even when no row
        // carries a value for them, so their formatting and width settings still apply.
        if (!string.IsNullOrWhiteSpace(visibleColumns))
        {
            // Each setting is parsed for its column name; settings without one add nothing.
            foreach (var setting in VisibleColumnParser.SplitByColumnSeparator(visibleColumns))
            {
                var columnName = VisibleColumnParser.GetColumnSettings(setting)
                    .Select(settings => settings.TryGetValue(ColumnsSettingType.Column, out var name) ? name : null)
                    .FirstOrDefault(name => name is not null);

                // For example, a setting naming "Notes" when no row has a Notes key still adds a
                // string column.
                if (columnName is not null && !types.ContainsKey(columnName))
                {
                    columnNames.Add(columnName);
                    types[columnName] = typeof(string);
                }
            }
        }

        return columnNames
            .Select(name => ColumnDefinitionFactory.GetColumnDefinition(name, types[name], false, 0, -1))
            .ToArray();
    }

    private static ExpandoObject ToExpando(IDictionary<string, object?> row, IColumnDefinition[] definitions)
    {
        var expando = new ExpandoObject();
        // Values are written through the dictionary view of the ExpandoObject.
        IDictionary<string, object?> values = expando;

        foreach (var definition in definitions)
        {
            // Every definition gets a field, so rows missing a key still carry it, as null.
            values[definition.Name] = row.TryGetValue(definition.Name, out var value) ? value : null;
        }

        return expando;
    }

    // Applies the host's row class and id as the grid draws each row.
    private void OnRowDataBound(RowDataBoundEventArgs<ExpandoObject> args)
    {
        // Failures of the host's row functions are passed to ReportRowFunctionFailure, which logs
        // only the first.
        GridRowSpecification.ApplyTo(GridRowSpecification, args.Data, args.Row, ReportRowFunctionFailure);
    }

    private async Task OnDataBound()
    {
        // A new binding may log a row-function failure again.
        _rowFunctionFailureLogged = false;

        // Rebinding clears the grid's own selection, so the pick is applied again.
        if (IsSelectable)
        {
            // Rebinding after a page, sort or search change clears the grid's own selection, so
            // the stored pick is applied again here.
            await RestoreSelectionAsync();
        }

        // Runs on each binding but succeeds once, as its flag shows.
        await EnableCommandKeyboardAccess();

        await SetGridAccessibility();
    }

    private async Task EnableCommandKeyboardAccess()
    {
        if (_disposed || _isCommandKeyboardEnabled)
        {
            return;
        }

        try
        {
            // The module is shared with SetGridAccessibility and created by whichever runs first.
            _helpersJsModule ??= new ComponentHelpersJsModule(JSRuntime);

            await _helpersJsModule.LoadJsModule();
            await _helpersJsModule.EnableCommandKeyboard(_wrapper);

            _isCommandKeyboardEnabled = true;
        }
        catch (JSDisconnectedException)
        {
        }
        catch (Exception ex)
        {
            ErrorLogger?.AddToErrorLog(ex, LogMetaData.None);
        }
    }

    private async Task SetGridAccessibility()
    {
        if (_disposed)
        {
            return;
        }

        try
        {
            _helpersJsModule ??= new ComponentHelpersJsModule(JSRuntime);

            await _helpersJsModule.LoadJsModule();
            // Tells the script the total row count; before the grid reference exists, the count of
            // held rows is used.
            await _helpersJsModule.SetGridAccessibility(_wrapper, _grid?.TotalItemCount ?? _data.Count);
        }
        catch (JSDisconnectedException)
        {
        }
        catch (Exception ex)
        {
            ErrorLogger?.AddToErrorLog(ex, LogMetaData.None);
        }
    }

    // Records a failure of a host row function once, and shows the row without the function.
    private void ReportRowFunctionFailure(Exception ex)
    {
        ReportRowFunctionFailure(ex, "The grid's row class or row id function failed; the rows are drawn without it.");
    }

    private void ReportRowFunctionFailure(Exception ex, string message)
    {
        // Later failures in the same binding are dropped, so a failing function on every row logs
        // once.
        if (_rowFunctionFailureLogged)
        {
            return;
        }

        _rowFunctionFailureLogged = true;

        ErrorLogger?.AddToErrorLog(ex, message, LogMetaData.None);
    }

    // Produces a CSS class name based on the main CSS class name and a subcomponent name.
    private string GetCssClass(string subCssClass)
    {
        // For example, an empty suffix gives "b3-data-grid", and "--pinned-actions" gives
        // "b3-data-grid--pinned-actions".
        return _mainCssClass + subCssClass;
    }

    // The visible columns, without the row key column while rows can be picked, since the grid
    // adds that column itself.
    private IEnumerable<GridColumnModel> ShownColumns => _columns
        .Where(c => c.Visible && (!IsSelectable || c.Name != RowKeyField));

    // True when the last shown column is the row-command (Actions) column.
    private bool HasActionsColumnLast => string.Equals(ShownColumns.LastOrDefault()?.Name, "Actions", StringComparison.OrdinalIgnoreCase);

    // The wrapper class, including the opt-in pinned-actions modifier when the Actions column
    // is the last one shown.
    private string WrapperCssClass
    {
        get
        {
            // The pinned modifier is added only when pinning is asked for and Actions is the last
            // shown column.
            if (!PinActionsColumn || !HasActionsColumnLast)
            {
                return GetCssClass(string.Empty);
            }

            return GetCssClass(string.Empty) + " " + GetCssClass("--pinned-actions");
        }
    }

    // Finds a column's template specification from the effective collection.
    private GridColumnTemplateSpecification? GetTemplateSpecificationForColumn(string columnName)
    {
        if (GridColumnTemplateSpecifications is null)
        {
            return null;
        }

        // Matched without case; the first matching specification wins.
        return GridColumnTemplateSpecifications.FirstOrDefault(q => q.ColumnName.Equals(columnName, StringComparison.OrdinalIgnoreCase));
    }

    //********************************************
    // Rendering
    //********************************************

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The wrapper element is captured for the scripts. It holds an empty role="grid" element
        // that carries the accessible label, followed by the Syncfusion grid.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", WrapperCssClass);
        builder.AddAttribute(2, "data-is-loaded", "true");
        builder.AddElementReferenceCapture(3, element => _wrapper = element);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "role", "grid");
        builder.AddAttribute(6, "id", GridId + "-a11y");
        // A null value leaves the attribute out, so no empty label is set.
        builder.AddAttribute(7, "aria-label", string.IsNullOrWhiteSpace(AccessibleName) ? null : AccessibleName);
        builder.CloseElement();

        builder.OpenComponent<SfGrid<ExpandoObject>>(8);
        builder.AddAttribute(9, "ID", GridId);
        builder.AddAttribute(10, "DataSource", _data);
        builder.AddAttribute(11, "AllowFiltering", false);
        builder.AddAttribute(12, "AllowSorting", AllowSorting);
        // Multi-column sorting is off while missing values sort last, since the comparer tracks
        // only one sorted column.
        builder.AddAttribute(13, "AllowMultiSorting", !MissingValuesSortLast);
        builder.AddAttribute(14, "AllowSelection", IsSelectable);
        builder.AddAttribute(15, "AllowPaging", AllowPaging);
        builder.AddAttribute(16, "EnableHover", true);
        builder.AddAttribute(17, "AllowGrouping", false);
        builder.AddAttribute(18, "Height", Height);
        builder.AddAttribute(19, "RowHeight", 0d);
        builder.AddAttribute(20, "ClipMode", ClipMode.Ellipsis);
        builder.AddAttribute(21, "EnableAdaptiveUI", true);
        builder.AddAttribute(22, "RowRenderingMode", IsRenderedForSmallScreen ? RowDirection.Vertical : RowDirection.Horizontal);
        // Null turns the toolbar and its search box off.
        builder.AddAttribute(23, "Toolbar", EnableToolBar ? _toolbarItems : null);
        builder.AddAttribute(24, "AllowTextWrap", AutoWrapContentText);
        builder.AddAttribute(25, "ChildContent", (RenderFragment)BuildGridContent);
        builder.AddComponentReferenceCapture(26, component => _grid = (SfGrid<ExpandoObject>)component);
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildGridContent(RenderTreeBuilder builder)
    {
        // The grid's events are routed to this component's handlers.
        builder.OpenComponent<GridEvents<ExpandoObject>>(0);
        builder.AddAttribute(1, "RowDataBound", EventCallback.Factory.Create<RowDataBoundEventArgs<ExpandoObject>>(this, OnRowDataBound));
        builder.AddAttribute(2, "DataBound", EventCallback.Factory.Create<object>(this, OnDataBound));
        builder.AddAttribute(3, "OnActionBegin", EventCallback.Factory.Create<ActionEventArgs<ExpandoObject>>(this, OnActionBegin));
        builder.AddAttribute(4, "RowSelected", EventCallback.Factory.Create<RowSelectEventArgs<ExpandoObject>>(this, OnRowSelected));
        builder.AddAttribute(5, "RowDeselected", EventCallback.Factory.Create<RowDeselectEventArgs<ExpandoObject>>(this, OnRowDeselected));
        builder.AddAttribute(6, "OnRecordDoubleClick", EventCallback.Factory.Create<RecordDoubleClickEventArgs<ExpandoObject>>(this, OnRecordDoubleClick));
        builder.CloseComponent();

        builder.OpenComponent<GridTextWrapSettings>(7);
        builder.AddAttribute(8, "WrapMode", WrapMode.Content);
        builder.CloseComponent();

        builder.OpenComponent<GridPageSettings>(9);
        // The page size is never zero or negative here.
        builder.AddAttribute(10, "PageSize", SafePageSize);
        builder.CloseComponent();

        if (IsSelectable)
        {
            builder.OpenComponent<GridSelectionSettings>(11);
            builder.AddAttribute(12, "Mode", Syncfusion.Blazor.Grids.SelectionMode.Row);
            // The pick persists across pages using the hidden key column, which is marked as the
            // primary key.
            builder.AddAttribute(13, "PersistSelection", true);
            builder.AddAttribute(14, "Type", SelectionMode == RowSelectionMode.Multiple ? SelectionType.Multiple : SelectionType.Single);
            builder.CloseComponent();
        }

        builder.OpenComponent<GridColumns>(15);
        builder.AddAttribute(16, "ChildContent", (RenderFragment)BuildGridColumns);
        builder.CloseComponent();

        // An empty or null message leaves the grid's own empty-row text in place.
        if (!string.IsNullOrEmpty(EmptyMessage))
        {
            builder.OpenComponent<GridTemplates>(17);
            builder.AddAttribute(18, "EmptyRecordTemplate", (RenderFragment<EmptyRecordTemplateContext>)(context => templateBuilder =>
            {
                templateBuilder.OpenElement(0, "span");
                templateBuilder.AddContent(1, EmptyMessage);
                templateBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }
    }

    private void BuildGridColumns(RenderTreeBuilder builder)
    {
        // Multiple mode gets a checkbox column that also has the header checkbox.
        if (SelectionMode == RowSelectionMode.Multiple)
        {
            builder.OpenComponent<GridColumn>(0);
            builder.AddAttribute(1, "Type", ColumnType.CheckBox);
            builder.AddAttribute(2, "Width", "50px");
            builder.AddAttribute(3, "AllowSorting", false);
            builder.AddAttribute(4, "AllowFiltering", false);
            builder.AddAttribute(5, "ShowInColumnChooser", false);
            builder.AddAttribute(6, "AllowGrouping", false);
            builder.CloseComponent();
        }

        // Single mode gets a column of pick buttons that act like radio buttons.
        if (SelectionMode == RowSelectionMode.Single)
        {
            builder.OpenComponent<GridColumn>(7);
            builder.AddAttribute(8, "Width", "44px");
            builder.AddAttribute(9, "AllowSorting", false);
            builder.AddAttribute(10, "AllowFiltering", false);
            builder.AddAttribute(11, "ShowInColumnChooser", false);
            builder.AddAttribute(12, "AllowGrouping", false);
            builder.AddAttribute(13, "TextAlign", TextAlign.Justify);
            builder.AddAttribute(14, "HeaderTemplate", (RenderFragment<object>)(context => headerBuilder =>
            {
                // The header text is hidden visually but read by screen readers.
                headerBuilder.AddMarkupContent(0, "<span class=\"visually-hidden\">Selected</span>");
            }));
            builder.AddAttribute(15, "Template", (RenderFragment<object>)(pickContext => cellBuilder =>
            {
                var row = pickContext as ExpandoObject;
                var rowKey = GetRowKey(row!);
                // The stored button reference for this row, filled by the element capture below.
                var pickButton = GetPickButton(rowKey);

                cellBuilder.OpenElement(0, "button");
                cellBuilder.AddAttribute(1, "type", "button");
                cellBuilder.AddAttribute(2, "class", "b3-row-pick");
                // Only the tab-stop row's button is in the tab order; the others are reached with
                // the arrow keys.
                cellBuilder.AddAttribute(3, "tabindex", GetPickTabIndex(rowKey));
                cellBuilder.AddAttribute(4, "aria-label", GetPickLabel(row));
                cellBuilder.AddAttribute(5, "aria-pressed", GetPickedText(rowKey));
                // A row without a key gets no value, since a null attribute is left out.
                cellBuilder.AddAttribute(6, "data-row-key", rowKey);
                // Captured into the stored reference so MovePickFocusAsync can focus this button.
                cellBuilder.AddElementReferenceCapture(7, element => pickButton.Element = element);

                // A check icon, hidden from screen readers, marks the picked row; aria-pressed
                // carries the state for them.
                if (rowKey.HasValue && _selectedKeys.Contains(rowKey.Value))
                {
                    cellBuilder.AddMarkupContent(8, "<i class=\"bi bi-check-circle-fill\" aria-hidden=\"true\"></i>");
                }

                cellBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }

        // The key column is hidden and zero wide; it exists only so the grid can identify rows.
        if (IsSelectable)
        {
            builder.OpenComponent<GridColumn>(16);
            builder.AddAttribute(17, "Field", RowKeyField);
            builder.AddAttribute(18, "Type", ColumnType.String);
            builder.AddAttribute(19, "IsPrimaryKey", true);
            builder.AddAttribute(20, "Visible", false);
            builder.AddAttribute(21, "ShowInColumnChooser", false);
            builder.AddAttribute(22, "Width", "0");
            builder.CloseComponent();
        }

        // Each shown column takes one of three paths: date, boolean, or a general cell that may be
        // a link or a template.
        foreach (var column in ShownColumns)
        {
            var columnHeaderText = column.DisplayName;
            var templateSpec = GetTemplateSpecificationForColumn(column.Name);
            var isRecordLink = IsRecordLinkColumn(column.Name);

            // Dates without a link or template use GridDateCell; with no format given,
            // "MM/dd/yyyy" is used.
            if (!isRecordLink && templateSpec is null && (column.Type.IsDateTime() || column.Type.IsLocalDate()))
            {
                var columnFormat = string.IsNullOrWhiteSpace(column.Format) ? "MM/dd/yyyy" : column.Format;

                builder.OpenComponent<GridColumn>(23);
                builder.AddAttribute(24, "AllowSorting", true);
                builder.AddAttribute(25, "SortComparer", SortComparer);
                builder.AddAttribute(26, "Field", column.Name);
                builder.AddAttribute(27, "TextAlign", column.Align);
                builder.AddAttribute(28, "HeaderText", columnHeaderText);
                builder.AddAttribute(29, "Format", columnFormat);
                builder.AddAttribute(30, "Type", ColumnType.String);
                builder.AddAttribute(31, "Width", column.Width);
                builder.AddAttribute(32, "HeaderTemplate", HeaderTextTemplate(columnHeaderText));
                builder.AddAttribute(33, "Template", (RenderFragment<object>)(context => cellBuilder =>
                {
                    cellBuilder.OpenComponent<GridDateCell>(0);
                    cellBuilder.AddAttribute(1, "Row", context as ExpandoObject);
                    cellBuilder.AddAttribute(2, "Column", column);
                    cellBuilder.AddAttribute(3, "Format", columnFormat);
                    cellBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else if (!isRecordLink && templateSpec is null && column.Type.IsBoolean())
            {
                builder.OpenComponent<GridColumn>(34);
                builder.AddAttribute(35, "AllowSorting", true);
                builder.AddAttribute(36, "SortComparer", SortComparer);
                builder.AddAttribute(37, "Field", column.Name);
                builder.AddAttribute(38, "TextAlign", column.Align);
                builder.AddAttribute(39, "Width", column.Width);
                builder.AddAttribute(40, "Format", column.Format);
                builder.AddAttribute(41, "HeaderText", columnHeaderText);
                builder.AddAttribute(42, "HeaderTemplate", HeaderTextTemplate(columnHeaderText));
                builder.AddAttribute(43, "Template", (RenderFragment<object>)(context => cellBuilder =>
                {
                    cellBuilder.OpenComponent<GridBooleanCell>(0);
                    cellBuilder.AddAttribute(1, "Row", context as ExpandoObject);
                    cellBuilder.AddAttribute(2, "ColumnName", column.Name);
                    cellBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else
            {
                // Link columns, template columns and all other types end up here.
                var cellTemplate = GetCellTemplate(templateSpec, column.Name);

                builder.OpenComponent<GridColumn>(44);
                builder.AddAttribute(45, "AllowSorting", true);
                builder.AddAttribute(46, "SortComparer", SortComparer);
                builder.AddAttribute(47, "Template", cellTemplate);
                builder.AddAttribute(48, "Field", column.Name);
                builder.AddAttribute(49, "Type", ColumnType.String);
                builder.AddAttribute(50, "TextAlign", column.Align);
                builder.AddAttribute(51, "Format", column.Format);
                builder.AddAttribute(52, "Width", column.Width);
                builder.AddAttribute(53, "HeaderText", columnHeaderText);
                builder.AddAttribute(54, "DisableHtmlEncode", column.DisableHtmlEncode);
                builder.AddAttribute(55, "HeaderTemplate", HeaderTextTemplate(columnHeaderText));
                builder.CloseComponent();
            }
        }
    }

    // A column header that shows its text in a span.
    private static RenderFragment<object> HeaderTextTemplate(string headerText)
    {
        // The header text is shown as plain content inside a span.
        return context => headerBuilder =>
        {
            headerBuilder.OpenElement(0, "span");
            headerBuilder.AddContent(1, headerText);
            headerBuilder.CloseElement();
        };
    }
}
