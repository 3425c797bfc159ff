// Stand-in for Syncfusion Blazor (not served), written from 006's callers (DataGrid*.cs, DataGridInMemory,
// CustomDataGridAdaptor, Model/*): the grid's enums, event arguments and small data classes.
using System.Collections;
using Syncfusion.Blazor.Popups;

namespace Syncfusion.Blazor.Grids;

/// <summary>The grid operation an ActionEventArgs reports.</summary>
public enum Action
{
    Add,
    BeginEdit,
    Cancel,
    ColumnState,
    Delete,
    Filtering,
    Grouping,
    Paging,
    Refresh,
    Save,
    Searching,
    Sorting
}

public enum SortDirection
{
    Ascending,
    Descending
}

public enum RowDirection
{
    Horizontal,
    /// <summary>Each row is drawn as a stack of "header: value" lines.</summary>
    Vertical
}

public enum WrapMode
{
    Both,
    Header,
    Content
}

/// <summary>The stand-in selects whole rows in every mode (it has no cell selection).</summary>
public enum SelectionMode
{
    Row,
    Cell,
    Both
}

public enum SelectionType
{
    Single,
    Multiple
}

/// <summary>A column's data type; CheckBox makes a row-selection checkbox column.</summary>
public enum ColumnType
{
    String,
    Number,
    Boolean,
    Date,
    DateTime,
    CheckBox
}

public enum TextAlign
{
    Left,
    Right,
    Center,
    Justify
}

/// <summary>A command button's built-in job; None only raises CommandClicked.</summary>
public enum CommandButtonType
{
    None,
    Edit,
    Delete,
    Save,
    Cancel
}

/// <summary>Records are added and edited in a dialog that shows GridEditSettings.Template.</summary>
public enum EditMode
{
    Dialog
}

/// <summary>When a filter-bar entry applies: on Enter, or on each keystroke.</summary>
public enum FilterBarMode
{
    OnEnter,
    Immediate
}

/// <summary>How cell text that does not fit is cut: Clip cuts it, Ellipsis ends it with "…".</summary>
public enum ClipMode
{
    Clip,
    Ellipsis
}

public enum AggregateType
{
    Sum,
    Average,
    Min,
    Max,
    Count,
    TrueCount,
    FalseCount
}

public enum ExportType
{
    CurrentPage,
    AllPages
}

/// <summary>One group of rows as DataUtil.Group builds it: the rows whose Field holds Key.</summary>
public class Group
{
    public string? Field { get; set; }
    public object? Key { get; set; }
    public int Count { get; set; }
    public int Level { get; set; }
    public IList Items { get; set; } = new List<object>();
    public IDictionary<string, object>? Aggregates { get; set; }
}

/// <summary>
/// A row or cell as it is about to be drawn: classes, styles and attributes added here are put on
/// its &lt;tr&gt; or &lt;td&gt;.
/// </summary>
public class CellDOM
{
    internal List<string> Classes { get; } = new();
    internal List<string> Styles { get; } = new();
    internal Dictionary<string, object> Attributes { get; } = new();

    public void AddClass(string[] classNames) => Classes.AddRange(classNames.Where(c => !string.IsNullOrWhiteSpace(c)));

    /// <summary>Each entry is a CSS declaration such as "background-color: red".</summary>
    public void AddStyle(string[] styles) => Styles.AddRange(styles.Where(s => !string.IsNullOrWhiteSpace(s)));

    public void SetAttribute(Dictionary<string, object> attributes)
    {
        foreach (var (name, value) in attributes)
        {
            Attributes[name] = value;
        }
    }
}

public class SortColumn
{
    public string? Field { get; set; }
    public SortDirection Direction { get; set; }
}

public class CommandButtonOptions
{
    public string? IconCss { get; set; }
    public string? CssClass { get; set; }
    public string? Content { get; set; }
}

/// <summary>
/// The add/edit dialog's look. Width, Height, MinHeight, CssClass and ShowCloseIcon are used; the
/// stand-in does not drag, resize, animate or position it, so the other settings change nothing.
/// </summary>
public class DialogSettings
{
    public string? Width { get; set; }
    public string? Height { get; set; }
    public string? MinHeight { get; set; }
    public string? CssClass { get; set; }
    public bool ShowCloseIcon { get; set; } = true;
    public bool AllowDragging { get; set; }
    public bool CloseOnEscape { get; set; } = true;
    public bool EnableResize { get; set; }
    public DialogEffect AnimationEffect { get; set; }
    public double AnimationDuration { get; set; }
    public double AnimationDelay { get; set; }
    public string? Target { get; set; }
    public string? XValue { get; set; }
    public string? YValue { get; set; }
    public double ZIndex { get; set; }
}

/// <summary>
/// What an export writes: Columns (or the grid's visible columns) of DataSource (or the grid's rows:
/// all pages or the current page). Values are written from each column's Field; templates are not
/// drawn into the file, so IncludeTemplateColumn changes nothing, and the file is returned as a
/// stream, so FileName is not used.
/// </summary>
public class ExcelExportProperties
{
    public ExportType ExportType { get; set; }
    public string? FileName { get; set; }
    public bool IncludeHiddenColumn { get; set; }
    public bool IncludeTemplateColumn { get; set; }
    public List<GridColumn>? Columns { get; set; }
    public bool IncludeHeaderRow { get; set; } = true;
    public IEnumerable? DataSource { get; set; }
}

/// <summary>The context a group caption template gets.</summary>
public class CaptionTemplateContext
{
    public string? Field { get; set; }
    public string? HeaderText { get; set; }
    public string? Key { get; set; }
    public int Count { get; set; }
}

/// <summary>The context of GridTemplates.EmptyRecordTemplate (it carries nothing).</summary>
public class EmptyRecordTemplateContext
{
}

/// <summary>
/// Raised before (OnActionBegin; set Cancel to stop it) and after (OnActionComplete) a grid operation.
/// ColumnName and Direction are set for sorting and filtering; PrimaryKeyValue for BeginEdit, Save
/// and Delete (null when saving a new record).
/// </summary>
public class ActionEventArgs<T>
{
    public Action RequestType { get; set; }
    public string? Action => RequestType.ToString();
    public bool Cancel { get; set; }
    public object? PrimaryKeyValue { get; set; }
    public string? ColumnName { get; set; }
    public SortDirection Direction { get; set; }
}

public class FailureEventArgs
{
    public Exception Error { get; set; } = null!;
}

/// <summary>A row was selected: Data is that row; Datas all rows selected by the same act.</summary>
public class RowSelectEventArgs<T>
{
    public T Data { get; set; } = default!;
    public List<T> Datas { get; set; } = new();
}

/// <summary>Rows are about to be or were deselected; IsHeaderCheckboxClicked when the header checkbox did it.</summary>
public class RowDeselectEventArgs<T>
{
    public T Data { get; set; } = default!;
    public List<T> Datas { get; set; } = new();
    public bool IsHeaderCheckboxClicked { get; set; }
}

public class RecordDoubleClickEventArgs<T>
{
    public T RowData { get; set; } = default!;
    public int RowIndex { get; set; }
}

public class CommandClickEventArgs<T>
{
    public GridCommandColumn CommandColumn { get; set; } = null!;
    public T RowData { get; set; } = default!;
}

/// <summary>A row was dragged from FromIndex onto DropIndex (indexes in the current page).</summary>
public class RowDroppedEventArgs<T>
{
    public int FromIndex { get; set; }
    public int DropIndex { get; set; }
}

public class RowDataBoundEventArgs<T>
{
    public T Data { get; set; } = default!;
    public CellDOM Row { get; set; } = new();
}

public class QueryCellInfoEventArgs<T>
{
    public T Data { get; set; } = default!;
    public GridColumn Column { get; set; } = null!;
    public CellDOM Cell { get; set; } = new();
}

/// <summary>The rows of a read, before they are drawn; Count is the total without paging.</summary>
public class BeforeDataBoundArgs<T>
{
    public IEnumerable<T> Result { get; set; } = Array.Empty<T>();
    public int Count { get; set; }
}

/// <summary>A row is about to be edited; set Cancel to stop it.</summary>
public class BeginEditArgs<T>
{
    public T RowData { get; set; } = default!;
    public bool Cancel { get; set; }
}

public class RowDeletedEventArgs<T>
{
    public List<T> Datas { get; set; } = new();
}
