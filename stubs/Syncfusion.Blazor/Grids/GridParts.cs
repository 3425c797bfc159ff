// Stand-in for Syncfusion Blazor (not served), written from 006's callers (DataGrid.Render.cs,
// DataGridInMemory.razor.cs, DataGrid.RowActions.cs): the child components that configure an SfGrid. They
// render nothing visible; each registers itself with the enclosing grid (cascading value).
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.Navigations;

namespace Syncfusion.Blazor.Grids;

/// <summary>What the child components of a grid tell it.</summary>
internal interface IGridParent
{
    /// <summary>Adds the part (a column, settings, events, data manager...) or takes its new values.</summary>
    void Update(object part);

    void Remove(object part);
}

/// <summary>
/// Renders the grid's ChildContent, and renders it again only when the grid gets a new ChildContent
/// (so a grid re-rendering itself does not re-set its parts' parameters).
/// </summary>
internal sealed class GridChildHost : ComponentBase
{
    [Parameter] public RenderFragment? Content { get; set; }
    private RenderFragment? _rendered;

    protected override bool ShouldRender() => !ReferenceEquals(_rendered, Content);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        _rendered = Content;
        builder.AddContent(0, Content);
    }
}

/// <summary>Base of the grid's parts (not a Syncfusion type): registers on each parameter set, unregisters on dispose.</summary>
public abstract class GridPart : ComponentBase, IDisposable
{
    [CascadingParameter] internal IGridParent? Grid { get; set; }

    protected override void OnParametersSet() => Grid?.Update(this);

    public void Dispose() => Grid?.Remove(this);
}

/// <summary>Holds the GridColumn children.</summary>
public class GridColumns : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}

/// <summary>
/// One grid column: the row field it shows (Field), its header, cell, header and filter-bar
/// templates, and what it allows. Its ChildContent may hold GridCommandColumns (command buttons).
/// Also used as a plain object to name export columns.
/// </summary>
public class GridColumn : GridPart
{
    [Parameter] public string? Field { get; set; }
    [Parameter] public string? HeaderText { get; set; }
    [Parameter] public ColumnType Type { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public bool AutoFit { get; set; }
    [Parameter] public TextAlign TextAlign { get; set; }
    [Parameter] public string? Format { get; set; }
    [Parameter] public bool Visible { get; set; } = true;
    [Parameter] public bool IsPrimaryKey { get; set; }
    [Parameter] public bool AllowSorting { get; set; } = true;
    [Parameter] public bool AllowFiltering { get; set; } = true;
    [Parameter] public bool AllowGrouping { get; set; } = true;
    [Parameter] public bool AllowSearching { get; set; } = true;
    [Parameter] public bool ShowInColumnChooser { get; set; } = true;

    /// <summary>False: the value is written as text; true: it is written as HTML markup.</summary>
    [Parameter] public bool DisableHtmlEncode { get; set; }

    /// <summary>Orders rows (the row objects are passed to it) when this column is sorted.</summary>
    [Parameter] public IComparer<object>? SortComparer { get; set; }

    /// <summary>Draws a cell; the context is the row.</summary>
    [Parameter] public RenderFragment<object>? Template { get; set; }

    /// <summary>Draws the header; the context is this column.</summary>
    [Parameter] public RenderFragment<object>? HeaderTemplate { get; set; }

    /// <summary>Replaces the column's filter-bar input; the context is this column.</summary>
    [Parameter] public RenderFragment<object>? FilterTemplate { get; set; }

    [Parameter] public RenderFragment? ChildContent { get; set; }

    internal List<GridCommandColumn> Commands { get; } = new();

    // Visibility chosen in the column chooser; it stands until the parent passes a different Visible.
    internal bool? ChosenVisible { get; set; }
    private bool? _lastVisibleParameter;

    internal bool IsShown => ChosenVisible ?? Visible;

    protected override void OnParametersSet()
    {
        if (_lastVisibleParameter != Visible)
        {
            _lastVisibleParameter = Visible;
            ChosenVisible = null;
        }
        base.OnParametersSet();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<GridColumn>>(0);
        builder.AddAttribute(1, "Value", this);
        builder.AddAttribute(2, "IsFixed", true);
        builder.AddAttribute(3, "ChildContent", ChildContent);
        builder.CloseComponent();
    }
}

/// <summary>Holds the GridCommandColumn children of a column.</summary>
public class GridCommandColumns : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}

/// <summary>A command button drawn in each row of the enclosing column.</summary>
public class GridCommandColumn : ComponentBase, IDisposable
{
    [CascadingParameter] private GridColumn? Column { get; set; }
    [CascadingParameter] internal IGridParent? Grid { get; set; }

    [Parameter] public string? ID { get; set; }
    [Parameter] public string? Title { get; set; }
    [Parameter] public CommandButtonType Type { get; set; }
    [Parameter] public CommandButtonOptions? ButtonOption { get; set; }

    protected override void OnParametersSet()
    {
        if (Column != null && !Column.Commands.Contains(this))
        {
            Column.Commands.Add(this);
            Grid?.Update(Column);
        }
    }

    public void Dispose() => Column?.Commands.Remove(this);
}

/// <summary>Paging: PageSize rows a page; PageSizes (a list of sizes, "All" for every row) adds a size picker.</summary>
public class GridPageSettings : GridPart
{
    [Parameter] public int PageSize { get; set; } = 12;
    [Parameter] public object? PageSizes { get; set; }
}

/// <summary>Selection: Single or Multiple rows; PersistSelection keeps the selection (by primary key) across reads.</summary>
public class GridSelectionSettings : GridPart
{
    [Parameter] public SelectionMode Mode { get; set; }
    [Parameter] public SelectionType Type { get; set; }
    [Parameter] public bool PersistSelection { get; set; }
}

/// <summary>
/// Editing in a dialog: HeaderTemplate, Template and FooterTemplate get the record being added or
/// edited. Without a FooterTemplate the dialog has Save and Cancel buttons. The stand-in draws no
/// edit form of its own: supply Template.
/// </summary>
public class GridEditSettings : GridPart
{
    [Parameter] public bool AllowAdding { get; set; }
    [Parameter] public bool AllowEditing { get; set; }
    [Parameter] public bool AllowDeleting { get; set; }
    [Parameter] public bool AllowEditOnDblClick { get; set; } = true;
    [Parameter] public EditMode Mode { get; set; }
    [Parameter] public DialogSettings? Dialog { get; set; }
    [Parameter] public RenderFragment<object>? HeaderTemplate { get; set; }
    [Parameter] public RenderFragment<object>? Template { get; set; }
    [Parameter] public RenderFragment<object>? FooterTemplate { get; set; }
}

public class GridFilterSettings : GridPart
{
    [Parameter] public FilterBarMode Mode { get; set; }
}

/// <summary>
/// Grouping by Columns (when the grid has AllowGrouping). CaptionTemplate draws a group's caption
/// row; its context is a CaptionTemplateContext. ShowDropArea lists the grouped columns above the
/// table (the stand-in has no drag-to-group).
/// </summary>
public class GridGroupSettings : GridPart
{
    [Parameter] public string[]? Columns { get; set; }
    [Parameter] public bool ShowDropArea { get; set; } = true;
    [Parameter] public bool ShowGroupedColumn { get; set; } = true;
    [Parameter] public RenderFragment<object>? CaptionTemplate { get; set; }
}

/// <summary>Which texts wrap when the grid has AllowTextWrap.</summary>
public class GridTextWrapSettings : GridPart
{
    [Parameter] public WrapMode WrapMode { get; set; }
}

/// <summary>DetailTemplate adds an expandable detail row under each row; EmptyRecordTemplate is shown when there are no rows.</summary>
public class GridTemplates : GridPart
{
    [Parameter] public RenderFragment<object>? DetailTemplate { get; set; }
    [Parameter] public RenderFragment<EmptyRecordTemplateContext>? EmptyRecordTemplate { get; set; }
}

/// <summary>Holds the GridAggregate children: the footer rows.</summary>
public class GridAggregates : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}

/// <summary>One footer row; its GridAggregateColumn children fill the cells under their fields.</summary>
public class GridAggregate : GridPart
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    internal List<GridAggregateColumn> Columns { get; } = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<GridAggregate>>(0);
        builder.AddAttribute(1, "Value", this);
        builder.AddAttribute(2, "IsFixed", true);
        builder.AddAttribute(3, "ChildContent", ChildContent);
        builder.CloseComponent();
    }
}

public class GridAggregateColumns : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}

/// <summary>
/// An aggregate of Field shown in its footer cell: FooterTemplate (whose context is the computed
/// value) or the value written with Format.
/// </summary>
public class GridAggregateColumn : ComponentBase, IDisposable
{
    [CascadingParameter] private GridAggregate? Row { get; set; }
    [CascadingParameter] internal IGridParent? Grid { get; set; }

    [Parameter] public string? Field { get; set; }
    [Parameter] public AggregateType Type { get; set; }
    [Parameter] public string? Format { get; set; }
    [Parameter] public RenderFragment<object>? FooterTemplate { get; set; }

    protected override void OnParametersSet()
    {
        if (Row != null && !Row.Columns.Contains(this))
        {
            Row.Columns.Add(this);
            Grid?.Update(Row);
        }
    }

    public void Dispose() => Row?.Columns.Remove(this);
}

/// <summary>The grid's event callbacks; a grid raises those that are set.</summary>
public class GridEvents<TValue> : GridPart
{
    /// <summary>Before read rows are drawn.</summary>
    [Parameter] public EventCallback<BeforeDataBoundArgs<TValue>> OnDataBound { get; set; }

    /// <summary>After read rows have been drawn.</summary>
    [Parameter] public EventCallback<object> DataBound { get; set; }

    [Parameter] public EventCallback<CommandClickEventArgs<TValue>> CommandClicked { get; set; }
    [Parameter] public EventCallback<RecordDoubleClickEventArgs<TValue>> OnRecordDoubleClick { get; set; }
    [Parameter] public EventCallback<RowSelectEventArgs<TValue>> RowSelected { get; set; }
    [Parameter] public EventCallback<RowDeselectEventArgs<TValue>> RowDeselecting { get; set; }
    [Parameter] public EventCallback<RowDeselectEventArgs<TValue>> RowDeselected { get; set; }
    [Parameter] public EventCallback<ActionEventArgs<TValue>> OnActionBegin { get; set; }
    [Parameter] public EventCallback<ActionEventArgs<TValue>> OnActionComplete { get; set; }
    [Parameter] public EventCallback<FailureEventArgs> OnActionFailure { get; set; }
    [Parameter] public EventCallback<QueryCellInfoEventArgs<TValue>> QueryCellInfo { get; set; }
    [Parameter] public EventCallback<RowDataBoundEventArgs<TValue>> RowDataBound { get; set; }
    [Parameter] public EventCallback<BeginEditArgs<TValue>> OnBeginEdit { get; set; }
    [Parameter] public EventCallback<RowDeletedEventArgs<TValue>> RowDeleted { get; set; }
    [Parameter] public EventCallback<RowDroppedEventArgs<TValue>> RowDropped { get; set; }
    [Parameter] public EventCallback<ClickEventArgs> OnToolbarClick { get; set; }
}
