// Stand-in for Syncfusion Blazor (not served), written from 006's callers (DataGrid.Render.cs and the
// DataGrid*.cs code-behind, DataGridInMemory.razor.cs, CustomDataGridAdaptor.cs): a grid drawn as a
// plain HTML table.
using System.Collections;
using System.Globalization;
using System.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Data;
using Syncfusion.Blazor.Navigations;

namespace Syncfusion.Blazor.Grids;

/// <summary>
/// Draws a &lt;table&gt; of the rows of the current page: read from the DataAdaptor inside its
/// SfDataManager (ReadAsync with a DataManagerRequest for the page, sort, filters, search, grouping
/// and aggregates), or taken from DataSource and sorted, filtered, searched and paged in memory.
/// Configured by its child parts (GridColumns, settings, GridEvents...), it draws a toolbar, a
/// column chooser, sortable headers, a filter bar, selectable rows, command buttons, group captions,
/// detail rows, aggregate footers, a pager and an add/edit dialog, and raises the GridEvents.
/// EnableHover, EnableAdaptiveUI, EnableVirtualization, EnableVirtualMaskRow, AllowExcelExport and
/// AllowPdfExport are accepted and change nothing (the stand-in has no stylesheet, draws every row
/// of the page and writes no Excel or PDF files).
/// </summary>
public class SfGrid<TValue> : ComponentBase, IGridParent
{
    [Inject] private IJSRuntime JS { get; set; } = default!;

    [Parameter] public string? ID { get; set; }
    [Parameter] public IEnumerable<TValue>? DataSource { get; set; }
    [Parameter] public bool AllowPaging { get; set; }
    [Parameter] public bool AllowSorting { get; set; }
    [Parameter] public bool AllowMultiSorting { get; set; }
    [Parameter] public bool AllowFiltering { get; set; }
    [Parameter] public bool AllowSelection { get; set; } = true;
    [Parameter] public bool AllowGrouping { get; set; }
    [Parameter] public bool AllowTextWrap { get; set; }
    [Parameter] public bool AllowRowDragAndDrop { get; set; }
    [Parameter] public bool AllowExcelExport { get; set; }
    [Parameter] public bool AllowPdfExport { get; set; }
    [Parameter] public bool ShowColumnChooser { get; set; }
    [Parameter] public bool EnableHover { get; set; } = true;
    [Parameter] public bool EnableAdaptiveUI { get; set; }
    [Parameter] public bool EnableVirtualization { get; set; }
    [Parameter] public bool EnableVirtualMaskRow { get; set; }
    [Parameter] public string? Height { get; set; }
    [Parameter] public double RowHeight { get; set; }
    [Parameter] public ClipMode ClipMode { get; set; } = ClipMode.Ellipsis;
    [Parameter] public RowDirection RowRenderingMode { get; set; }

    /// <summary>ItemModel buttons, and the built-in items "Search" (a search box) and "ColumnChooser".</summary>
    [Parameter] public IEnumerable<object>? Toolbar { get; set; }

    [Parameter] public RenderFragment? ChildContent { get; set; }

    // Parts registered by the child components, in registration order.
    private readonly List<object> _parts = new();

    // The current page: its data rows, and what is drawn (group captions and rows).
    private List<TValue> _records = new();
    private List<DisplayRow> _display = new();
    private readonly Dictionary<int, CellDOM> _rowDom = new();
    private readonly Dictionary<(int Row, GridColumn Column), CellDOM> _cellDom = new();
    private int _totalCount;
    private IDictionary<string, object>? _aggregates;

    private List<TValue> _selected = new();
    private List<SortColumn> _sorts = new();
    private readonly Dictionary<string, WhereFilter> _filters = new();
    private readonly Dictionary<string, string> _filterText = new();
    private string? _searchKey;
    private string _searchText = "";
    private int _page = 1;
    private int? _chosenPageSize;

    private bool _editing;
    private bool _isAdd;
    private TValue _editRecord = default!;

    private bool _spinner;
    private bool _chooserOpen;
    private readonly HashSet<Group> _collapsed = new();
    private readonly HashSet<object> _expandedDetails = new(ReferenceEqualityComparer.Instance);
    private int _dragFrom = -1;

    private bool _loadedOnce;
    private bool _reloadPending;
    private bool _groupingChanged;
    private bool _dataBoundPending;
    private int _loadVersion;
    private string? _settingsSignature;
    private IEnumerable<TValue>? _lastDataSource;

    private sealed record DisplayRow(Group? Caption, int RowIndex, Group[] Path);

    // ----- public members used by callers -----

    public List<TValue> SelectedRecords => _selected;

    /// <summary>Positions, in the current page, of the selected rows shown on it.</summary>
    public List<int> SelectedRowIndexes => _selected.Select(r => _records.IndexOf(r)).Where(i => i >= 0).ToList();

    /// <summary>True while the add/edit dialog is open.</summary>
    public bool IsEdit => _editing;

    /// <summary>The number of rows matching the current filters and search, over all pages.</summary>
    public int TotalItemCount => _totalCount;

    /// <summary>Reads the rows again (OnActionBegin/OnActionComplete with Refresh). resetPage goes back to page 1.</summary>
    public async Task Refresh(bool resetPage = false)
    {
        await RunActionAsync(new ActionEventArgs<TValue> { RequestType = Action.Refresh }, () =>
        {
            if (resetPage)
            {
                _page = 1;
            }
            return LoadAsync();
        });
    }

    public Task<List<TValue>> GetCurrentViewRecordsAsync() => Task.FromResult(_records.ToList());

    public Task<List<TValue>> GetSelectedRecordsAsync() => Task.FromResult(_selected.ToList());

    public Task<List<GridColumn>> GetVisibleColumnsAsync() => Task.FromResult(Columns.Where(c => c.IsShown).ToList());

    /// <summary>
    /// Selects the row at index (in the current page) in place of the current selection; with
    /// isToggle true a selected row is deselected instead. The stand-in moves no focus, so
    /// requireFocus changes nothing.
    /// </summary>
    public async Task SelectRowAsync(int index, bool? isToggle = null, bool requireFocus = true)
    {
        if (index < 0 || index >= _records.Count)
        {
            return;
        }
        var row = _records[index];
        if (isToggle == true && _selected.Contains(row))
        {
            await DeselectAsync(new List<TValue> { row }, false);
        }
        else
        {
            await SelectAsync(new List<TValue> { row }, replace: true);
        }
        await RerenderAsync();
    }

    /// <summary>Selects the rows at these indexes (in the current page) in place of the current selection.</summary>
    public async Task SelectRowsAsync(int[] indexes)
    {
        var rows = indexes.Where(i => i >= 0 && i < _records.Count).Select(i => _records[i]).ToList();
        await SelectAsync(rows, replace: true);
        await RerenderAsync();
    }

    /// <summary>Selects the rows from startIndex to endIndex (in the current page) as SelectRowsAsync does.</summary>
    public Task SelectRowsByRangeAsync(int startIndex, int endIndex)
        => SelectRowsAsync(Enumerable.Range(startIndex, Math.Max(0, Math.Min(endIndex, _records.Count - 1) - startIndex + 1)).ToArray());

    public async Task ClearSelectionAsync()
    {
        if (_selected.Count > 0)
        {
            await DeselectAsync(_selected.ToList(), false);
        }
        await RerenderAsync();
    }

    /// <summary>Opens the add dialog on a new TValue (OnActionBegin with Add can cancel it).</summary>
    public async Task AddRecordAsync()
    {
        if (EditSettings is not { AllowAdding: true } || _editing)
        {
            return;
        }
        await RunActionAsync(new ActionEventArgs<TValue> { RequestType = Action.Add }, () =>
        {
            OpenEditor(Activator.CreateInstance<TValue>(), isAdd: true);
            return Task.CompletedTask;
        });
        await RerenderAsync();
    }

    /// <summary>Opens the edit dialog on the first selected row (OnBeginEdit and OnActionBegin can cancel it).</summary>
    public async Task StartEditAsync()
    {
        if (EditSettings is not { AllowEditing: true } || _editing || _selected.Count == 0)
        {
            return;
        }
        var row = _selected[0];
        var begin = new BeginEditArgs<TValue> { RowData = row };
        await RaiseAsync(e => e.OnBeginEdit, begin);
        if (begin.Cancel)
        {
            return;
        }
        await RunActionAsync(new ActionEventArgs<TValue> { RequestType = Action.BeginEdit, PrimaryKeyValue = KeyOf(row) }, () =>
        {
            OpenEditor(row, isAdd: false);
            return Task.CompletedTask;
        });
        await RerenderAsync();
    }

    /// <summary>Closes the add/edit dialog without saving (OnActionBegin/OnActionComplete with Cancel).</summary>
    public async Task CloseEditAsync()
    {
        if (!_editing)
        {
            return;
        }
        await RunActionAsync(new ActionEventArgs<TValue> { RequestType = Action.Cancel }, () =>
        {
            _editing = false;
            return Task.CompletedTask;
        });
        await RerenderAsync();
    }

    /// <summary>
    /// Deletes the first selected row: OnActionBegin (Delete) can cancel it; otherwise the adaptor's
    /// RemoveAsync gets the row's primary key value (the row itself when no column is the primary
    /// key), or the row is taken out of a DataSource list; then RowDeleted, a new read and
    /// OnActionComplete.
    /// </summary>
    public async Task DeleteRecordAsync()
    {
        if (EditSettings is not { AllowDeleting: true } || _selected.Count == 0)
        {
            return;
        }
        var row = _selected[0];
        await RunActionAsync(new ActionEventArgs<TValue> { RequestType = Action.Delete, PrimaryKeyValue = KeyOf(row) }, async () =>
        {
            if (Adaptor != null)
            {
                await Adaptor.RemoveAsync(Manager!, KeyOf(row) ?? row!, PrimaryKeyField!, null!);
            }
            else if (DataSource is IList<TValue> { IsReadOnly: false } list)
            {
                list.Remove(row);
            }
            _selected.Remove(row);
            await RaiseAsync(e => e.RowDeleted, new RowDeletedEventArgs<TValue> { Datas = new List<TValue> { row } });
            await LoadAsync();
        });
        await RerenderAsync();
    }

    /// <summary>
    /// Sorts by these columns, the first being the primary one; clearPreviousSort false keeps the
    /// current sort columns and adds (or re-directs) these.
    /// </summary>
    public async Task SortColumnsAsync(List<SortColumn> columns, bool clearPreviousSort = true)
    {
        var next = clearPreviousSort ? new List<SortColumn>() : _sorts.ToList();
        foreach (var column in columns)
        {
            next.RemoveAll(s => s.Field == column.Field);
            next.Add(new SortColumn { Field = column.Field, Direction = column.Direction });
        }
        await ApplySortAsync(next, columns.FirstOrDefault());
    }

    /// <summary>Filters fieldName with the operator ("contains", "equal"...) and value, replacing its earlier filter.</summary>
    public async Task FilterByColumnAsync(string fieldName, string filterOperator, object? filterValue)
    {
        await RunActionAsync(new ActionEventArgs<TValue> { RequestType = Action.Filtering, ColumnName = fieldName }, () =>
        {
            _filters[fieldName] = new WhereFilter { Field = fieldName, Operator = filterOperator, value = filterValue, IgnoreCase = true };
            _filterText[fieldName] = Convert.ToString(filterValue, CultureInfo.CurrentCulture) ?? "";
            _page = 1;
            return LoadAsync();
        });
    }

    public async Task ClearFilteringAsync(string fieldName)
    {
        await RunActionAsync(new ActionEventArgs<TValue> { RequestType = Action.Filtering, ColumnName = fieldName }, () =>
        {
            _filters.Remove(fieldName);
            _filterText.Remove(fieldName);
            _page = 1;
            return LoadAsync();
        });
    }

    public async Task CollapseAllGroupAsync()
    {
        foreach (var row in _display.Where(d => d.Caption != null))
        {
            _collapsed.Add(row.Caption!);
        }
        await RerenderAsync();
    }

    /// <summary>
    /// Writes the export columns (properties.Columns, or the shown columns) of the export rows
    /// (properties.DataSource, or all pages read again, or the current page) as CSV text (UTF-8,
    /// comma separated, quoted where needed), with a header row when IncludeHeaderRow. The
    /// stand-in always returns the file as a stream and starts no browser download.
    /// </summary>
    public async Task<MemoryStream> ExportToCsvAsync(bool asMemoryStream = true, ExcelExportProperties? properties = null)
    {
        properties ??= new ExcelExportProperties();
        var columns = (properties.Columns ?? Columns.ToList())
            .Where(c => !string.IsNullOrEmpty(c.Field) && c.Type != ColumnType.CheckBox && (properties.IncludeHiddenColumn || c.IsShown))
            .ToList();
        IEnumerable rows = properties.DataSource
            ?? (properties.ExportType == ExportType.CurrentPage ? _records : (await ReadAsync(BuildRequest(allRows: true))).Rows);

        var text = new StringBuilder();
        if (properties.IncludeHeaderRow)
        {
            text.Append(string.Join(",", columns.Select(c => Csv(c.HeaderText ?? c.Field)))).Append("\r\n");
        }
        foreach (var row in DataUtil.Flatten(rows))
        {
            text.Append(string.Join(",", columns.Select(c => Csv(FormatValue(RowValues.Get(row, c.Field!), c.Format))))).Append("\r\n");
        }
        return new MemoryStream(Encoding.UTF8.GetBytes(text.ToString()));
    }

    /// <summary>Not supported: the stand-in writes no Excel files (use ExportToCsvAsync).</summary>
    public Task<MemoryStream> ExportToExcelAsync(bool asMemoryStream = true, ExcelExportProperties? properties = null)
        => throw new NotSupportedException("The Syncfusion stand-in writes no Excel files; use ExportToCsvAsync.");

    /// <summary>Opens the browser's print dialog for the page (window.print).</summary>
    public async Task PrintAsync() => await JS.InvokeVoidAsync("print");

    public Task ShowSpinnerAsync() => SetSpinnerAsync(true);

    public Task HideSpinnerAsync() => SetSpinnerAsync(false);

    // ----- parts -----

    private IEnumerable<GridColumn> Columns => _parts.OfType<GridColumn>();
    private GridEvents<TValue>? Events => _parts.OfType<GridEvents<TValue>>().LastOrDefault();
    private GridPageSettings? PageSettings => _parts.OfType<GridPageSettings>().LastOrDefault();
    private GridSelectionSettings? Selection => _parts.OfType<GridSelectionSettings>().LastOrDefault();
    private GridEditSettings? EditSettings => _parts.OfType<GridEditSettings>().LastOrDefault();
    private GridFilterSettings? FilterSettings => _parts.OfType<GridFilterSettings>().LastOrDefault();
    private GridGroupSettings? GroupSettings => _parts.OfType<GridGroupSettings>().LastOrDefault();
    private GridTextWrapSettings? TextWrap => _parts.OfType<GridTextWrapSettings>().LastOrDefault();
    private GridTemplates? Templates => _parts.OfType<GridTemplates>().LastOrDefault();
    private DataManager? Manager => _parts.OfType<DataManager>().LastOrDefault();
    private DataAdaptor? Adaptor => Manager?.AdaptorInstance;

    private int PageSize => _chosenPageSize ?? PageSettings?.PageSize ?? 12;

    private string[] GroupedColumns => AllowGrouping ? GroupSettings?.Columns ?? Array.Empty<string>() : Array.Empty<string>();

    private string? PrimaryKeyField => Columns.FirstOrDefault(c => c.IsPrimaryKey && !string.IsNullOrEmpty(c.Field))?.Field;

    private object? KeyOf(TValue row) => PrimaryKeyField is { } field ? RowValues.Get(row, field) : null;

    private List<Aggregate> AggregateRequests => _parts.OfType<GridAggregate>()
        .SelectMany(a => a.Columns)
        .Where(c => !string.IsNullOrEmpty(c.Field))
        .Select(c => new Aggregate { Field = c.Field, Type = c.Type.ToString() })
        .ToList();

    void IGridParent.Update(object part)
    {
        var isNew = !_parts.Contains(part);
        if (isNew)
        {
            _parts.Add(part);
        }

        // A changed page size or grouping, or a new column or data manager, needs a new read.
        var signature = $"{PageSettings?.PageSize}|{string.Join(",", GroupedColumns)}|{string.Join(",", AggregateRequests.Select(a => a.Field + a.Type))}";
        if (_settingsSignature != null && signature != _settingsSignature)
        {
            _chosenPageSize = null;
            _groupingChanged |= !_settingsSignature.Split('|')[1].Equals(string.Join(",", GroupedColumns));
            _reloadPending = true;
        }
        _settingsSignature = signature;
        if (isNew && _loadedOnce && part is GridColumn or DataManager)
        {
            _reloadPending = true;
        }
        StateHasChanged();
    }

    void IGridParent.Remove(object part)
    {
        if (_parts.Remove(part))
        {
            StateHasChanged();
        }
    }

    // ----- reading -----

    public override async Task SetParametersAsync(ParameterView parameters)
    {
        await base.SetParametersAsync(parameters);
        if (_loadedOnce && !ReferenceEquals(_lastDataSource, DataSource))
        {
            _reloadPending = true;
        }
        _lastDataSource = DataSource;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender || _reloadPending)
        {
            var grouping = _groupingChanged && !firstRender;
            _reloadPending = false;
            _groupingChanged = false;
            _loadedOnce = true;
            if (grouping)
            {
                await RunActionAsync(new ActionEventArgs<TValue> { RequestType = Action.Grouping }, LoadAsync);
            }
            else
            {
                try
                {
                    await LoadAsync();
                }
                catch (Exception ex)
                {
                    await RaiseAsync(e => e.OnActionFailure, new FailureEventArgs { Error = ex });
                }
            }
            return;
        }
        if (_dataBoundPending)
        {
            _dataBoundPending = false;
            await RaiseAsync(e => e.DataBound, (object)_records);
        }
    }

    private DataManagerRequest BuildRequest(bool allRows)
    {
        var paged = AllowPaging && !allRows;
        var searchFields = Columns.Where(c => c.AllowSearching && !string.IsNullOrEmpty(c.Field)).Select(c => c.Field!).ToList();
        var aggregates = AggregateRequests;
        return new DataManagerRequest
        {
            Skip = paged ? (int)Math.Min(int.MaxValue, (long)(_page - 1) * PageSize) : 0,
            Take = paged ? PageSize : 0,
            // Lowest priority first: readers reverse the list to get the ORDER BY order.
            Sorted = _sorts.Count == 0 ? null : Enumerable.Reverse(_sorts)
                .Select(s => new Sort { Name = s.Field, Direction = s.Direction == SortDirection.Descending ? "descending" : "ascending" })
                .ToList(),
            Where = _filters.Count == 0 ? null : new List<WhereFilter>
            {
                new() { Condition = "and", IsComplex = true, predicates = _filters.Values.ToList() }
            },
            Search = string.IsNullOrEmpty(_searchKey) ? null : new List<SearchFilter> { new() { Key = _searchKey, Fields = searchFields } },
            Group = GroupedColumns.Length == 0 ? null : GroupedColumns.ToList(),
            Aggregates = aggregates.Count == 0 ? null : aggregates,
            RequiresCounts = true,
        };
    }

    private async Task<(IEnumerable Rows, int Count, IDictionary<string, object>? Aggregates)> ReadAsync(DataManagerRequest request)
    {
        if (Adaptor != null)
        {
            var result = await Adaptor.ReadAsync(request, null!);
            if (result is DataResult dataResult)
            {
                return (dataResult.Result ?? Array.Empty<object>(), dataResult.Count, dataResult.Aggregates);
            }
            var rows = (result as IEnumerable ?? Array.Empty<object>()).Cast<object>().ToList();
            return (rows, DataUtil.Flatten(rows).Count(), null);
        }
        if (DataSource == null)
        {
            return (Array.Empty<object>(), 0, null);
        }

        IEnumerable<TValue> query = DataSource;
        if (request.Where != null)
        {
            query = query.Where(row => request.Where.All(filter => RowValues.Matches(row!, filter)));
        }
        foreach (var search in request.Search ?? new List<SearchFilter>())
        {
            query = query.Where(row => search.Fields.Any(f => RowValues.Test(RowValues.Get(row, f), search.Operator, search.Key, search.IgnoreCase)));
        }
        var filtered = query.ToList();
        IEnumerable<TValue> page = SortInMemory(filtered);
        if (request.Take > 0)
        {
            page = page.Skip(request.Skip).Take(request.Take);
        }
        IEnumerable pageRows = page.ToList();
        if (request.Group is { Count: > 0 })
        {
            pageRows = DataUtil.Group<TValue>(pageRows, request.Group[0], request.Aggregates, 0, request.GroupByFormatter);
        }
        var aggregates = request.Aggregates == null ? null : DataUtil.PerformAggregation(filtered, request.Aggregates);
        return (pageRows, filtered.Count, aggregates);
    }

    private IEnumerable<TValue> SortInMemory(List<TValue> rows)
    {
        IOrderedEnumerable<TValue>? ordered = null;
        foreach (var sort in _sorts.Where(s => !string.IsNullOrEmpty(s.Field)))
        {
            var rowComparer = Columns.FirstOrDefault(c => c.Field == sort.Field)?.SortComparer;
            Func<TValue, object?> key = rowComparer != null ? row => row : row => RowValues.Get(row, sort.Field!);
            var comparer = rowComparer != null ? Comparer<object?>.Create((a, b) => rowComparer.Compare(a!, b!)) : RowValues.Comparer;
            var descending = sort.Direction == SortDirection.Descending;
            ordered = ordered == null
                ? (descending ? rows.OrderByDescending(key, comparer) : rows.OrderBy(key, comparer))
                : (descending ? ordered.ThenByDescending(key, comparer) : ordered.ThenBy(key, comparer));
        }
        return ordered ?? (IEnumerable<TValue>)rows;
    }

    /// <summary>Reads the current page, then raises OnDataBound, RowDataBound and QueryCellInfo, and DataBound after drawing.</summary>
    private async Task LoadAsync()
    {
        var version = ++_loadVersion;
        var (rows, count, aggregates) = await ReadAsync(BuildRequest(allRows: false));
        if (version != _loadVersion)
        {
            return;
        }

        var records = new List<TValue>();
        var display = new List<DisplayRow>();
        void Walk(IEnumerable items, Group[] path)
        {
            foreach (var item in items)
            {
                if (item is Group group)
                {
                    display.Add(new DisplayRow(group, -1, path));
                    Walk(group.Items, path.Append(group).ToArray());
                }
                else if (item is TValue row)
                {
                    display.Add(new DisplayRow(null, records.Count, path));
                    records.Add(row);
                }
            }
        }
        Walk(rows, Array.Empty<Group>());

        _records = records;
        _display = display;
        _totalCount = count;
        _aggregates = aggregates;
        _collapsed.Clear();
        _expandedDetails.Clear();
        KeepSelection();

        await RaiseAsync(e => e.OnDataBound, new BeforeDataBoundArgs<TValue> { Result = _records.ToList(), Count = count });
        _rowDom.Clear();
        _cellDom.Clear();
        var events = Events;
        for (var i = 0; i < _records.Count; i++)
        {
            var rowDom = new CellDOM();
            _rowDom[i] = rowDom;
            if (events?.RowDataBound.HasDelegate == true)
            {
                await events.RowDataBound.InvokeAsync(new RowDataBoundEventArgs<TValue> { Data = _records[i], Row = rowDom });
            }
            if (events?.QueryCellInfo.HasDelegate == true)
            {
                foreach (var column in Columns.Where(c => c.IsShown && !string.IsNullOrEmpty(c.Field)))
                {
                    var cellDom = new CellDOM();
                    _cellDom[(i, column)] = cellDom;
                    await events.QueryCellInfo.InvokeAsync(new QueryCellInfoEventArgs<TValue> { Data = _records[i], Column = column, Cell = cellDom });
                }
            }
        }
        _dataBoundPending = true;
        await RerenderAsync();
    }

    /// <summary>
    /// Without PersistSelection a new read clears the selection. With it, selected rows found again
    /// (same primary key) are replaced by their newly read objects and the others are kept.
    /// </summary>
    private void KeepSelection()
    {
        if (Selection?.PersistSelection != true || PrimaryKeyField == null)
        {
            _selected = _selected.Where(_records.Contains).ToList();
            return;
        }
        var byKey = new Dictionary<object, TValue>();
        foreach (var row in _records)
        {
            if (KeyOf(row) is { } key)
            {
                byKey.TryAdd(key, row);
            }
        }
        _selected = _selected.Select(row => KeyOf(row) is { } key && byKey.TryGetValue(key, out var fresh) ? fresh : row).ToList();
    }

    // ----- actions and events -----

    private async Task RaiseAsync<TArgs>(Func<GridEvents<TValue>, EventCallback<TArgs>> pick, TArgs args)
    {
        if (Events is { } events && pick(events) is { HasDelegate: true } callback)
        {
            await callback.InvokeAsync(args);
        }
    }

    /// <summary>OnActionBegin (which may cancel), the work, then OnActionComplete; a failure raises OnActionFailure.</summary>
    private async Task RunActionAsync(ActionEventArgs<TValue> args, Func<Task> work)
    {
        await RaiseAsync(e => e.OnActionBegin, args);
        if (args.Cancel)
        {
            return;
        }
        _spinner = true;
        try
        {
            await work();
        }
        catch (Exception ex)
        {
            await RaiseAsync(e => e.OnActionFailure, new FailureEventArgs { Error = ex });
            return;
        }
        finally
        {
            _spinner = false;
        }
        await RaiseAsync(e => e.OnActionComplete, args);
    }

    private async Task SelectAsync(List<TValue> rows, bool replace)
    {
        if (replace)
        {
            var others = _selected.Where(r => !rows.Contains(r)).ToList();
            if (others.Count > 0)
            {
                await DeselectAsync(others, false);
            }
        }
        var added = rows.Where(r => !_selected.Contains(r)).ToList();
        if (added.Count == 0)
        {
            return;
        }
        _selected.AddRange(added);
        await RaiseAsync(e => e.RowSelected, new RowSelectEventArgs<TValue> { Data = added[^1], Datas = added });
    }

    private async Task DeselectAsync(List<TValue> rows, bool headerCheckbox)
    {
        var args = new RowDeselectEventArgs<TValue> { Data = rows[^1], Datas = rows, IsHeaderCheckboxClicked = headerCheckbox };
        await RaiseAsync(e => e.RowDeselecting, args);
        _selected.RemoveAll(rows.Contains);
        await RaiseAsync(e => e.RowDeselected, args);
    }

    private bool IsMultiple => Selection?.Type == SelectionType.Multiple;

    private async Task OnRowClick(TValue row, MouseEventArgs e)
    {
        if (!AllowSelection)
        {
            return;
        }
        // Only a Ctrl or Cmd click adds a row to a multiple selection here, and a Shift-click
        // selects just the clicked row. Syncfusion also supports Shift-click range selection when
        // selection is multiple.
        if (IsMultiple && (e.CtrlKey || e.MetaKey))
        {
            await ToggleAsync(row);
        }
        else if (!(_selected.Count == 1 && _selected.Contains(row)))
        {
            await SelectAsync(new List<TValue> { row }, replace: true);
        }
    }

    private async Task ToggleAsync(TValue row)
    {
        if (_selected.Contains(row))
        {
            await DeselectAsync(new List<TValue> { row }, false);
        }
        else
        {
            await SelectAsync(new List<TValue> { row }, replace: !IsMultiple);
        }
    }

    private async Task OnHeaderCheckbox()
    {
        if (_records.Count > 0 && _records.All(_selected.Contains))
        {
            await DeselectAsync(_records.ToList(), true);
        }
        else
        {
            await SelectAsync(_records.ToList(), replace: false);
        }
    }

    private async Task OnRowDoubleClick(TValue row)
    {
        await RaiseAsync(e => e.OnRecordDoubleClick, new RecordDoubleClickEventArgs<TValue> { RowData = row, RowIndex = _records.IndexOf(row) });
        if (EditSettings is { AllowEditing: true, AllowEditOnDblClick: true })
        {
            await SelectAsync(new List<TValue> { row }, replace: true);
            await StartEditAsync();
        }
    }

    /// <summary>A command button selects its row, raises CommandClicked, then does its built-in job.</summary>
    private async Task OnCommand(TValue row, GridCommandColumn command)
    {
        await SelectAsync(new List<TValue> { row }, replace: true);
        await RaiseAsync(e => e.CommandClicked, new CommandClickEventArgs<TValue> { CommandColumn = command, RowData = row });
        switch (command.Type)
        {
            case CommandButtonType.Edit:
                await StartEditAsync();
                break;
            case CommandButtonType.Delete:
                await DeleteRecordAsync();
                break;
            case CommandButtonType.Save:
                await SaveEditAsync();
                break;
            case CommandButtonType.Cancel:
                await CloseEditAsync();
                break;
        }
    }

    private void OpenEditor(TValue record, bool isAdd)
    {
        _editRecord = record;
        _isAdd = isAdd;
        _editing = true;
    }

    /// <summary>
    /// Saves the record in the dialog: OnActionBegin (Save; PrimaryKeyValue null for a new record)
    /// can cancel it; otherwise the adaptor's InsertAsync or UpdateAsync gets it (or a new record is
    /// added to a DataSource list), the dialog closes and the rows are read again.
    /// </summary>
    private async Task SaveEditAsync()
    {
        if (!_editing)
        {
            return;
        }
        var record = _editRecord;
        await RunActionAsync(new ActionEventArgs<TValue> { RequestType = Action.Save, PrimaryKeyValue = _isAdd ? null : KeyOf(record) }, async () =>
        {
            if (Adaptor != null)
            {
                await (_isAdd ? Adaptor.InsertAsync(Manager!, record!, null!) : Adaptor.UpdateAsync(Manager!, record!, PrimaryKeyField!, null!));
            }
            else if (_isAdd && DataSource is IList<TValue> { IsReadOnly: false } list)
            {
                list.Add(record);
            }
            _editing = false;
            await LoadAsync();
        });
    }

    private async Task ApplySortAsync(List<SortColumn> sorts, SortColumn? changed)
    {
        var args = new ActionEventArgs<TValue>
        {
            RequestType = Action.Sorting,
            ColumnName = changed?.Field,
            Direction = changed?.Direction ?? SortDirection.Ascending,
        };
        await RunActionAsync(args, () =>
        {
            _sorts = sorts;
            return LoadAsync();
        });
    }

    private async Task OnHeaderClick(GridColumn column, MouseEventArgs e)
    {
        if (!AllowSorting || !column.AllowSorting || string.IsNullOrEmpty(column.Field))
        {
            return;
        }
        // A header click only switches the column between ascending and descending, so clicking
        // never clears a sort here. Syncfusion, with its default AllowUnsort, clears the column's
        // sort on the click that follows descending.
        var current = _sorts.FirstOrDefault(s => s.Field == column.Field);
        var changed = new SortColumn
        {
            Field = column.Field,
            Direction = current?.Direction == SortDirection.Ascending ? SortDirection.Descending : SortDirection.Ascending,
        };
        var next = AllowMultiSorting && (e.CtrlKey || e.MetaKey) ? _sorts.ToList() : new List<SortColumn>();
        var at = next.FindIndex(s => s.Field == column.Field);
        if (at >= 0)
        {
            next[at] = changed;
        }
        else
        {
            next.Add(changed);
        }
        await ApplySortAsync(next, changed);
    }

    private Task GoToPageAsync(int page)
        => RunActionAsync(new ActionEventArgs<TValue> { RequestType = Action.Paging }, () =>
        {
            _page = page;
            return LoadAsync();
        });

    private Task SearchAsync(string text)
        => RunActionAsync(new ActionEventArgs<TValue> { RequestType = Action.Searching }, () =>
        {
            _searchKey = string.IsNullOrWhiteSpace(text) ? null : text.Trim();
            _page = 1;
            return LoadAsync();
        });

    private Task ApplyFilterBarAsync(GridColumn column)
    {
        var text = _filterText.GetValueOrDefault(column.Field!, "");
        // Every filter bar entry is sent as a case-insensitive "contains" filter, whatever the
        // column's type. Syncfusion's filter bar uses "startswith" for string columns and "equal"
        // for number columns by default, so the matched rows can differ.
        return string.IsNullOrWhiteSpace(text) ? ClearFilteringAsync(column.Field!) : FilterByColumnAsync(column.Field!, "contains", text);
    }

    private Task ChooseColumnAsync(GridColumn column)
        => RunActionAsync(new ActionEventArgs<TValue> { RequestType = Action.ColumnState, ColumnName = column.Field }, () =>
        {
            // A column chooser checkbox shows or hides its column at once here. Syncfusion's
            // column chooser applies checkbox changes only when its OK button is pressed.
            column.ChosenVisible = !column.IsShown;
            return Task.CompletedTask;
        });

    private async Task OnDrop(TValue target)
    {
        var from = _dragFrom;
        var to = _records.IndexOf(target);
        _dragFrom = -1;
        if (from >= 0 && to >= 0 && from != to)
        {
            // Only RowDropped is raised, with the two positions in the current page, and the rows
            // stay where they are. Syncfusion moves the dropped row to its new place in the grid
            // itself.
            await RaiseAsync(e => e.RowDropped, new RowDroppedEventArgs<TValue> { FromIndex = from, DropIndex = to });
        }
    }

    private Task OnToolbarItem(ItemModel item)
        => RaiseAsync(e => e.OnToolbarClick, new ClickEventArgs { Item = item, Name = item.Id ?? item.Text });

    private async Task SetSpinnerAsync(bool shown)
    {
        _spinner = shown;
        await RerenderAsync();
    }

    private Task RerenderAsync() => InvokeAsync(StateHasChanged);

    // ----- drawing -----

    private static string? FormatValue(object? value, string? format)
    {
        if (value == null)
        {
            return null;
        }
        if (!string.IsNullOrEmpty(format) && value is IFormattable formattable)
        {
            try
            {
                return formattable.ToString(format, CultureInfo.CurrentCulture);
            }
            catch (FormatException)
            {
                // Not a .NET format for this value: written unformatted.
            }
        }
        return Convert.ToString(value, CultureInfo.CurrentCulture);
    }

    private static string Csv(string? text)
    {
        text ??= "";
        return text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + text.Replace("\"", "\"\"") + "\"" : text;
    }

    private static string Join(string first, IEnumerable<string> more) => string.Join(" ", more.Prepend(first).Where(s => !string.IsNullOrWhiteSpace(s)));

    private string CellStyle(GridColumn column, bool header)
    {
        var wraps = AllowTextWrap && (TextWrap?.WrapMode ?? WrapMode.Both) is var mode
            && (mode == WrapMode.Both || mode == (header ? WrapMode.Header : WrapMode.Content));
        var fit = wraps ? "white-space:normal;word-break:break-word"
            : ClipMode == ClipMode.Ellipsis ? "overflow:hidden;text-overflow:ellipsis;white-space:nowrap" : "overflow:hidden;white-space:nowrap";
        var align = $"text-align:{column.TextAlign.ToString().ToLowerInvariant()}";
        var width = header && !column.AutoFit && !string.IsNullOrEmpty(column.Width) ? $";width:{column.Width}" : "";
        var block = RowRenderingMode == RowDirection.Vertical && !header ? ";display:block" : "";
        return $"{align};{fit}{width}{block}";
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var grouped = GroupedColumns;
        var shown = Columns.Where(c => c.IsShown && (GroupSettings?.ShowGroupedColumn != false || !grouped.Contains(c.Field))).ToList();
        var detail = Templates?.DetailTemplate;
        var span = Math.Max(1, shown.Count + (detail != null ? 1 : 0));

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", ID);
        builder.AddAttribute(2, "class", "e-grid");
        builder.AddAttribute(3, "style", $"position:relative;overflow:auto{(string.IsNullOrEmpty(Height) ? "" : ";height:" + Height)}");

        builder.OpenComponent<CascadingValue<IGridParent>>(4);
        builder.AddAttribute(5, "Value", this);
        builder.AddAttribute(6, "IsFixed", true);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<GridChildHost>(0);
            b.AddAttribute(1, "Content", ChildContent);
            b.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenRegion(8);
        BuildToolbar(builder);
        builder.CloseRegion();

        // The drop area only names the grouped columns, and grouping changes only through
        // GroupSettings.Columns. In Syncfusion, column headers can be dragged into the drop area
        // to group by them, and removable group items are shown there.
        if (AllowGrouping && GroupSettings?.ShowDropArea != false && grouped.Length > 0)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "e-groupdroparea");
            builder.AddContent(11, "Grouped by: " + string.Join(", ", grouped.Select(f => Columns.FirstOrDefault(c => c.Field == f)?.HeaderText ?? f)));
            builder.CloseElement();
        }

        if (_spinner)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "e-spinner-pane");
            builder.AddAttribute(14, "role", "status");
            builder.AddContent(15, "Loading…");
            builder.CloseElement();
        }

        builder.OpenElement(16, "table");
        builder.AddAttribute(17, "class", "e-table");
        builder.AddAttribute(18, "role", "grid");
        builder.OpenElement(19, "thead");
        builder.OpenRegion(20);
        BuildHeader(builder, shown, detail != null);
        builder.CloseRegion();
        builder.CloseElement();
        builder.OpenElement(21, "tbody");
        builder.OpenRegion(22);
        BuildBody(builder, shown, detail, span);
        builder.CloseRegion();
        builder.CloseElement();
        builder.OpenRegion(23);
        BuildFooter(builder, shown, detail != null);
        builder.CloseRegion();
        builder.CloseElement();

        builder.OpenRegion(24);
        BuildPager(builder);
        builder.CloseRegion();
        builder.OpenRegion(25);
        BuildEditDialog(builder);
        builder.CloseRegion();

        builder.CloseElement();
    }

    private void BuildToolbar(RenderTreeBuilder builder)
    {
        if (Toolbar == null || !Toolbar.Any())
        {
            return;
        }
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "e-toolbar");
        builder.AddAttribute(2, "role", "toolbar");
        builder.AddAttribute(3, "style", "display:flex;gap:.25em;align-items:center");
        foreach (var entry in Toolbar)
        {
            if (entry is "Search")
            {
                builder.OpenElement(4, "input");
                builder.AddAttribute(5, "type", "search");
                builder.AddAttribute(6, "class", "e-search");
                builder.AddAttribute(7, "placeholder", "Search");
                builder.AddAttribute(8, "aria-label", "Search");
                // No value is written back, so that a render while typing cannot overwrite what is typed.
                builder.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _searchText = Convert.ToString(e.Value) ?? ""));
                builder.AddAttribute(11, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => e.Key == "Enter" ? SearchAsync(_searchText) : Task.CompletedTask));
                builder.CloseElement();
                continue;
            }
            // Other string items, such as "Add", "Edit", "Delete" or "ExcelExport", become plain
            // buttons that only raise OnToolbarClick. In Syncfusion these built-in items also run
            // their own add, edit, delete or export action.
            var item = entry as ItemModel ?? new ItemModel { Id = Convert.ToString(entry), Text = Convert.ToString(entry) };
            var isChooser = entry is "ColumnChooser";
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "type", "button");
            builder.AddAttribute(14, "id", item.Id);
            builder.AddAttribute(15, "class", Join("e-tbar-btn", new[] { item.CssClass ?? "" }));
            builder.AddAttribute(16, "title", item.TooltipText);
            builder.AddAttribute(17, "style", item.Align == ItemAlign.Right ? "margin-left:auto" : null);
            builder.AddAttribute(18, "onclick", isChooser
                ? EventCallback.Factory.Create<MouseEventArgs>(this, () => _chooserOpen = !_chooserOpen)
                : EventCallback.Factory.Create<MouseEventArgs>(this, () => OnToolbarItem(item)));
            if (!string.IsNullOrEmpty(item.PrefixIcon))
            {
                builder.OpenElement(19, "span");
                builder.AddAttribute(20, "class", item.PrefixIcon);
                builder.AddAttribute(21, "aria-hidden", "true");
                builder.CloseElement();
            }
            builder.AddContent(22, isChooser ? "Columns" : item.Text);
            builder.CloseElement();
        }
        builder.CloseElement();

        if (_chooserOpen && ShowColumnChooser)
        {
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "e-ccdlg");
            foreach (var column in Columns.Where(c => c.ShowInColumnChooser && (c.HeaderText ?? c.Field) != null))
            {
                builder.OpenElement(25, "label");
                builder.AddAttribute(26, "style", "display:block");
                builder.OpenElement(27, "input");
                builder.AddAttribute(28, "type", "checkbox");
                builder.AddAttribute(29, "checked", column.IsShown);
                builder.AddAttribute(30, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ChooseColumnAsync(column)));
                builder.CloseElement();
                builder.AddContent(31, column.HeaderText ?? column.Field);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }

    private void BuildHeader(RenderTreeBuilder builder, List<GridColumn> shown, bool hasDetail)
    {
        builder.OpenElement(0, "tr");
        if (hasDetail)
        {
            builder.OpenElement(1, "th");
            builder.CloseElement();
        }
        foreach (var column in shown)
        {
            var sort = _sorts.FirstOrDefault(s => s.Field != null && s.Field == column.Field);
            builder.OpenElement(2, "th");
            builder.AddAttribute(3, "class", "e-headercell");
            builder.AddAttribute(4, "style", CellStyle(column, header: true));
            builder.AddAttribute(5, "aria-sort", sort == null ? null : sort.Direction == SortDirection.Ascending ? "ascending" : "descending");
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnHeaderClick(column, e)));
            if (column.Type == ColumnType.CheckBox)
            {
                builder.OpenElement(7, "input");
                builder.AddAttribute(8, "type", "checkbox");
                builder.AddAttribute(9, "aria-label", "Select all rows");
                builder.AddAttribute(10, "checked", _records.Count > 0 && _records.All(_selected.Contains));
                builder.AddAttribute(11, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnHeaderCheckbox));
                builder.AddEventStopPropagationAttribute(12, "onclick", true);
                builder.CloseElement();
            }
            else if (column.HeaderTemplate != null)
            {
                builder.AddContent(13, column.HeaderTemplate(column));
            }
            else
            {
                builder.AddContent(14, column.HeaderText ?? column.Field);
            }
            if (sort != null)
            {
                builder.AddContent(15, sort.Direction == SortDirection.Ascending ? " ▲" : " ▼");
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        if (!AllowFiltering)
        {
            return;
        }
        builder.OpenElement(16, "tr");
        builder.AddAttribute(17, "class", "e-filterbar");
        if (hasDetail)
        {
            builder.OpenElement(18, "th");
            builder.CloseElement();
        }
        foreach (var column in shown)
        {
            builder.OpenElement(19, "th");
            if (column.FilterTemplate != null)
            {
                builder.AddContent(20, column.FilterTemplate(column));
            }
            else if (column.AllowFiltering && !string.IsNullOrEmpty(column.Field) && column.Type != ColumnType.CheckBox && column.Commands.Count == 0)
            {
                var immediate = FilterSettings?.Mode == FilterBarMode.Immediate;
                builder.OpenElement(21, "input");
                builder.AddAttribute(22, "type", "text");
                builder.AddAttribute(23, "aria-label", $"Filter {column.HeaderText ?? column.Field}");
                builder.AddAttribute(24, "value", _filterText.GetValueOrDefault(column.Field, ""));
                builder.AddAttribute(25, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                {
                    _filterText[column.Field] = Convert.ToString(e.Value) ?? "";
                    return immediate ? ApplyFilterBarAsync(column) : Task.CompletedTask;
                }));
                builder.AddAttribute(26, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this,
                    e => e.Key == "Enter" ? ApplyFilterBarAsync(column) : Task.CompletedTask));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void BuildBody(RenderTreeBuilder builder, List<GridColumn> shown, RenderFragment<object>? detail, int span)
    {
        if (_records.Count == 0 && _display.Count == 0)
        {
            builder.OpenElement(0, "tr");
            builder.AddAttribute(1, "class", "e-emptyrow");
            builder.OpenElement(2, "td");
            builder.AddAttribute(3, "colspan", span);
            if (Templates?.EmptyRecordTemplate is { } empty)
            {
                builder.AddContent(4, empty(new EmptyRecordTemplateContext()));
            }
            else
            {
                builder.AddContent(5, "No records to display");
            }
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        foreach (var item in _display)
        {
            if (item.Path.Any(_collapsed.Contains))
            {
                continue;
            }
            if (item.Caption is { } group)
            {
                builder.OpenRegion(6);
                BuildCaption(builder, group, span);
                builder.CloseRegion();
                continue;
            }
            var row = _records[item.RowIndex];
            builder.OpenRegion(7);
            BuildRow(builder, row, item.RowIndex, shown, detail);
            builder.CloseRegion();
            if (detail != null && _expandedDetails.Contains(row!))
            {
                builder.OpenElement(8, "tr");
                builder.AddAttribute(9, "class", "e-detailrow");
                builder.OpenElement(10, "td");
                builder.AddAttribute(11, "colspan", span);
                builder.AddContent(12, detail(row!));
                builder.CloseElement();
                builder.CloseElement();
            }
        }
    }

    private void BuildCaption(RenderTreeBuilder builder, Group group, int span)
    {
        var collapsed = _collapsed.Contains(group);
        var context = new CaptionTemplateContext
        {
            Field = group.Field,
            HeaderText = Columns.FirstOrDefault(c => c.Field == group.Field)?.HeaderText,
            Key = Convert.ToString(group.Key, CultureInfo.CurrentCulture),
            Count = group.Count,
        };
        builder.OpenElement(0, "tr");
        builder.AddAttribute(1, "class", "e-groupcaptionrow");
        builder.OpenElement(2, "td");
        builder.AddAttribute(3, "colspan", span);
        builder.AddAttribute(4, "style", $"padding-left:{group.Level + 0.5}em");
        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "type", "button");
        builder.AddAttribute(7, "aria-expanded", collapsed ? "false" : "true");
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            if (!_collapsed.Remove(group))
            {
                _collapsed.Add(group);
            }
        }));
        builder.AddContent(9, collapsed ? "▸" : "▾");
        builder.CloseElement();
        if (GroupSettings?.CaptionTemplate is { } caption)
        {
            builder.AddContent(10, caption(context));
        }
        else
        {
            builder.AddContent(11, $" {context.HeaderText ?? context.Field}: {context.Key} ({context.Count} items)");
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildRow(RenderTreeBuilder builder, TValue row, int index, List<GridColumn> shown, RenderFragment<object>? detail)
    {
        var rowDom = _rowDom.GetValueOrDefault(index);
        var isSelected = _selected.Contains(row);
        var editingThis = _editing && !_isAdd && Equals(_editRecord, row);
        builder.OpenElement(0, "tr");
        // Keyed by its data, so that a row's elements (and references captured to them) follow the row when the order changes.
        builder.SetKey(row);
        builder.AddMultipleAttributes(1, rowDom?.Attributes);
        builder.AddAttribute(2, "class", Join(isSelected ? "e-row e-active" : "e-row", rowDom?.Classes ?? new List<string>()));
        builder.AddAttribute(3, "style", string.Join(";", (RowHeight > 0 ? new[] { $"height:{RowHeight}px" } : Array.Empty<string>()).Concat(rowDom?.Styles ?? new List<string>())));
        builder.AddAttribute(4, "aria-selected", isSelected ? "true" : "false");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnRowClick(row, e)));
        builder.AddAttribute(6, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRowDoubleClick(row)));
        if (AllowRowDragAndDrop)
        {
            builder.AddAttribute(7, "draggable", "true");
            builder.AddAttribute(8, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () => _dragFrom = _records.IndexOf(row)));
            builder.AddAttribute(9, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => OnDrop(row)));
            builder.AddEventPreventDefaultAttribute(10, "ondragover", true);
        }

        if (detail != null)
        {
            var expanded = _expandedDetails.Contains(row!);
            builder.OpenElement(11, "td");
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "type", "button");
            builder.AddAttribute(14, "aria-expanded", expanded ? "true" : "false");
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                if (!_expandedDetails.Remove(row!))
                {
                    _expandedDetails.Add(row!);
                }
            }));
            builder.AddEventStopPropagationAttribute(16, "onclick", true);
            builder.AddContent(17, expanded ? "−" : "+");
            builder.CloseElement();
            builder.CloseElement();
        }

        foreach (var column in shown)
        {
            var cellDom = _cellDom.GetValueOrDefault((index, column));
            builder.OpenElement(18, "td");
            builder.AddMultipleAttributes(19, cellDom?.Attributes);
            builder.AddAttribute(20, "class", Join("e-rowcell", cellDom?.Classes ?? new List<string>()));
            builder.AddAttribute(21, "style", string.Join(";", cellDom?.Styles.Prepend(CellStyle(column, header: false)) ?? new[] { CellStyle(column, header: false) }));
            if (RowRenderingMode == RowDirection.Vertical)
            {
                builder.OpenElement(22, "span");
                builder.AddAttribute(23, "class", "e-rowcell-label");
                builder.AddContent(24, (column.HeaderText ?? column.Field) + ": ");
                builder.CloseElement();
            }

            if (column.Type == ColumnType.CheckBox)
            {
                builder.OpenElement(25, "input");
                builder.AddAttribute(26, "type", "checkbox");
                builder.AddAttribute(27, "aria-label", "Select row");
                builder.AddAttribute(28, "checked", isSelected);
                builder.AddAttribute(29, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ToggleAsync(row)));
                builder.AddEventStopPropagationAttribute(30, "onclick", true);
                builder.CloseElement();
            }
            else if (column.Commands.Count > 0)
            {
                foreach (var command in column.Commands)
                {
                    var show = command.Type switch
                    {
                        CommandButtonType.Edit => EditSettings?.AllowEditing == true && !editingThis,
                        CommandButtonType.Delete => EditSettings?.AllowDeleting == true && !editingThis,
                        CommandButtonType.Save or CommandButtonType.Cancel => editingThis,
                        _ => true,
                    };
                    if (!show)
                    {
                        continue;
                    }
                    builder.OpenElement(31, "button");
                    builder.AddAttribute(32, "type", "button");
                    builder.AddAttribute(33, "id", command.ID);
                    builder.AddAttribute(34, "class", Join("e-btn e-unboundcelldiv", new[] { command.ButtonOption?.CssClass ?? "" }));
                    builder.AddAttribute(35, "title", command.Title);
                    builder.AddAttribute(36, "aria-label", command.Title ?? command.ButtonOption?.Content);
                    builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCommand(row, command)));
                    builder.AddEventStopPropagationAttribute(38, "onclick", true);
                    if (!string.IsNullOrEmpty(command.ButtonOption?.IconCss))
                    {
                        builder.OpenElement(39, "span");
                        builder.AddAttribute(40, "class", command.ButtonOption.IconCss);
                        builder.AddAttribute(41, "aria-hidden", "true");
                        builder.CloseElement();
                    }
                    builder.AddContent(42, command.ButtonOption?.Content);
                    builder.CloseElement();
                }
            }
            else if (column.Template != null)
            {
                builder.AddContent(43, column.Template(row!));
            }
            else if (!string.IsNullOrEmpty(column.Field))
            {
                var text = FormatValue(RowValues.Get(row, column.Field), column.Format);
                if (column.DisableHtmlEncode)
                {
                    builder.AddMarkupContent(44, text);
                }
                else
                {
                    builder.AddContent(45, text);
                }
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void BuildFooter(RenderTreeBuilder builder, List<GridColumn> shown, bool hasDetail)
    {
        var rows = _parts.OfType<GridAggregate>().Where(a => a.Columns.Count > 0).ToList();
        if (rows.Count == 0)
        {
            return;
        }
        builder.OpenElement(0, "tfoot");
        foreach (var aggregateRow in rows)
        {
            builder.OpenElement(1, "tr");
            builder.AddAttribute(2, "class", "e-summaryrow");
            if (hasDetail)
            {
                builder.OpenElement(3, "td");
                builder.CloseElement();
            }
            foreach (var column in shown)
            {
                builder.OpenElement(4, "td");
                builder.AddAttribute(5, "style", CellStyle(column, header: false));
                foreach (var aggregate in aggregateRow.Columns.Where(a => a.Field != null && a.Field == column.Field))
                {
                    object? value = null;
                    _aggregates?.TryGetValue($"{aggregate.Field} - {aggregate.Type.ToString().ToLowerInvariant()}", out value);
                    if (aggregate.FooterTemplate != null)
                    {
                        builder.AddContent(6, aggregate.FooterTemplate(value!));
                    }
                    else
                    {
                        builder.AddContent(7, FormatValue(value, aggregate.Format));
                    }
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void BuildPager(RenderTreeBuilder builder)
    {
        if (!AllowPaging)
        {
            return;
        }
        // The pager draws only Prev and Next buttons, a page count and an optional page size list.
        // Syncfusion's pager also shows numbered page links and first and last page buttons.
        var pages = Math.Max(1, (int)Math.Ceiling(_totalCount / (double)PageSize));
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "e-pager");
        builder.AddAttribute(2, "role", "navigation");
        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "type", "button");
        builder.AddAttribute(5, "disabled", _page <= 1);
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPageAsync(_page - 1)));
        builder.AddContent(7, "‹ Prev");
        builder.CloseElement();
        builder.OpenElement(8, "span");
        builder.AddContent(9, $" Page {_page} of {pages} ({_totalCount} items) ");
        builder.CloseElement();
        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "type", "button");
        builder.AddAttribute(12, "disabled", _page >= pages);
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPageAsync(_page + 1)));
        builder.AddContent(14, "Next ›");
        builder.CloseElement();
        if (PageSettings?.PageSizes is IEnumerable sizes and not string)
        {
            builder.OpenElement(15, "select");
            builder.AddAttribute(16, "aria-label", "Page size");
            builder.AddAttribute(17, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                var text = Convert.ToString(e.Value);
                _chosenPageSize = int.TryParse(text, out var size) && size > 0 ? size : int.MaxValue;
                return GoToPageAsync(1);
            }));
            foreach (var size in sizes.Cast<object>().Select(s => Convert.ToString(s, CultureInfo.InvariantCulture)))
            {
                var value = int.TryParse(size, out var n) ? n : int.MaxValue;
                builder.OpenElement(18, "option");
                builder.AddAttribute(19, "value", size);
                builder.AddAttribute(20, "selected", value == PageSize);
                builder.AddContent(21, size);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void BuildEditDialog(RenderTreeBuilder builder)
    {
        if (!_editing)
        {
            return;
        }
        // No edit mode is read, so every add or edit opens this dialog, whose content stays empty
        // unless EditSettings.Template is set. Syncfusion edits inline in its default Normal mode,
        // and in Dialog mode without a template it builds an editor for each column.
        var settings = EditSettings;
        var dialog = settings?.Dialog;
        var record = _editRecord!;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "e-dlg-overlay");
        builder.AddAttribute(2, "style", "position:fixed;inset:0;background:rgba(0,0,0,.3);z-index:1000");
        builder.CloseElement();
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "role", "dialog");
        builder.AddAttribute(5, "aria-modal", "true");
        builder.AddAttribute(6, "class", Join("e-dialog e-edit-dialog", new[] { dialog?.CssClass ?? "" }));
        builder.AddAttribute(7, "style", "position:fixed;top:10%;left:50%;transform:translateX(-50%);z-index:1001;background:#fff;"
            + $"border:1px solid #ccc;padding:1em;overflow:auto;width:{dialog?.Width ?? "auto"};height:{dialog?.Height ?? "auto"};min-height:{dialog?.MinHeight ?? "0"}");
        if (dialog?.ShowCloseIcon != false)
        {
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "aria-label", "Close");
            builder.AddAttribute(11, "style", "float:right");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseEditAsync));
            builder.AddContent(13, "×");
            builder.CloseElement();
        }
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "e-dlg-header");
        if (settings?.HeaderTemplate != null)
        {
            builder.AddContent(16, settings.HeaderTemplate(record));
        }
        else
        {
            builder.AddContent(17, _isAdd ? "Add" : "Edit");
        }
        builder.CloseElement();
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "e-dlg-content");
        if (settings?.Template != null)
        {
            builder.AddContent(20, settings.Template(record));
        }
        builder.CloseElement();
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "e-footer-content");
        if (settings?.FooterTemplate != null)
        {
            builder.AddContent(23, settings.FooterTemplate(record));
        }
        else
        {
            builder.OpenElement(24, "button");
            builder.AddAttribute(25, "type", "button");
            builder.AddAttribute(26, "class", "e-btn e-primary");
            builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveEditAsync));
            builder.AddContent(28, "Save");
            builder.CloseElement();
            builder.OpenElement(29, "button");
            builder.AddAttribute(30, "type", "button");
            builder.AddAttribute(31, "class", "e-btn");
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseEditAsync));
            builder.AddContent(33, "Cancel");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }
}
