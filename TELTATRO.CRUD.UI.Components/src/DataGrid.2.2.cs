/*
 * Partial DataGrid members that export grid data, run the delete flows and build the toolbar and
 * per-row command styling. CSV export pulls batches of rows through BuildExcelExportProperties and
 * CustomDataGridAdapter, exports each batch with the Syncfusion grid to a temporary web-root
 * folder, merges the files in batch order and triggers a browser download. Delete flows pair
 * confirmation dialogs with adapter removals and a grid Refresh. Row commands are hidden or
 * disabled through CSS classes: ApplyCustomCommandPerRowState tags each row, and
 * GetCommandRowStateCss emits matching rules keyed by the same HashCommandId token.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TELTATRO.CRUD.UI.Components.JsModules;
using Microsoft.AspNetCore.Components;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Navigations;
using TELTATRO.Common.DynamicComponent;
using TELTATRO.Common.Logging;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.Core.Extensions;
using TELTATRO.CRUD.DataAccess;
using TELTATRO.CRUD.UI.Components.Model;
using TELTATRO.Data.Core.Dictionaries;
using TELTATRO.CRUD.UI.Components.Events;
using Microsoft.JSInterop;

namespace TELTATRO.CRUD.UI.Components
{
    public partial class DataGrid<TDataListIdentifierType> : ComponentBase, IDynamicComponent, IAsyncDisposable
    {
        /// <summary>
        /// Builds the column list and the data rows for one export call; skip and take let the CSV
        /// export request one batch at a time.
        /// </summary>
        internal async Task<ExcelExportProperties> BuildExcelExportProperties(string exportedFileExtension,
            int dataSourceSkipRowsCount = 0,
            int dataSourceTakeRowsCount = 0,
            bool includeHeaderRow = true)
        {
            // The DataList schema is read on every call, so each CSV batch queries it again.
            var dataListColumnDefinitions = await DataListQuery.GetColumnDefinitions(DataStoreName, DataListName);

            var columns = new List<GridColumn>();

            // IF ExportableColumns option is not set export all DataList columns
            if (string.IsNullOrEmpty(ExportableColumns))
            {
                // With no ExportableColumns, every schema column is exported in schema order,
                // typed as string and with no format.
                columns = dataListColumnDefinitions
                    .Select(c => new GridColumn
                    {
                        Field = c.Name,
                        HeaderText = c.DisplayName,
                        Width = string.Empty,
                        Type = ColumnType.String,
                        // Exporting a hidden field is not allowed
                        Visible = true,
                    })
                    .ToList();
            }
            else
            {
                // Columns are exported in the order listed here, and a name listed twice is added
                // twice. An empty entry, such as the one produced by a trailing semicolon, matches
                // no declared column and only produces a warning.
                var allowedColumnNames = ExportableColumns.Split(';');

                // Display name, datatype and format come from the declared DataColumns; the
                // DataList schema is only used to detect calculated columns.
                var declaredColumnsByName = DataColumns
                    .ToDictionary(x => x.Name);
                // This check ignores case, but the DataColumns lookup below uses the dictionary's
                // default comparer and matches case exactly. DataColumns names must also be
                // unique, or ToDictionary throws.
                var dataListColumnNames = new HashSet<string>(
                    dataListColumnDefinitions.Select(c => c.Name), StringComparer.OrdinalIgnoreCase);

                foreach (var columnName in allowedColumnNames)
                {
                    // An undeclared name gets no column, so it drops out of the exported header
                    // and rows.
                    if (!declaredColumnsByName.TryGetValue(columnName, out var declaredColumn))
                    {
                        // Not declared in DataColumns: the column is skipped from the export.
                        WarnAboutUndeclaredExportColumn(columnName);
                        continue;
                    }

                    // Declared but absent from the DataList schema: a DataTransformer-populated
                    // column whose values never reach the export.
                    if (!dataListColumnNames.Contains(columnName))
                    {
                        // The column is still added after the warning, so the export keeps its
                        // header but its cells stay empty.
                        WarnAboutCalculatedColumnNeverReachingExport(columnName);
                    }

                    // Both DateTime and LocalDate columns are exported as Date, so they carry the
                    // declared column's Format.
                    var isDateLike = declaredColumn.Type.IsDateTime() || declaredColumn.Type.IsLocalDate();
                    columns.Add(new GridColumn
                    {
                        Field = declaredColumn.Name,
                        HeaderText = declaredColumn.DisplayName,
                        Width = string.Empty,
                        // Match the OnDemand grid's rendering format.
                        Type = isDateLike ? ColumnType.Date : ColumnType.String,
                        // Borrow the declared column's format only when the type is date-like.
                        Format = isDateLike
                            ? declaredColumn.Format
                            : null,
                    });
                }
            }

            // Rows come from the adapter's own query and not from the grid's rendered rows. This
            // is why values filled in only for display are not exported.
            var dataSource = await CustomDataGridAdapter.GetFullDataRows(dataSourceSkipRowsCount, dataSourceTakeRowsCount);

            // CurrentPage together with an explicit DataSource limits the export to the rows
            // fetched above. Template columns are included and hidden ones are not.
            var excelExportProperties = new ExcelExportProperties
            {
                ExportType = ExportType.CurrentPage,
                FileName = FriendlyDataListName + exportedFileExtension,
                IncludeHiddenColumn = false,
                IncludeTemplateColumn = true,
                Columns = columns,
                DataSource = dataSource,
                IncludeHeaderRow = includeHeaderRow
            };

            return excelExportProperties;
        }

        /// <summary>
        /// Logs a developer-facing warning when the caller's <see cref="ExportableColumns"/> names
        /// a column that is not declared in <see cref="DataColumns"/>.
        ///
        /// Dedupe rule: deduped per (DataList, Column) within this component instance, which
        /// prevents repeat log entries on each export click within the same instance.
        /// </summary>
        internal void WarnAboutUndeclaredExportColumn(string columnName)
        {
            // With no logger nothing is recorded either, so the same column can still be logged
            // later by a call that has a logger.
            if (ErrorLogger is null) return;

            // The key joins DataList and column name, so the same column name in two DataLists is
            // logged once for each.
            var key = DataListName + "|" + columnName;
            // HashSet.Add returns false for a key it already holds, which stops the second and
            // later warnings.
            if (!_loggedUndeclaredExportColumns.Add(key)) return;

            ErrorLogger.AddWarningToErrorLog(
                $"ExportableColumns names column '{columnName}' but it is not declared in DataColumns, " +
                $"so it will be skipped from the export. " +
                $"DataList='{DataListName}', DataStore='{DataStoreName}'.");
        }

        /// <summary>
        /// Logs a developer-facing warning when the caller's <see cref="ExportableColumns"/> names
        /// a column that is declared in <see cref="DataColumns"/> (so the UI grid renders it) but
        /// is not part of the resolved DataList schema - i.e. it is a calculated, DataTransformer-
        /// populated column. Such columns never round-trip through the DataList query the export
        /// uses, so they export blank.
        ///
        /// Dedupe rule: deduped per (DataList, Column) using a separate set from
        /// <see cref="_loggedUndeclaredExportColumns"/>.
        /// </summary>
        internal void WarnAboutCalculatedColumnNeverReachingExport(string columnName)
        {
            // This uses the same logger and key rules as the undeclared-column warning, but writes
            // to its own set, so one column can trigger both warnings.
            if (ErrorLogger is null) return;

            var key = DataListName + "|" + columnName;
            if (!_loggedCalculatedExportColumns.Add(key)) return;

            ErrorLogger.AddWarningToErrorLog(
                $"ExportableColumns names column '{columnName}', a calculated column written by " +
                $"DataTransformer that is not part of the DataList's own schema. The export " +
                $"re-queries the DataList directly and never runs DataTransformer, so this column " +
                $"will always export blank. " +
                $"DataList='{DataListName}', DataStore='{DataStoreName}'.");
        }

        /// <summary>
        /// Runs the batched CSV export with progress reporting. Each batch is written to its own
        /// numbered file, and the files are then merged into export-result.csv, which the browser
        /// downloads.
        /// </summary>
        private async Task ExportToCSV()
        {
            // Returns without any UI change unless the adapter, the grid and the progress-info
            // holder are all present.
            if (CustomDataGridAdapter is null || TheGrid is null || _csvGenerationProcessInfo is null) return;

            // StateHasChanged after each progress change lets the indicator render between the
            // awaited steps.
            _csvGenerationProcessInfo.NotifyAboutCSVGenerationProcess();
            StateHasChanged();

            var componentHelpersJsModule = new ComponentHelpersJsModule(JSRuntime);
            await componentHelpersJsModule.LoadJsModule();

            string[] allCsv = [];
            string? tempFolder = null;
            try
            {
                // A new GUID folder for each export keeps concurrent exports from writing over
                // each other's batch files.
                var exportProcessName = $"process{Guid.NewGuid()}";
                // The folder sits under the web root so the browser can download the result by a
                // relative URL.
                tempFolder = Path.Combine(WebHostEnvironment.WebRootPath, "grid-export", exportProcessName);

                if (!Directory.Exists(tempFolder)) Directory.CreateDirectory(tempFolder);
                _exportFolders.Add(tempFolder);

                // The count uses the adapter's most recent filter, so the export covers the rows
                // currently filtered.
                var totalRowsCount = await CustomDataGridAdapter.GetTodalRowsCountForLatestUsedFilter();
                _csvGenerationProcessInfo.ShowTotalRecordsCount(totalRowsCount);
                StateHasChanged();

                // Worked example: 2,500 rows with a batch size of 1,000 gives Ceiling(2.5) = 3
                // batches, which skip 0, 1,000 and 2,000 rows. With 0 rows there are no batches,
                // and the merged file is written empty.
                int totalBatches = (int)Math.Ceiling((decimal)totalRowsCount / (decimal)ExportFileProcessBatchRowsCount);

                for (int i = 0; i < totalBatches; i++)
                {
                    // Progress is reported as the number of rows already done before this batch
                    // starts.
                    _csvGenerationProcessInfo.UpdateProgress(i * ExportFileProcessBatchRowsCount);
                    StateHasChanged();

                    // Only the first batch includes the header row, so the merged file has a
                    // single header line.
                    var excelExportProperties = await BuildExcelExportProperties(".csv",
                        dataSourceSkipRowsCount: i * ExportFileProcessBatchRowsCount,
                        dataSourceTakeRowsCount: ExportFileProcessBatchRowsCount,
                        includeHeaderRow: i == 0);

                    // https://help.syncfusion.com/cr/blazor/Syncfusion.Blazor.Grids.GridExportBase-1.html#Syncfusion_Blazor_Grids_GridExportBase_1_ExportToCsvAsync__1_System_Boolean_Syncfusion_Blazor_Grids_CsvExportProperties_
                    using var streamDoc = await TheGrid.ExportToCsvAsync(true, excelExportProperties);

                    // Zero-padding to 10 digits makes the ordinal sort below follow batch order.
                    // For example, "0000000002.csv" sorts before "0000000010.csv", whereas
                    // "10.csv" would sort before "2.csv".
                    var path = Path.Combine(tempFolder, $"{i.ToString().PadLeft(10, '0')}.csv");
                    await File.WriteAllBytesAsync(path, streamDoc.ToArray());
                }

                // The file list is taken before export-result.csv is written, so the merge reads
                // batch files only. This same list is what the finally block deletes.
                allCsv = Directory.EnumerateFiles(tempFolder, "*.csv", SearchOption.TopDirectoryOnly)
                    .OrderBy(f => f, StringComparer.Ordinal)
                    .ToArray();
                // Lines are concatenated in file order. Because only batch 0 has a header, the
                // result is one header followed by all rows.
                var allLinesFromEachCsvFile = allCsv.SelectMany(File.ReadLines).ToArray();
                await File.WriteAllLinesAsync(Path.Combine(tempFolder, "export-result.csv"), allLinesFromEachCsvFile);

                // The download is offered as "data.csv", whatever the DataList is called.
                await componentHelpersJsModule.TriggerFileDownload("data.csv", $"/grid-export/{exportProcessName}/export-result.csv");
                _csvGenerationProcessInfo.HideCSVGenerationProcessInfo();
                StateHasChanged();
            }
            catch (Exception exception)
            {
                // The progress indicator is not hidden on this path; only the success path calls
                // HideCSVGenerationProcessInfo.
                await HandleExceptionAsync(exception, "Failed to export grid data");
            }
            finally
            {
                // Cleanup removes the batch files only. The GUID folder stays in place and keeps
                // export-result.csv after a successful run.
                try
                {
                    // Batch files written before a failure are listed here.
                    if (allCsv.Length == 0 && tempFolder is not null && Directory.Exists(tempFolder))
                        allCsv = Directory.GetFiles(tempFolder, "*.csv", SearchOption.TopDirectoryOnly);

                    // Any error while deleting is swallowed, so cleanup never hides the outcome of
                    // the export.
                    foreach (var filePath in allCsv)
                    {
                        File.Delete(filePath);
                    }
                }
                catch (Exception) { /* ignored */ }

                try
                {
                    // Disposal runs even after a failed export, because the module was loaded
                    // before the try block.
                    if (componentHelpersJsModule is not null)
                        await componentHelpersJsModule.DisposeAsync();
                }
                catch (JSDisconnectedException)
                {
                    // The circuit disconnected before the module disposal,
                    // which is expected during navigation.
                }
            }
        }
        /// <summary>
        /// Only the exact, case-sensitive text "YES" confirms. Any other value, including "yes" or
        /// an empty input, leaves deletion unconfirmed.
        /// </summary>
        private void HandleDeleteConfirmPrompt(ChangeEventArgs changedEventArgs)
        {
            // A null Value makes the comparison false, so deletion stays unconfirmed.
            _isDeleteAllConfirmed = ((string)changedEventArgs.Value) == "YES";
        }

        /// <summary>
        /// Removes every row matching the current filter, but only after the typed confirmation.
        /// When it is not confirmed, nothing happens and the dialog stays open.
        /// </summary>
        private async Task DeleteAllConfirmed()
        {
            try
            {
                // This early return is inside the try, so a missing adapter leaves silently
                // without an error message.
                if (CustomDataGridAdapter is null) return;

                if (_isDeleteAllConfirmed)
                {
                    // Removal goes through the adapter first; the grid is refreshed afterwards so
                    // the removed rows disappear from view.
                    await CustomDataGridAdapter.RemoveFilteredRowsAsync();

                    if (TheGrid is null)
                    {
                        ErrorLogger.AddToErrorLog(new Exception("DeleteAllConfirmed() called but _grid is null. Proceeding anyway.."));
                    }
                    else
                    {
                        await Refresh();
                    }
                    // The dialog is hidden only after a removal attempt that did not throw. On an
                    // exception the catch reports it and the dialog stays open.
                    if (DeleteAllConfirmationDialog is not null)
                        await DeleteAllConfirmationDialog.HideAsync();
                }
            }
            catch (Exception exception)
            {
                await HandleExceptionAsync(exception, "Error: all the data could not be deleted.");
            }
        }

        /// <summary>
        /// Deletes the selected rows by their _id Guid values, after giving RecordsBeforeDeleted
        /// listeners a chance to cancel.
        /// </summary>
        private async Task DeleteSelectedConfirmed()
        {
            try
            {
                // An empty selection throws here and is reported through the catch below with the
                // generic message.
                if (SelectedRecords is null || SelectedRecords.Count <= 0)
                {
                    throw new Exception("No records selected");
                }

                // Missing columns or adapter ends the call without any message, unlike the
                // empty-selection case.
                if (DataColumns is null || CustomDataGridAdapter is null) return;

                // The id column must be declared in DataColumns; it is not enough for it to be
                // present in the row data.
                var columnValueForDelete = DataColumns.Any(x => x.Name == "_id");
                if (columnValueForDelete)
                {
                    // A row whose _id is missing or not a Guid contributes Guid.Empty, because
                    // GetValueOrDefault on a nullable Guid returns its default.
                    var ids = SelectedRecords
                        .Select(x => (IDictionary<string, object>)x)
                        .Select(x => x.GetSafeGuidValue("_id").GetValueOrDefault())
                        .ToArray();

                    // Listeners receive the same ids array that is passed to the adapter and can
                    // set Cancelled to skip the removal.
                    var args = new RecordsBeforeDeleteEventArgs(ids);

                    if (RecordsBeforeDeleted.HasDelegate)
                    {
                        await RecordsBeforeDeleted.InvokeAsync(args);
                    }
                    // When cancelled, nothing is removed or refreshed, but the dialog below is
                    // still hidden.
                    if (!args.Cancelled)
                    {
                        await CustomDataGridAdapter.RemoveSelectedRowsAsync(ids);

                        if (TheGrid is null)
                        {
                            ErrorLogger.AddToErrorLog(new Exception("DeleteAllConfirmed() called but _grid is null. Proceeding anyway.."));
                        }
                        else
                        {
                            await Refresh();
                        }
                    }

                    if (DeleteSelectedConfirmationDialog is not null)
                        await DeleteSelectedConfirmationDialog.HideAsync();
                    // Returning here skips the missing-_id error reported below.
                    return;
                }

                // This line runs only when DataColumns has no "_id" entry.
                await HandleExceptionAsync(new Exception("There was no _id column, could not delete records."), "Error: could not delete the data you requested because there is no ID column.", "Please check an _id column exists in the data source");
            }
            catch (Exception exception)
            {
                await HandleExceptionAsync(exception, "Error: could not delete the data you requested");
            }
        }

        /// <summary>
        /// Row-bound handler that tags each rendered row with command-state classes for both the
        /// main and the first-column command lists.
        /// </summary>
        private async void OnRowDataBound(RowDataBoundEventArgs<ExpandoObject> args)
        {
            var rowData = args.Data;
            if (rowData is null) return;
            try
            {
                // Both lists are applied to the same row element. Their class names come from each
                // command's ID token, so they do not collide unless two commands share an ID.
                await ApplyCustomCommandPerRowState(GridCustomCommandSpecifications, rowData, args.Row);
                await ApplyCustomCommandPerRowState(FirstColumnGridCustomCommandSpecifications, rowData, args.Row);
            }
            catch (Exception exception)
            {
                // Errors from consumer predicates are logged instead of rethrown, so one failing
                // row does not break grid rendering.
                ErrorLogger.AddToErrorLog(exception);
            }
        }

        /// <summary>
        /// Colours a cell when its value matches a colour spec's regex. Every spec for that column
        /// is checked, so several can apply to one cell.
        /// </summary>
        private void CustomizeCell(QueryCellInfoEventArgs<ExpandoObject> args)
        {
            if (GridCellColorSpecifications?.Any() is true)
            {
                foreach (var colorSpec in GridCellColorSpecifications)
                {
                    if (args.Column.Field == colorSpec.ColumnName)
                    {
                        // The row object is read as a dictionary so the column value can be looked
                        // up by the spec's column name.
                        IDictionary<string, object> customAttribute = args.Data;
                        var value = Convert.ToString(customAttribute[colorSpec.ColumnName]);

                        // IsMatch finds a match anywhere in the value unless the pattern is
                        // anchored, so "A" matches both "A" and "BAD".
                        if (Regex.IsMatch(value, colorSpec.MatchPattern))
                        {
                            // A CssClass takes precedence; BackgroundColor is used only when no
                            // class is given.
                            if (!string.IsNullOrWhiteSpace(colorSpec.CssClass))
                                args.Cell.AddClass(new string[] { colorSpec.CssClass });
                            else
                                args.Cell.AddStyle(new string[] { $"background-color: {colorSpec.BackgroundColor}" });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stable per-command CSS class token derived from the command ID. Keeps class names
        /// well within the CSS identifier rules regardless of what characters the consumer
        /// uses in their <see cref="GridCustomCommandSpecification{TDataListIdentifierType}.ID"/> values.
        /// </summary>
        private static string HashCommandId(string id)
        {
            // A null or empty ID maps to the fixed token "hunknown", so all such commands share
            // one class.
            if (string.IsNullOrEmpty(id)) return "hunknown";
            // This is the 32-bit FNV-1a offset basis. XOR-ing each character and then multiplying
            // by the FNV prime spreads the bits of the ID.
            uint hash = 2166136261;
            foreach (var ch in id)
            {
                // The uint multiplication wraps around on overflow (C# arithmetic is unchecked by
                // default), which the hash relies on.
                hash = (hash ^ ch) * 16777619;
            }
            // The result is "h" followed by 8 uppercase hex digits. The leading letter keeps the
            // class name from starting with a digit.
            return $"h{hash:X8}";
        }

        /// <summary>
        /// Emits the CSS class attribute for a custom command button.
        /// </summary>
        private static string GetCommandButtonCssClass(string id)
        {
            // The button class uses the same token as the row-state classes, which lets the
            // generated CSS select this button inside a tagged row.
            return "b3-cmd-" + HashCommandId(id);
        }

        /// <summary>
        /// For each row, walks <paramref name="commandSpecifications"/> and applies the
        /// row-state CSS class on <paramref name="row"/> when the per-row predicate says the
        /// command is hidden or disabled. The scoped stylesheet flips the matching command
        /// button's <c>display</c> / <c>pointer-events</c> on those classes.
        /// </summary>
        private static async Task ApplyCustomCommandPerRowState(
            GridCustomCommandSpecification<TDataListIdentifierType>[] commandSpecifications,
            IDictionary<string, object> rowData,
            object row)
        {
            // A null or empty array leaves the row unchanged.
            if (commandSpecifications is null || !commandSpecifications.Any()) return;

            foreach (var spec in commandSpecifications)
            {
                // A hidden command is never checked for enabled state, so a row gets at most one
                // of the two classes for each command.
                var visibleClass = "b3-cmd-hidden-" + HashCommandId(spec.ID);
                // A null predicate counts as visible, so only commands with IsVisibleForRow can be
                // hidden.
                var isVisible = spec.IsVisibleForRow is null || await spec.IsVisibleForRow(rowData);
                if (!isVisible)
                {
                    ((dynamic)row).AddClass(new string[] { visibleClass });
                }
                else
                {
                    // The enabled predicate runs only for visible commands, which avoids a second
                    // consumer call for hidden ones.
                    var enabledClass = "b3-cmd-disabled-" + HashCommandId(spec.ID);
                    // As with visibility, a null IsEnabledForRow counts as enabled.
                    var isEnabled = spec.IsEnabledForRow is null || await spec.IsEnabledForRow(rowData);
                    if (!isEnabled)
                    {
                        ((dynamic)row).AddClass(new string[] { enabledClass });
                    }
                }
            }
        }

        /// <summary>
        /// Returns <c>true</c> when the spec's per-row predicates currently say the command is
        /// both visible and enabled for <paramref name="rowData"/>. Treats a <c>null</c> predicate
        /// as "pass through".
        /// </summary>
        private static async Task<bool> IsCommandEnabledForRow(
            GridCustomCommandSpecification<TDataListIdentifierType> commandSpecification,
            IDictionary<string, object> rowData)
        {
            // Visibility is checked first and short-circuits, the same order
            // ApplyCustomCommandPerRowState uses, so both agree on a row.
            var visible = commandSpecification.IsVisibleForRow is null
                || await commandSpecification.IsVisibleForRow(rowData);
            if (!visible) return false;

            // The enabled predicate runs only once the command is known to be visible.
            var enabled = commandSpecification.IsEnabledForRow is null
                || await commandSpecification.IsEnabledForRow(rowData);
            return enabled;
        }

        /// <summary>
        /// Builds the scoped CSS that pairs the row-state classes applied by
        /// <see cref="ApplyCustomCommandPerRowState"/> with the per-command button-class rules.
        /// Emits a hide rule for any command using <c>IsVisibleForRow</c> and a disable-
        /// via-pointer-events rule for any command using <c>IsEnabledForRow</c>. Specs that
        /// use neither produce no rule.
        /// </summary>
        private string GetCommandRowStateCss()
        {
            // A rule is added only for each predicate that is set, so a command without predicates
            // gets none and its buttons keep their default style.
            var rules = new System.Collections.Generic.List<string>();

            // OrEmpty lets a null list add no rules.
            foreach (var spec in GridCustomCommandSpecifications.OrEmpty())
            {
                var token = HashCommandId(spec.ID);
                if (spec.IsVisibleForRow is not null)
                {
                    // The descendant selector hides the button only inside rows tagged as hidden,
                    // so other rows keep the button.
                    rules.Add($"tr.b3-cmd-hidden-{token} button.b3-cmd-{token} {{ display: none !important; }}");
                }
                if (spec.IsEnabledForRow is not null)
                {
                    // Disabled buttons stay visible at half opacity, but pointer-events none stops
                    // clicks on them.
                    rules.Add(
                        $"tr.b3-cmd-disabled-{token} button.b3-cmd-{token} " +
                        $"{{ pointer-events: none !important; opacity: 0.5 !important; }}");
                }
            }

            // First-column commands get the same rules. An ID used in both lists produces
            // duplicate rules, which are harmless.
            foreach (var spec in FirstColumnGridCustomCommandSpecifications.OrEmpty())
            {
                var token = HashCommandId(spec.ID);
                if (spec.IsVisibleForRow is not null)
                {
                    rules.Add($"tr.b3-cmd-hidden-{token} button.b3-cmd-{token} {{ display: none !important; }}");
                }
                if (spec.IsEnabledForRow is not null)
                {
                    rules.Add(
                        $"tr.b3-cmd-disabled-{token} button.b3-cmd-{token} " +
                        $"{{ pointer-events: none !important; opacity: 0.5 !important; }}");
                }
            }

            // With no predicates at all, the result is an empty string.
            return string.Join("\n", rules);
        }

        /// <summary>
        /// Closes the delete-all dialog without removing anything.
        /// </summary>
        private void CancelDeleteAll()
        {
            DeleteAllConfirmationDialog?.HideAsync();
        }

        private void CancelDeleteSelected()
        {
            DeleteSelectedConfirmationDialog?.HideAsync();
        }

        /// <summary>
        /// Re-enables deletion whenever the dialog closes.
        /// </summary>
        private void DialogClosed()
        {
            CanDelete = true;
        }

        /// <summary>
        /// Clears the typed confirmation so the next time the dialog opens the box starts blank.
        /// </summary>
        private void DeleteAllDialogClosed()
        {
            _deleteConfirmationPromptValue = "";
        }

        /// <summary>
        /// Deletes the grid's current record through the grid itself after the row confirmation.
        /// The dialog is hidden whether or not the grid exists.
        /// </summary>
        private async Task DeleteConfirmed()
        {
            if (TheGrid is null)
            {
                ErrorLogger.AddToErrorLog(new Exception("DeleteConfirmed() called but _grid is null"));
                await DeleteRowConfirmationDialog.HideAsync();
                return;
            }
            // Hiding before DeleteRecordAsync closes the prompt before the grid's own delete flow
            // runs.
            await DeleteRowConfirmationDialog.HideAsync();
            await TheGrid.DeleteRecordAsync();
        }

        private void CancelDelete()
        {
            DeleteRowConfirmationDialog?.HideAsync();
        }

        protected void CloseSideBar()
        {
            ShowRecordSidebar = false;
        }

        /// <summary>
        /// Hides the file-manager dialog and clears the flag that shows it.
        /// </summary>
        private void CloseDataRecordFileManagerDialog()
        {
            ManageRecordFilesDialog?.HideAsync();
            ShowManageRecordFilesDialog = false;
        }

        /// <summary>
        /// Returns the toolbar items, or null when the toolbar is disabled or no edit-mode buttons
        /// are set. The list is cached and rebuilt only when one of its inputs changes.
        /// </summary>
        internal List<object> GetToolbarItems()
        {
            try
            {
                if (!EnableToolBar || EditModeButtonsOrDefault is null) return null;

                // The signature lists every input BuildToolbarItems reads, such as
                // "grid1|False|Add,Delete|True|False|True". Any change there forces a rebuild.
                var signature = $"{ComponentID}|{ReadOnly}|{string.Join(",", EditModeButtonsOrDefault)}|{AllowExport}|{AllowPrint}|{ShowColumnChooser}";
                if (_toolbarItems is null || signature != _toolbarItemsSignature)
                {
                    _toolbarItems = BuildToolbarItems();
                    _toolbarItemsSignature = signature;
                }

                // An unchanged signature returns the same list instance, so repeated renders get
                // an identical toolbar object.
                return _toolbarItems;
            }
            catch (Exception exception)
            {
                // The exception handler is waited on synchronously, and the caller then gets null
                // just as if there were no toolbar.
                HandleExceptionAsync(exception, "Could not get toolbar items.").Wait();
                return null;
            }
        }

        /// <summary>
        /// Items appear in this order: Add and Delete (only when not ReadOnly and listed in
        /// EditModeButtonsOrDefault), CSV Export, Print, Search, then ColumnChooser.
        /// </summary>
        private List<object> BuildToolbarItems()
        {
            var items = new List<object>();

            if (!ReadOnly)
            {
                if (EditModeButtonsOrDefault.Contains(GridEditModeButton.Add))
                {
                    // Each Id is prefixed with ComponentID, so several grids on one page get
                    // distinct button IDs.
                    items.Add(new ItemModel
                    {
                        Id = ComponentID + "_btn_add",
                        Text = "Add",
                        PrefixIcon = "e-add e-icons e-btn-icon e-icon-left",
                        CssClass = GetCssClass("__btn-add"),
                        Align = ItemAlign.Left,
                    });
                }

                if (EditModeButtonsOrDefault.Contains(GridEditModeButton.Delete))
                {
                    // The Delete button targets all rows matching the filter, not only the
                    // selected ones, as its tooltip states.
                    items.Add(new ItemModel
                    {
                        Id = ComponentID + "_btn_delete",
                        PrefixIcon = "e-delete e-icons e-btn-icon e-icon-left",
                        Text = "Delete",
                        TooltipText = "Delete filtered rows",
                        CssClass = GetCssClass("__btn-delete-all"),
                        Align = ItemAlign.Left
                    });
                }
            }

            if (AllowExport)
            {
                items.Add(new ItemModel
                {
                    Id = ComponentID + "_btn_csv_export",
                    PrefixIcon = "e-csvexport e-icons e-btn-icon e-icon-left",
                    Text = "CSV Export",
                    CssClass = GetCssClass("__btn-export-csv"),
                    Align = ItemAlign.Left
                });
            }

            if (AllowPrint)
            {
                items.Add(new ItemModel
                {
                    Id = ComponentID + "_btn_print",
                    PrefixIcon = "e-print e-icons e-btn-icon e-icon-left",
                    Text = "Print",
                    CssClass = GetCssClass("__btn-print"),
                    Align = ItemAlign.Left
                });
            }

            // Search and ColumnChooser are passed as plain strings, which Syncfusion treats as its
            // built-in toolbar items.
            items.Add("Search");

            if (ShowColumnChooser)
            {
                items.Add("ColumnChooser");
            }

            return items;
        }

        /// <summary>
        /// Adds a BEM-style suffix to the grid's main class; for example, if _mainCssClass were
        /// "grid", "__btn-add" would give "grid__btn-add".
        /// </summary>
        private string GetCssClass(string subCssClass)
        {
            return _mainCssClass + subCssClass;
        }

        /// <summary>
        /// Builds the dialog title. With no _id key, or an empty _id, it is "Add X"; otherwise it
        /// is "Edit X: " followed by the record's FriendlyID.
        /// </summary>
        private string GetEditOneTitle(ExpandoObject context)
        {
            var id = context.OrEmpty().Any(x => x.Key == "_id") ? context.GetSafeStringValue("_id") : null;

            if (id.IsNullOrEmpty())
            {
                return $"Add {FriendlyDataListName}";
            }
            // FriendlyID is read only for edits, so new records need no such field.
            var friendlyId = context.GetSafeStringValue("FriendlyID");
            return $"Edit {FriendlyDataListName}: {friendlyId}";
        }
    }
}
