using System.ComponentModel.DataAnnotations;
using TELTATRO.CRUD.Core.CrudOperations;
using TELTATRO.CRUD.UI.Components.Components;
using TELTATRO.CRUD.UI.Components.Events;
using TELTATRO.CRUD.UI.Components.Model;
using TELTATRO.CRUD.UI.Components.UIComponents.DataGrid.Infrastructure;
using TELTATRO.Data.Core.Dictionaries;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using System.Dynamic;
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.UI.Components.Components.Messages;
using TELTATRO.CRUD.UI.Components.DataGridComponentModel;
using TELTATRO.CRUD.UI.Components.Model.DataList;
using TELTATRO.Messaging.Core.EventBus;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Logging;
using NodaTime.Extensions;
using NodaTime;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Grids;
using TELTATRO.CRUD.UI.Components.Extensions;
using TELTATRO.Data.Core.Validation;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.RichTextEditor;
using Syncfusion.Blazor.Spinner;
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.DataAccess;
using TELTATRO.Messaging.Core;
using TELTATRO.CRUD.UI.Components.Components.Messages;
using TELTATRO.CRUD.UI.Components.Configuration;
using TELTATRO.CRUD.UI.Components.Helpers;
using TELTATRO.Messaging.Core.EventBus;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using Syncfusion.Blazor.FileManager;
using System.Web;
using Syncfusion.Blazor.Grids.Internal;
using Syncfusion.Blazor.Internal;
using Syncfusion.Blazor.Notifications;
using System.Threading;
using TELTATRO.Common.DynamicComponent;
using TELTATRO.Common.TypeHandling;
using TELTATRO.CRUD.UI.Components.DataGridComponentModel;
using TELTATRO.CRUD.UI.Components.Extensions;
using TELTATRO.CRUD.UI.Components.Model;
using TELTATRO.CRUD.UI.Components.UIComponents.Export.CsvDataExport;
using TELTATRO.Data.Core.Dictionaries;
using Grid = Syncfusion.Blazor.Grids.SfGrid<dynamic>;
using Syncfusion.Blazor.Data;
using Syncfusion.Blazor.Popups;


#pragma warning disable BL0005
namespace TELTATRO.CRUD.UI.Components
{
public partial class DataGrid<TDataListIdentifierType> : ComponentBase, IDynamicComponent, IAsyncDisposable
{
    protected SfDialog? DeleteAllConfirmationDialog;
    protected SfDialog? DeleteSelectedConfirmationDialog;
    private string _deleteConfirmationPromptValue  = "";
    private readonly CancellationTokenSource _cts = new();
    private readonly HashSet<string> _loggedUndeclaredExportColumns = [];
    private readonly HashSet<string> _loggedCalculatedExportColumns = [];

    /// <summary>
    /// Specifies the width of the command column
    /// </summary>
    [Parameter]
    public int CommandColumnWidth { get; set; } = 100;

    /// <summary>
    /// Specifies if it is necessary to prepend "ID" with ItEmID where [dynamic class which represents each row in DataGrid] declares a list of properties string/int/..
    /// Example: In case when my dynamic class "MyDataGridItem" declares property "myCustomerID" and user would like to filter/order using the #ID conventions,
    /// than the mentioned property should be passed to DataGrid as "ItEmmyCustomerID" in order to have filtering/ordering working properly.
    /// More details: https://helpcenter.syncfusion.com/blazor/troubleshoot/common-errors/invalid-descriptor-index
    /// </summary>
    [Parameter]
    public bool ShouldDataGridEnforceFriendlyIDConvention { get; set; } = true;

    /// <summary>
    /// Renders or removes the 'Drag a column...' area from the DataGrid
    /// </summary>
    [Parameter]
    public bool ShowGroupArea { get; set; } = true;

    /// <summary>
    /// Gets or sets data grid's height
    /// </summary>
    [Parameter]
    public string Height { get; set; } = "100%";

    /// <summary>
    /// Specifies if Syncfusion library's underlying toolbar component should be rendered or not (render or not toolbar portion of the tables component)
    /// </summary>
    [Parameter]
    public bool EnableToolBar { get; set; } = true;

    /// <summary>
    /// Specifies if the paging should be allowed on DataGrid (this will mean that DataGrid will display paging items).
    /// If this is set to False, grid will request all the data, in order to prevent this please set TDataGridDataLoadRequest.PageSize to lower or equal of max available number of rows
    /// </summary>
    [Parameter]
    public bool AllowPaging { get; set; } = true;

    /// <summary>
    /// Specifies if the export functionality is exposed over Tables component (the button that takes DataGrid's data and prepares them into CSV format)
    /// </summary>
    [Parameter]
    public bool AllowExport { get; set; } = true;

    /// <summary>
    /// Specifies if the DataGrid should be able to perform printing. Please note that this requires additional external component for PDF exporting - 'syncfusion.blazor.pdf'.
    /// </summary>
    [Parameter]
    public bool AllowPrint { get; set; } = true;

    /// <summary>
    /// Defines a number of DataGrid's records that will be transformed into CSV rows waiting in queue in CsvExportDataProcessor
    /// </summary>
    [Parameter]
    public int ExportFileProcessBatchRowsCount { get; set; } = 2000;

    /// <summary>
    /// Defines data grid cell clip mode
    /// </summary>
    [Parameter]
    public ClipMode ClipMode { get; set; } = ClipMode.Ellipsis;

    /// <summary>
    /// Specifies whether or not to set value for DropDown in case where back-end provider offers some list of values as a default value.
    /// Typical use case for modifying this: Using custom back-end logic which is providing some default value, but user does not want that to be visible in DataGrid
    /// </summary>
    [Parameter]
    public bool AllowDefaultValueSelectionForDLDropdown { get; set; } = true;

    protected bool CanDelete = true;

    private readonly ToolbarItemModel[] _defaultWysiwygTools =
    [
        new() { Command = ToolbarCommand.Bold },
        new() { Command = ToolbarCommand.Italic },
        new() { Command = ToolbarCommand.Underline },
        new() { Command = ToolbarCommand.StrikeThrough },
        new() { Command = ToolbarCommand.SubScript },
        new() { Command = ToolbarCommand.SuperScript },
        new() { Command = ToolbarCommand.Separator },
        new() { Command = ToolbarCommand.OrderedList },
        new() { Command = ToolbarCommand.UnorderedList },
        new() { Command = ToolbarCommand.FormatPainter },
        new() { Command = ToolbarCommand.ClearFormat }
    ];

    private string _commandRowStateCss = string.Empty;
    private CsvGenerationProcessInfo _csvGenerationProcessInfo = new();

    public DataGrid()
    {
    }

    /// <summary>
    /// Shows the confirmation dialog for deleting the selected records
    /// </summary>
    private Task ShowDeleteSelectedConfirmationDialog()
    {
        return DeleteSelectedConfirmationDialog!.ShowAsync();
    }

    /// <summary>
    /// Shows the confirmation dialog for deleting all records
    /// </summary>
    private Task ShowDeleteAllConfirmationDialog()
    {
        return DeleteAllConfirmationDialog!.ShowAsync();
    }

    /// <summary>
    /// Disposes the resource asynchronously when it supports it, otherwise synchronously
    /// </summary>
    /// <param name="resource">resource to dispose</param>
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
    /// Give the ICsvExportDataWriter object an ability to record the information about which async process is taking place
    /// </summary>
    private class CsvGenerationProcessInfo
    {
        /// <summary>
        /// Provides the information about total records fetched from database
        /// </summary>
        public int? TotalRecords { get; private set; }

        /// <summary>
        /// Provides the information about processed items
        /// </summary>
        public int ProcessedRecords { get; private set; }

        /// <summary>
        /// Provides the information about if the CSV generation process is in progress
        /// </summary>
        public bool CsvGenerationIsInProgress { get; private set; }


        /// <summary>
        /// Asynchronous CSV export process update
        /// </summary>
        public void NotifyAboutCSVGenerationProcess()
        {
            CsvGenerationIsInProgress = true;
            TotalRecords = null;
            ProcessedRecords = 0;
        }

        /// <summary>
        /// Asynchronous CSV export process finished
        /// </summary>
        public void HideCSVGenerationProcessInfo()
        {
            CsvGenerationIsInProgress = false;
        }

        /// <summary>
        /// Records the total records count we need to process
        /// </summary>
        /// <param name="totalRecords"></param>
        public void ShowTotalRecordsCount(int totalRecords)
        {
            TotalRecords = totalRecords;
        }

        public void UpdateProgress(int processedRecordsCount)
        {
            ProcessedRecords = processedRecordsCount;
        }
    }

    /// <summary>
    /// Holds information about that's being passed to BeforeFilterByColumnArgs at the moment of filtering
    /// </summary>
    public sealed class BeforeFilterByColumnArgs(string columnName)
    {
        public string ColumnName { get; } = columnName;
        public required object NewValue { get; set; }
    }
}
}
