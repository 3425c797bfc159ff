/*
 * Handles row interaction, editing, deletion and export for a grid whose rows are ExpandoObject
 * dictionaries keyed by column name. Double-click and Enter make the same choice: navigate through
 * RecordLinkSpecification if one is set, otherwise run the first eligible entry of
 * DoubleClickCommandIDs, and AllowsEditOnDoubleClick is true only when neither is configured.
 * Selection events fill SelectedRow and raise OnSelectionChanged with the rows and their parsed
 * _id GUIDs, and the bulk delete path reads the same selection back through GetSelectedRows. Both
 * exports go through BuildExcelExportProperties, which picks columns, fetches rows from
 * CustomDataGridAdapter and shifts zoned date columns into their zone; CSV export calls it once
 * per batch and joins the batch files. The spinner shown in HandleActionBegin is hidden there on
 * cancel or failure, or later by ResetViewStateAfterActionAsync. After an action,
 * HandleActionComplete keeps the visible columns in local storage (column chooser), fits the page
 * to the groups while grouped and resets the view; HandleActionFailure reports a failed action.
 */
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.Core.Extensions;
using TELTATRO.CRUD.UI.Components.Events;
using TELTATRO.CRUD.UI.Components.JsModules;
using TELTATRO.CRUD.UI.Components.Model;
using TELTATRO.Common;
using TELTATRO.Common.DynamicComponent;
using TELTATRO.Common.Logging;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.CRUD.Core;
using TELTATRO.Data.Core.Dictionaries;
using NodaTime;
using NodaTime.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Navigations;
using System.Buffers;
using System.IO;
using System.Reflection.Emit;
using System.Web;
using TELTATRO.CRUD.UI.Components.GridCells;
using TELTATRO.CRUD.UI.Components.Helpers;
using TELTATRO.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Group = Syncfusion.Blazor.Grids.Group;
using Action = Syncfusion.Blazor.Grids.Action;
using TELTATRO.CRUD.DataAccess;

namespace TELTATRO.CRUD.UI.Components;

    public partial class DataGrid<TDataListIdentifierType> : ComponentBase, IDynamicComponent, IAsyncDisposable
    {
        /// <summary>
        /// Follows the same decision order as HandleGridWrapperKeyDown, so a double-click and Enter
        /// on a single selected row reach the same navigation or command.
        /// </summary>
        protected virtual async Task HandleRowDoubleClicked(RecordDoubleClickEventArgs<ExpandoObject> eventArgs)
        {
            // Only handle row clicks - not header or group caption clicks.
            if (eventArgs?.RowData == null)
            {
                return;
            }

            // A configured RecordLinkSpecification always owns the target behaviour and
            // overrides everything below - preserving the existing navigation-only flow.
            if (RecordLinkSpecification != null)
            {
                NavigateToRecord(eventArgs.RowData);
                return;
            }

            if (string.IsNullOrEmpty(DoubleClickCommandIDs))
            {
                return;
            }

            await RunFirstEligibleDoubleClickCommand(eventArgs.RowData, eventArgs.RowIndex);
        }

        /// <summary>
        /// This is the exact negation of AllowsEditOnDoubleClick, so exactly one of "run a row
        /// action" and "edit on double-click" is enabled at any time.
        /// </summary>
        private bool RunsRowActionOnEnter =>
            RecordLinkSpecification != null || !string.IsNullOrEmpty(DoubleClickCommandIDs);

        private bool AllowsEditOnDoubleClick => RecordLinkSpecification == null && string.IsNullOrEmpty(DoubleClickCommandIDs);

        /// <summary>
        /// False when RecordLinkSpecification is null, so without a link every column falls through
        /// to the ordinary cell template.
        /// </summary>
        private bool IsRecordLinkColumn(string columnName) => RecordLinkSpecification?.IsLinkColumn(columnName) ?? false;

        /// <summary>
        /// A record-link column always gets the link cell, even when a
        /// GridColumnTemplateSpecification exists for the same column;
        /// ReportRecordLinkTemplateConflict reports such overlaps.
        /// </summary>
        private RenderFragment<object> GetCellTemplate(GridColumnTemplateSpecification columnTemplateSpec, string columnName)
        {
            if (IsRecordLinkColumn(columnName))
            {
                return GridRecordLinkCell.Create(RecordLinkSpecification, columnName);
            }

            return GridCellTemplate.Create(columnTemplateSpec, columnName);
        }

        /// <summary>
        /// Needs RecordLinkSpecification to be set; both callers check it for null before calling.
        /// </summary>
        private void NavigateToRecord(ExpandoObject rowData)
        {
            RecordLinkSpecification.NavigateToRecord(RecordLinkNavigationManager, rowData);
        }

        /// <summary>
        /// Logs and shows a conflict only when its text differs from the last one reported, so
        /// repeated renders with the same conflict log it once. A null result returns early and
        /// leaves _errorMessage and the remembered conflict as they were.
        /// </summary>
        private void ReportRecordLinkTemplateConflict()
        {
            var conflict = RecordLinkSpecification?.FindTemplateConflict(GridColumnTemplateSpecifications);
            if (conflict == null || conflict == _reportedRecordLinkConflict)
            {
                return;
            }

            _reportedRecordLinkConflict = conflict;
            _errorMessage = conflict;
            ErrorLogger?.AddToErrorLog(new InvalidOperationException($"DataGrid '{ComponentID}': {conflict}"), LogMetaData.None);
        }

        /// <summary>
        /// Handles only Enter, and only when a row action is configured. With zero or several
        /// selected rows nothing happens, because GetSingleSelectedRow returns null.
        /// </summary>
        protected async Task HandleGridWrapperKeyDown(KeyboardEventArgs args)
        {
            if (args?.Key != "Enter" || !RunsRowActionOnEnter)
            {
                return;
            }

            // Pressing Enter on a data cell starts inline editing - yield to the grid's own
            // Enter-to-edit behaviour rather than hijacking it while a cell is being edited.
            if (TheGrid?.IsEdit == true)
            {
                return;
            }

            var selectedRowOrDefault = GetSingleSelectedRow();
            if (selectedRowOrDefault == null)
            {
                return;
            }

            // A configured RecordLinkSpecification always owns the target behaviour and
            // overrides everything below - preserving the existing navigation-only flow.
            if (RecordLinkSpecification != null)
            {
                NavigateToRecord(selectedRowOrDefault.Value.RowData);
                return;
            }

            await RunFirstEligibleDoubleClickCommand(selectedRowOrDefault.Value.RowData, selectedRowOrDefault.Value.RowIndex);
        }

        // Returns the single selected row, or null when the grid is unavailable, has no
        // selection, or has more than one row selected.
        protected virtual (ExpandoObject RowData, int RowIndex)? GetSingleSelectedRow()
        {
            if (TheGrid == null)
            {
                return null;
            }

            var selectedRecords = TheGrid.SelectedRecords;
            if (selectedRecords == null || selectedRecords.Count != 1)
            {
                return null;
            }

            var selectedIndexes = TheGrid.SelectedRowIndexes;
            // If the grid reports no selected index, the -1 fallback rejects the row even though
            // exactly one record is selected.
            var rowIndex = selectedIndexes?.DefaultIfEmpty(-1).First() ?? -1;
            if (rowIndex < 0)
            {
                return null;
            }

            return (selectedRecords[0], rowIndex);
        }

        /// <summary>
        /// Walks the semicolon-separated IDs in order and stops after the first one that runs.
        /// Empty entries are dropped and each ID is trimmed, so "A; ;B" tries A, then B. If no ID
        /// runs, nothing happens and no error is raised.
        /// </summary>
        private async Task RunFirstEligibleDoubleClickCommand(ExpandoObject rowData, int rowIndex)
        {
            foreach (var id in DoubleClickCommandIDs.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var trimmedId = id.Trim();

                if (trimmedId == BuiltInEditCommandID)
                {
                    // A ReadOnly grid cannot edit; skip it and keep trying further IDs
                    // rather than breaking out - a later ID may be a custom command.
                    if (ReadOnly)
                    {
                        continue;
                    }
                    await RunBuiltInEditAsync(rowIndex);
                    return;
                }

                // Looks up the ID in the row commands first and the first-column commands second.
                // If both lists hold the same ID, the one from GridCustomCommandSpecifications
                // wins; an ID that matches neither list is skipped silently.
                var eligibleCommand = GridCustomCommandSpecifications.OrEmpty()
                    .Concat(FirstColumnGridCustomCommandSpecifications.OrEmpty())
                    .FirstOrDefault(x => x.ID == trimmedId);

                if (eligibleCommand == null)
                {
                    continue;
                }

                var ran = await TryRunCustomCommand(eligibleCommand, rowData);
                if (!ran)
                {
                    // The command rejected this row - keep trying further IDs.
                    continue;
                }

                return;
            }
        }

        /// <summary>
        /// Selects the row first so that StartEditAsync, which edits the grid's selected record,
        /// opens the double-clicked row rather than an earlier selection.
        /// </summary>
        protected virtual async Task RunBuiltInEditAsync(int rowIndex)
        {
            if (TheGrid == null)
            {
                return;
            }

            await TheGrid.SelectRowAsync(rowIndex);
            await TheGrid.StartEditAsync();
        }

        /// <summary>
        /// Shows the spinner for every action the grid begins, then intercepts Delete and Save. A
        /// delete takes two passes: the first is cancelled and opens the confirmation dialog; a
        /// later Delete arrives with _rowDeleteConfirmed set, clears the flag so the next delete
        /// asks again, and is let through.
        /// </summary>
        protected async Task HandleActionBegin(ActionEventArgs<ExpandoObject> eventArgs)
        {
            try
            {
                if (TheGrid == null)
                {
                    return;
                }

                await TheGrid.ShowSpinnerAsync();

                switch (eventArgs.RequestType)
                {
                    case Action.Delete:
                        if (_rowDeleteConfirmed)
                        {
                            _rowDeleteConfirmed = false;
                            break;
                        }

                        eventArgs.Cancel = true;
                        await DeleteRowConfirmationDialog.ShowAsync();

                        break;
                    case Action.Save:
                        // On every edit, even if does not change anything then RequestType is "Save".
                        // Similarly on an insert RequestType is "Save".
                        eventArgs.Cancel = true; //syncfusion saves their own record and we need to save ours too

                        // A missing primary key means the row is new, so the save goes to _addOne;
                        // a row with a key goes to _editOne.
                        var isAdd = eventArgs.PrimaryKeyValue == null;

                        if (isAdd)
                        {
                            await _addOne.SaveRecord();
                        }
                        else
                        {
                            await _editOne.SaveRecord();
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                // The spinner is also hidden on failure, because the finally block hides it only
                // for cancelled actions.
                if (TheGrid != null)
                {
                    await TheGrid.HideSpinnerAsync();
                }

                await HandleExceptionAsync(ex, $"Error: the action '{eventArgs?.Action}' could not begin.");
            }
            finally
            {
                // Cancelled actions, meaning a delete awaiting confirmation or any save, hide the
                // spinner here. Actions allowed to proceed keep it showing until something such as
                // ResetViewStateAfterActionAsync hides it.
                if (eventArgs.Cancel && TheGrid != null)
                {
                    await TheGrid.HideSpinnerAsync();
                }
            }
        }

        protected async Task HandleActionComplete(ActionEventArgs<ExpandoObject> eventArgs)
        {
            try
            {
                try
                {
                    if (TheGrid == null)
                    {
                        if (!_disposed)
                            ErrorLogger.AddToErrorLog(new Exception($"HandleActionComplete() called for '{DataListName}' but _grid is null."));
                        return;
                    }

                    if (eventArgs.RequestType == Action.ColumnState)
                    {
                        List<GridColumn>? columns = await TheGrid.GetVisibleColumnsAsync();

                        // Get the field names of the visible columns
                        IEnumerable<string?> visibleColumnFields = columns.Select(x => x.Field);

                        // The grid's ID is the storage key, so each grid instance keeps its own list
                        // of visible field names.
                        await LocalStorage.SetItemAsync(TheGrid.ID, visibleColumnFields);

                    }

                    if (eventArgs.RequestType == Action.Grouping ||
                        (GroupColumns?.Length ?? 0) > 0)
                    {
                        // With grouping, for example, 120 total items and a page size of 20 become a
                        // page size of 120, so every group sits on one page. A count of 0 keeps the
                        // current size.
                        PageSize = TheGrid.TotalItemCount > 0 ? TheGrid.TotalItemCount : PageSize;
                    }
                }
                catch (Exception exc)
                {
                    await HandleExceptionAsync(exc,
                        $"Error: the action '{eventArgs?.Action}' was not completed.");
                }
            }
            finally
            {
                if (TheGrid != null)
                {
                    // This runs even after the early return above, but only when a grid exists. It
                    // passes true when there is no selection checkbox or the action was a cancel.
                    await ResetViewStateAfterActionAsync(!ShowSelectionCheckbox
                        || eventArgs?.RequestType == Action.Cancel);
                }
            }
        }

        public string Name => nameof(DataGrid<TDataListIdentifierType>);

        public string Page { get; }

        public Type Component { get; }

        /// <summary>
        /// Gets the menu item for the DataGrid component.
        /// </summary>
        public TELTATRO.Common.Navigation.IMenuItem MenuItem => null;

        public async Task SelectAllRows()
        {
            if (TheGrid == null)
            {
                ErrorLogger.AddToErrorLog(new Exception($"SelectAllRows() called but _grid is null."));

                return;
            }
            var rowCount = (await TheGrid.GetCurrentViewRecordsAsync()).Count;
            if (rowCount > 0)
            {
                await TheGrid.SelectRowsByRangeAsync(0, rowCount - 1);
            }
        }

        private async Task GroupButtonClick(CaptionTemplateContext captionTemplateContext, int buttonNumber)
        {
            if (DataGridGroupButtonConfigurations is not null && buttonNumber < DataGridGroupButtonConfigurations.Length)
            {
                if (DataGridGroupButtonConfigurations[buttonNumber].ButtonClicked is not null)
                {
                    await DataGridGroupButtonConfigurations[buttonNumber].ButtonClicked.Invoke(new GroupButtonClickEventArgs()
                    {
                        ButtonKey = DataGridGroupButtonConfigurations[buttonNumber].ButtonKey,
                        GroupName = captionTemplateContext.Key
                    });
                }
            }
        }

        private async Task HandleActionFailure(FailureEventArgs arg)
        {
            await HandleExceptionAsync(arg.Error, "Error: the data could not be loaded.");
        }

        /// <summary>
        /// Assumes TheGrid is set; both delete paths call this only in the branch where TheGrid is
        /// not null.
        /// </summary>
        protected virtual async Task ResetViewStateAfterActionAsync(bool clearSelection)
        {
            if (clearSelection)
            {
                await TheGrid!.ClearSelectionAsync();
            }

            await TheGrid!.HideSpinnerAsync();
        }

        /// <summary>
        /// When the grid is missing this logs and returns, so the deselect is recorded but
        /// otherwise ignored.
        /// </summary>
        protected async Task HandleRowDeselecting(RowDeselectEventArgs<ExpandoObject> eventArgs)
        {
            if (TheGrid == null)
            {
                ErrorLogger.AddToErrorLog(new Exception($"{nameof(HandleRowDeselecting)}() called but _grid is null."), LogMetaData.None);
                return;
            }

            if (OnRowDeselecting.HasDelegate)
            {
                await OnRowDeselecting.InvokeAsync(eventArgs);
            }

            // throwing an excpetion here if the current selected row is in a group by row which is collapsed
            if (TheGrid.AllowGrouping)
            {
                _ = TheGrid.SelectedRecords.Any();
            }
        }

        /// <summary>
        /// Stores the row's _id and FriendlyID as strings in SelectedRow before OnRowSelected runs,
        /// so that handler already sees the new selection; OnSelectionChanged is raised last.
        /// </summary>
        protected async Task HandleRowSelected(RowSelectEventArgs<ExpandoObject> eventArgs)
        {
            SelectedRow = new SelectedRow(
                SafeDictionaryValues.GetSafeStringValue(eventArgs.Data, "_id"),
                SafeDictionaryValues.GetSafeStringValue(eventArgs.Data, "FriendlyID"));

            if (OnRowSelected.HasDelegate)
            {
                await OnRowSelected.InvokeAsync(eventArgs);
            }

            await RaiseSelectionChangedAsync();
        }

        /// <summary>
        /// Deselection only raises OnSelectionChanged; SelectedRow keeps the values of the last
        /// selected row.
        /// </summary>
        protected async Task HandleRowDeselected(RowDeselectEventArgs<ExpandoObject> eventArgs)
        {
            await RaiseSelectionChangedAsync();
        }

        /// <summary>
        /// Copies the grid's selection into a new list and returns an empty list instead of null
        /// when the grid or its selection is missing, so callers can test Count directly.
        /// </summary>
        protected virtual IReadOnlyList<ExpandoObject> GetSelectedRows()
        {
            return TheGrid?.SelectedRecords?.ToList() ?? new List<ExpandoObject>();
        }

        /// <summary>
        /// Does no work when nobody listens. Rows whose _id is missing or not a GUID stay in the
        /// row list but are left out of the ID list, so with three rows selected and one lacking
        /// _id the handler gets three rows and two IDs.
        /// </summary>
        private async Task RaiseSelectionChangedAsync()
        {
            if (!OnSelectionChanged.HasDelegate)
            {
                return;
            }

            var selectedRows = GetSelectedRows();

            var selectedIds = selectedRows
                .Select(row => SafeDictionaryValues.GetSafeGuidValue(row, "_id", false))
                .Where(id => id.HasValue)
                .Select(id => id.Value)
                .ToList();

            await OnSelectionChanged.InvokeAsync(new RowSelectionChangedEventArgs(selectedRows, selectedIds));
        }

        /// <summary>
        /// BeginAddRecord can cancel the add by setting Cancelled on the args; without a handler
        /// the add always goes ahead.
        /// </summary>
        public async Task BeginAdd()
        {
            if (BeginAddRecord.HasDelegate)
            {
                var addEventArgs = new BeginAddArgs();
                await BeginAddRecord.InvokeAsync(addEventArgs);
                if (addEventArgs.Cancelled)
                {
                    return;
                }
            }
            
            await RunAddRecordAsync();
        }

        /// <summary>
        /// Logs under BeginAdd's name because this is the step BeginAdd hands off to.
        /// </summary>
        protected virtual async Task RunAddRecordAsync()
        {
            if (TheGrid == null)
            {
                ErrorLogger.AddToErrorLog(new Exception($"{nameof(BeginAdd)}() called but _grid is null."), LogMetaData.None);
                return;
            }

            await TheGrid.AddRecordAsync();
        }

        /// <summary>
        /// Only the exact, case-sensitive text YES confirms. Any other input, including "yes", sets
        /// the flag back to false, and DeleteAllConfirmed does nothing while it is false.
        /// </summary>
        private void HandleDeleteConfirmPrompt(ChangeEventArgs changedEventArgs)
        {
            _isDeleteAllConfirmed = (string)changedEventArgs.Value == "YES";
        }

        /// <summary>
        /// Does nothing when the grid is not rendered; otherwise it exports with the same column
        /// and row preparation that each CSV batch uses.
        /// </summary>
        private async Task ExportToExcel()
        {
            if (TheGrid != null)
            {
                var excelExportProperties = await BuildExcelExportProperties(".xlsx");
                await TheGrid.ExportToExcelAsync(true, excelExportProperties);
            }
        }

        /// <summary>
        /// Builds the export settings shared by Excel and CSV export. Column definitions come from
        /// the DataList itself, not from DataColumns. Skip and take are passed straight to
        /// GetFullDataRows, which is how CSV batches page through the data.
        /// </summary>
        internal async Task<ExcelExportProperties> BuildExcelExportProperties(
            string exportedFileExtension,
            int dataSourceSkipRowsCount = 0,
            int dataSourceTakeRowsCount = 0,
            bool includeHeaderRow = true)
        {
            var columnDefinitions = await DataListQuery.GetColumnDefinitions(DataStoreName, DataListName);

            var syncAdapterColumns = new List<GridColumn>();
            // With no ExportableColumns, every column the DataList defines is exported as plain
            // text, with no date typing or format.
            if (string.IsNullOrEmpty(ExportableColumns))
            {
                syncAdapterColumns = columnDefinitions.Select(c =>
                    new GridColumn
                    {
                        Field = c.Name,
                        HeaderText = c.DisplayName,
                        Width = string.Empty,
                        Type = ColumnType.String,
                        Visible = true
                    }).ToList();
            }
            else
            {
                // The semicolon list sets both which columns appear and their order. Names are not
                // trimmed and empty entries are kept, so "A; B" looks up " B"; such names miss
                // DataColumns and are skipped with a warning. ToDictionary throws if two
                // DataColumns share a name.
                var columnNames = ExportableColumns.Split(';');
                var byColumnName = DataColumns.ToDictionary(x => x.Name);
                // This set ignores case, while the DataColumns lookup uses the dictionary's
                // default case-sensitive comparer. A name must therefore match DataColumns
                // exactly, but may differ in case from the DataList definition.
                var columnNamesWithData = new HashSet<string>(
                    columnDefinitions.Select(c => c.Name),
                    StringComparer.OrdinalIgnoreCase);
                foreach (var columnName in columnNames)
                {
                    if (!byColumnName.TryGetValue(columnName, out var column))
                    {
                        WarnAboutUndeclaredExportColumn(columnName);
                        continue;
                    }

                    // A column that is declared in DataColumns but missing from the DataList
                    // definitions is still added to the export; it only triggers a warning.
                    if (!columnNamesWithData.Contains(columnName))
                    {
                        WarnAboutCalculatedColumnNeverReachingExport(columnName);
                    }

                    // DateTime and LocalDate columns export as dates using the column's own
                    // Format; all other columns export as strings with no format.
                    var isDateColumn = column.Type.IsDateTime() || column.Type.IsLocalDate();
                    syncAdapterColumns.Add(new GridColumn
                    {
                        Field = column.Name,
                        HeaderText = column.DisplayName,
                        Width = string.Empty,
                        Type = isDateColumn ? ColumnType.Date : ColumnType.String,
                        Format = isDateColumn ? column.Format : null
                    });
                }
            }
            
            // Hidden columns are left out and template columns kept. All pages are requested, and
            // the skip and take above limit the rows actually supplied.
            return new ExcelExportProperties
            {
                ExportType = ExportType.AllPages,
                FileName = $"{FriendlyDataListName}{exportedFileExtension}",
                IncludeHiddenColumn = false,
                IncludeTemplateColumn = true,
                Columns = syncAdapterColumns,
                IncludeHeaderRow = includeHeaderRow,
                DataSource = ConvertZonedDatesToLocal(
                    await CustomDataGridAdapter.GetFullDataRows(dataSourceSkipRowsCount, dataSourceTakeRowsCount),
                    DataColumns),
            };
        }

        // Datetime columns with their own IANA time zone hold UTC values; convert the export copy
        // into that zone so exported values match what the grid shows.
        // Only affects explicitly zoned columns: all other values are left as they are.
        internal static List<ExpandoObject> ConvertZonedDatesToLocal(IEnumerable<ExpandoObject> rows, IEnumerable<GridColumnModel> columns)
        {
            // Materialises the rows once, so the same list can be changed and returned even when
            // no column needs converting.
            var rowList = rows.ToList();

            // Only DateTime columns with a zone qualify; LocalDate columns and DateTime columns
            // without an IANATimeZone are never touched.
            var zonedColumns = (columns ?? Enumerable.Empty<GridColumnModel>())
                .Where(c => c.Type.IsDateTime() && c.IANATimeZone != null)
                .Select(c => (c.Name, Zone: c.IANATimeZone))
                .ToList();

            if (!zonedColumns.Any())
            {
                return rowList;
            }

            foreach (IDictionary<string, object> row in rowList)
            {
                foreach (var (name, zone) in zonedColumns)
                {
                    // Each row is used through its dictionary interface and updated in place, so
                    // the returned list holds the input row objects with converted values. Missing
                    // keys, values that are not DateTime, and DateTime.MinValue are left
                    // unchanged. For example, with a zone two hours ahead of UTC, 10:00 becomes
                    // 12:00.
                    if (row.TryGetValue(name, out var value) && value is DateTime utc && utc != DateTime.MinValue)
                    {
                        row[name] = GridDateTimeZone.ConvertFromUtc(utc, zone).DateTime;
                    }
                }
            }

            return rowList;
        }

        /// <summary>
        /// Warns once per DataList and column name, because HashSet.Add returns false for a key
        /// already logged. With no ErrorLogger the key is not recorded, so the warning can still
        /// appear once a logger is present.
        /// </summary>
        internal void WarnAboutUndeclaredExportColumn(string columnName)
        {
            if (ErrorLogger == null)
            {
                return;
            }

            if (!_loggedUndeclaredExportColumns.Add($"{DataListName}|{columnName}"))
            {
                return;
            }

            ErrorLogger.AddWarningToErrorLog(
                $"ExportableColumns names column '{columnName}' but it is not declared in DataColumns, " +
                $"so it will be skipped from the export. DataList='{DataListName}', DataStore='{DataStoreName}'.",
                LogMetaData.None);
        }

        /// <summary>
        /// Follows the same once-per-key rule as WarnAboutUndeclaredExportColumn but keeps its own
        /// set, so the two kinds of warning are deduplicated independently.
        /// </summary>
        internal void WarnAboutCalculatedColumnNeverReachingExport(string columnName)
        {
            if (ErrorLogger == null)
            {
                return;
            }

            if (!_loggedCalculatedExportColumns.Add($"{DataListName}|{columnName}"))
            {
                return;
            }

            ErrorLogger.AddWarningToErrorLog(
                $"ExportableColumns names column '{columnName}', a calculated column written by DataTransformer " +
                $"that is not part of the DataList's own schema. The export re-queries the DataList directly and never " +
                $"runs DataTransformer, so this column will always export blank. DataList='{DataListName}', DataStore='{DataStoreName}'.",
                LogMetaData.None);
        }
        
        /// <summary>
        /// Writes each batch to its own file in a unique folder below the web root, joins the files
        /// in name order into export-result.csv, and has the browser download that file from the
        /// matching URL. StateHasChanged after each step pushes progress to the screen. Returns
        /// without any feedback when the adapter, grid or progress info is missing.
        /// </summary>
        private async Task ExportToCSV()
        {
            if (CustomDataGridAdapter == null || TheGrid == null || _csvGenerationProcessInfo == null)
            {
                return;
            }
            
            _csvGenerationProcessInfo.NotifyAboutCSVGenerationProcess();
            StateHasChanged(); // Will refresh the user feedback UI - update on process notice

            if (_helpersJsModule == null)
            {
                _helpersJsModule = new ComponentHelpersJsModule(JSRuntime);
            }

            await _helpersJsModule.LoadJsModule();

            string? tempFolder = null;
            var allCsv = Array.Empty<string>();
            try
            {
                // A new GUID for every export gives each run its own folder and result file, so
                // concurrent exports never share files.
                var exportProcessName = $"process{Guid.NewGuid()}";
                tempFolder = Path.Combine(WebHostEnvironment.WebRootPath, "grid-export", exportProcessName);
                if (!Directory.Exists(tempFolder))
                {
                    Directory.CreateDirectory(tempFolder);
                }
                _exportFolders.Add(tempFolder);
                
                var totalRecordsCount = await CustomDataGridAdapter.GetTodalRowsCountForLatestUsedFilter();
                _csvGenerationProcessInfo.ShowTotalRecordsCount(totalRecordsCount);
                StateHasChanged(); // Will refresh the user feedback UI - show count of total rows to process
                
                // Rounded up so that a partial last batch is included. For example, 2,500 rows
                // with a batch size of 1,000 give 3 batches starting at rows 0, 1,000 and 2,000.
                // With no rows there are no batches and the result file is empty.
                var totalBatches = (int)Math.Ceiling((decimal)totalRecordsCount / ExportFileProcessBatchRowsCount);

                var batchNumber = 0;
                while (batchNumber < totalBatches)
                {
                    // Reports the rows finished before this batch, so the displayed progress runs
                    // one batch behind the work.
                    _csvGenerationProcessInfo.UpdateProgress(batchNumber * ExportFileProcessBatchRowsCount);
                    StateHasChanged(); // Will refresh the user feedback UI - show progress for each chunk
                    
                    // Only batch 0 includes the header row, so the joined result has a single
                    // header at the top.
                    var excelExportProperties =
                        await BuildExcelExportProperties(
                            ".csv",
                            batchNumber * ExportFileProcessBatchRowsCount,
                            ExportFileProcessBatchRowsCount,
                            includeHeaderRow: batchNumber == 0);
                
                    using (var streamDoc = await TheGrid!.ExportToCsvAsync(true, excelExportProperties))
                    {
                        // Batch numbers are left-padded with zeros to
                        // DEFAULT_MAX_COLUMNS_TO_DISPLAY digits, so the ordinal sort below puts
                        // batch 10 after batch 9 instead of after batch 1.
                        var filename = $"{batchNumber.ToString().PadLeft(DEFAULT_MAX_COLUMNS_TO_DISPLAY, '0')}.csv";
                        await File.WriteAllBytesAsync(Path.Combine(tempFolder, filename), streamDoc.ToArray());
                    }
                    
                    batchNumber++;
                }

                allCsv = Directory.EnumerateFiles(tempFolder, "*.csv", SearchOption.TopDirectoryOnly)
                    .OrderBy(x => x, StringComparer.Ordinal)
                    .ToArray();
                // Batch files are joined line by line in sorted order, so rows keep the order of
                // their batches.
                var csvLines = allCsv.SelectMany(File.ReadLines).ToArray();
                await File.WriteAllLinesAsync(Path.Combine(tempFolder, "export-result.csv"), csvLines);

                // The URL mirrors the folder path under the web root, which is how the browser
                // reaches the file just written.
                await _helpersJsModule.TriggerFileDownload("data.csv", $"/grid-export/{exportProcessName}/export-result.csv");

                _csvGenerationProcessInfo.HideCSVGenerationProcessInfo();
                StateHasChanged(); // Will refresh the user feedback UI - download complete - hide the UI to show complete
            }
            catch (Exception e)
            {
                _csvGenerationProcessInfo.HideCSVGenerationProcessInfo();
                StateHasChanged();
                await HandleExceptionAsync(e, "Failed to export grid data");
            }
            finally
            {
                // Deletes the batch files listed above. If the listing step was never reached, the
                // batch files written so far are listed here instead.
                try
                {
                    if (allCsv.Length == 0 && tempFolder != null && Directory.Exists(tempFolder))
                    {
                        allCsv = Directory.GetFiles(tempFolder, "*.csv", SearchOption.TopDirectoryOnly);
                    }

                    foreach (var file in allCsv)
                    {
                        File.Delete(file);
                    }
                }
                catch
                {
                    // Temporary files, so failing to delete them is not an error.
                }
            }
        }

        /// <summary>
        /// Runs only after the prompt has set _isDeleteAllConfirmed; until then the call does
        /// nothing and the dialog stays open. Rows are removed through the adapter before the grid
        /// refreshes and clears its selection, and the dialog closes even when the grid is missing.
        /// </summary>
        protected async Task DeleteAllConfirmed()
        {
            try
            {
                if (CustomDataGridAdapter == null)
                {
                    return;
                }

                if (_isDeleteAllConfirmed)
                {
                    await CustomDataGridAdapter.RemoveFilteredRowsAsync();

                    if (TheGrid == null)
                    {
                        ErrorLogger.AddToErrorLog(new Exception($"{nameof(DeleteAllConfirmed)}() called but _grid is null. Proceeding anyway.."), LogMetaData.None);
                    }
                    else
                    {
                        await Refresh();
                        await ResetViewStateAfterActionAsync(clearSelection: true);
                    }

                    if (DeleteAllConfirmationDialog != null)
                    {
                        await DeleteAllConfirmationDialog.HideAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex, "Error: all the data could not be deleted.");
            }
        }

        /// <summary>
        /// An empty selection throws, and the catch below turns that into the reported error. Each
        /// selected row's _id is parsed as a GUID, and a row without a valid one contributes
        /// Guid.Empty to the ID list.
        /// </summary>
        protected async Task DeleteSelectedConfirmed()
        {
            try
            {
                var selectedRows = GetSelectedRows();
                if (selectedRows.Count <= 0)
                {
                    throw new Exception("No records selected");
                }

                // With no columns or no adapter this returns silently and leaves the dialog open.
                if (DataColumns == null)
                {
                    return;
                }

                if (CustomDataGridAdapter == null)
                {
                    return;
                }

                if (DataColumns.Any(x => x.Name == "_id"))
                {
                    var ids = selectedRows.Select(x => (IDictionary<string, object>)x)
                        .Select(x => SafeDictionaryValues.GetSafeGuidValue(x, "_id", false).GetValueOrDefault())
                        .ToArray();

                    // RecordsBeforeDeleted can cancel the removal, but the dialog below is hidden
                    // either way.
                    var args = new RecordsBeforeDeleteEventArgs(ids);
                    if (RecordsBeforeDeleted.HasDelegate)
                    {
                        await RecordsBeforeDeleted.InvokeAsync(args);
                    }

                    if (!args.Cancelled)
                    {
                        await CustomDataGridAdapter.RemoveSelectedRowsAsync(ids);

                        if (TheGrid == null)
                        {
                            ErrorLogger.AddToErrorLog(new Exception($"{nameof(DeleteSelectedConfirmed)}() called but _grid is null. Proceeding anyway.."), LogMetaData.None);
                        }
                        else
                        {
                            await Refresh();
                            await ResetViewStateAfterActionAsync(clearSelection: true);
                        }
                    }

                    if (DeleteSelectedConfirmationDialog != null)
                    {
                        await DeleteSelectedConfirmationDialog.HideAsync();
                    }
                }
                else
                {
                    // Without an _id column in DataColumns nothing is deleted, an error is
                    // reported, and the dialog stays open.
                    await HandleExceptionAsync(new Exception("There was no _id column, could not delete records."),
                        "Error: could not delete the data you requested because there is no ID column.",
                        "Please check an _id column exists in the data source");
                }
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex, "Error: could not delete the data you requested");
            }
        }
    }
