/*
 * Collects the grid's settings and its shared state: parameters for the toolbar, paging, export,
 * print, clipping and dropdown defaults, plus the rich-text tools used when editing multi-line
 * cells. Deleting selected or all rows only opens a confirmation dialog. CSV export reports its
 * progress through one reusable tracker object, which is reset at the start of each run and hidden
 * when the run ends.
 */
using System.Collections.Concurrent;
using System.Dynamic;
using TELTATRO.CRUD.UI.Components.Model;
using Microsoft.AspNetCore.Components;
using Syncfusion.Blazor.RichTextEditor;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Popups;
using System.Timers;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.DropDowns;

namespace TELTATRO.CRUD.UI.Components;

public partial class DataGrid<TDataListIdentifierType>
{
    [Parameter]
    public int CommandColumnWidth { get; set; }  = 100;

    /// <summary>
    /// Override data grid convention for making entity id columns always visible.
    /// </summary>
    [Parameter]
    public bool ShouldDataGridEnforceFriendlyIDConvention { get; set; } = true;

    /// <summary>
    /// Determines if grid Group area should be visible or not.
    /// </summary>
    [Parameter]
    public bool ShowGroupArea { get; set; } = true;

    [Parameter]
    public string Height { get; set; } = "100%";

    /// <summary>
    /// Specifies if grid's toolbar elements such as toolbar, group area, column selection pane, pager should be
    /// made visible or not.
    /// When set to false this will override most of DataGrid's property vlaues for controlling its toolbar elements.
    /// </summary>
    [Parameter]
    public bool EnableToolBar { get; set; } = true;

    [Parameter]
    public bool AllowPaging { get; set; } = true;

    [Parameter]
    public bool AllowExport { get; set; } = true;

    [Parameter]
    public bool AllowPrint { get; set; } = true;

    [Parameter]
    /// <summary>
    /// Number of rows or records we should be processing at a time when exporting
    /// grid data to CSV file.
    /// </summary>
    public int ExportFileProcessBatchRowsCount { get; set; } = 2000;

    [Parameter]
    public ClipMode ClipMode { get; set; } = ClipMode.Ellipsis;

    /// <summary>
    /// Enable / disable default value row selection for dropdown columns.
    /// </summary>
    [Parameter] 
    public bool AllowDefaultValueSelectionForDLDropdown { get; set; } = true;

    /// <summary>
    /// Every grid instance shares this one static dictionary, so it must not be changed. The HTML
    /// boolean attribute takes its own name as its value.
    /// </summary>
    private static readonly Dictionary<string, object> CancelButtonFocusedOnOpen = new()
    {
        { "autofocus", "autofocus" }
    };

    private string _deleteConfirmationPromptValue = "";
    private readonly CancellationTokenSource _cts = new();

    /// <summary>
    /// This only opens the dialog and deletes nothing. The dialog reference must already be
    /// captured, because the null-forgiving access throws if it is null.
    /// </summary>
    private Task DataGridDeleteSelected()
    {
        return DeleteSelectedConfirmationDialog!.ShowAsync();
    }

    private Task DataGridDeleteAll()
    {
        return DeleteAllConfirmationDialog!.ShowAsync();
    }

    /// <summary>
    /// Async disposal wins when the resource supports both kinds, and exactly one of the two runs.
    /// A null resource fails the type check and then throws on Dispose.
    /// </summary>
    internal static async ValueTask DisposeResourceAsync(IDisposable resource)
    {
        if (resource is IAsyncDisposable asyncDisposable)
        {
            await asyncDisposable.DisposeAsync();
        }
        else
        {
            resource.Dispose();
        }
    }

    /// <summary>
    /// Each grid instance keeps its own count.
    /// </summary>
    private int countCallsToSetParameters = 0;

    /// <summary>
    /// Because these are hash sets, a column name added twice is stored only once per grid
    /// instance.
    /// </summary>
    private readonly HashSet<string> _loggedUndeclaredExportColumns = new();
    private readonly HashSet<string> _loggedCalculatedExportColumns = new();

    /// <summary>
    /// Wysiwig tools for rich text editing for editing multi-line text columns in a data grid.
    /// </summary>
    ToolbarItemModel[] _defaultWysiwygTools = new ToolbarItemModel[]
        {
            new ToolbarItemModel { Command = ToolbarCommand.Bold },
            new ToolbarItemModel { Command = ToolbarCommand.Italic },
            new ToolbarItemModel { Command = ToolbarCommand.Underline },
            new ToolbarItemModel { Command = ToolbarCommand.StrikeThrough },
            new ToolbarItemModel { Command = ToolbarCommand.FontName },
            new ToolbarItemModel { Command = ToolbarCommand.FontSize },
            new ToolbarItemModel { Command = ToolbarCommand.FontColor },
            new ToolbarItemModel { Command = ToolbarCommand.LowerCase },
            new ToolbarItemModel { Command = ToolbarCommand.UpperCase },
            new ToolbarItemModel { Command = ToolbarCommand.SuperScript },
            new ToolbarItemModel { Command = ToolbarCommand.SubScript },
        };

    private string _commandRowStateCss = string.Empty;

    /// <summary>
    /// ColumnName is fixed when the object is built. NewValue is required, so an object initializer
    /// must set it, and its setter stays public afterwards so the value can be replaced.
    /// </summary>
    public sealed class BeforeFilterByColumnArgs
    {
        public string ColumnName { get; }

        public required object NewValue { get; set; }

        public BeforeFilterByColumnArgs(string columnName)
        {
            ColumnName = columnName;
        }
    }

    private CsvGenerationProcessInfo _csvGenerationProcessInfo = new();

    /// <summary>
    /// State changes only through these methods because the setters are private. A run goes through
    /// Notify, then ShowTotalRecordsCount, then repeated UpdateProgress, and ends with Hide.
    /// </summary>
    private class CsvGenerationProcessInfo()
    {
        public int? TotalRecords { get; private set; }
        public int ProcessedRecords { get; private set; }

        public bool CsvGenerationIsInProgress { get; private set; } = false;

        public void NotifyAboutCSVGenerationProcess()
        {
            CsvGenerationIsInProgress = true;
            // Clearing the total to null marks it as unknown, so a previous export's total is not
            // shown before the new one is set.
            TotalRecords = null;
            ProcessedRecords = 0;
        }

        public void HideCSVGenerationProcessInfo()
        {
            // Only the flag is cleared here, and the counts stay until the next run resets them.
            CsvGenerationIsInProgress = false;
        }

        public void ShowTotalRecordsCount(int totalRecords)
        {
            TotalRecords = totalRecords;
        }

        /// <summary>
        /// The value replaces the count rather than adding to it: passing 2000 and then 4000 leaves
        /// 4000.
        /// </summary>
        public void UpdateProgress(int processedRecordsCount)
        {
            ProcessedRecords = processedRecordsCount;
        }
    }
}
