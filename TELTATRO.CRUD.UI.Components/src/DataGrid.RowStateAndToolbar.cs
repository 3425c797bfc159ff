/*
 * Applies row and cell styling, per-row command state, delete confirmation, toolbar building and
 * column loading for a Blazor grid whose rows are dynamic dictionaries. As each row binds, the row
 * specification, per-command labels and per-command hidden or disabled classes are written onto
 * the row element. GetCommandRowStateCss emits CSS rules that turn those row classes into hidden
 * or dimmed buttons. The two sides line up only because both build their class names from
 * HashCommandId. LoadColumns fetches column definitions, adds calculated columns and drops those
 * the user's roles may not view, then hands the rest to the column loader. Row-function failures
 * share one flag, so each component logs only the first.
 */
using System.Collections;
using System.Dynamic;
using System.Security.Claims;
using System.Text.RegularExpressions;
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.Core.Extensions;
using TELTATRO.CRUD.UI.Components.Helpers;
using TELTATRO.CRUD.UI.Components.Model;
using TELTATRO.Data.Core.Dictionaries;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Navigations;
using TELTATRO.CRUD.UI.Components.Messaging;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.Logging;
using TELTATRO.Common.OtherExtensions;
using Microsoft.AspNetCore.Components;

namespace TELTATRO.CRUD.UI.Components
{
    public partial class DataGrid<TDataListIdentifierType>
    {
        /// <summary>
        /// Runs once per bound row and leaves rows whose data is not a string-keyed dictionary
        /// untouched. The label and state steps run once for the GridCustomCommandSpecifications
        /// list and once for the FirstColumnGridCustomCommandSpecifications list, and each state
        /// step is awaited before the next begins.
        /// </summary>
        private async void OnRowDataBound(RowDataBoundEventArgs<ExpandoObject> args)
        {
            var rowData = args.Data as IDictionary<string, object>;
            if (rowData != null)
            {
                // Row specification failures go to the same callback as label failures, so
                // together they produce at most one log entry per component.
                GridRowSpecification.ApplyTo(GridRowSpecification, rowData, args.Row, ReportRowFunctionFailure);
                ApplyCommandRowLabels(GridCustomCommandSpecifications, rowData, args.Row, ReportRowFunctionFailure);
                ApplyCommandRowLabels(FirstColumnGridCustomCommandSpecifications, rowData, args.Row, ReportRowFunctionFailure);
                // A failing visibility or enabled function goes to the same callback, and the row
                // is drawn without the state classes still to come.
                try
                {
                    await ApplyCustomCommandPerRowState(GridCustomCommandSpecifications, rowData, args.Row);
                    await ApplyCustomCommandPerRowState(FirstColumnGridCustomCommandSpecifications, rowData, args.Row);
                }
                catch (Exception ex)
                {
                    ReportRowFunctionFailure(ex);
                }
            }
        }

        /// <summary>
        /// Every colour specification whose ColumnName equals the cell's field is tested, so
        /// several specifications on one column can all add classes or styles to the same cell.
        /// </summary>
        private void CustomizeCell(QueryCellInfoEventArgs<ExpandoObject> args)
        {
            if (GridCellColorSpecifications?.Any() == true)
            {
                foreach (var gridCellColorSpecification in GridCellColorSpecifications)
                {
                    if (args.Column.Field == gridCellColorSpecification.ColumnName)
                    {
                        var dictionary = args.Data as IDictionary<string, object>;
                        // The value is turned into text before matching, and IsMatch finds the
                        // pattern anywhere unless it is anchored. For example, the value 42
                        // becomes "42", which matches the pattern "4" but not "^4$".
                        bool isMatch = Regex.IsMatch(Convert.ToString(dictionary[gridCellColorSpecification.ColumnName]), gridCellColorSpecification.MatchPattern);
                        if (isMatch == true)
                        {
                            // A CssClass takes precedence, and BackgroundColor is used only when
                            // no class is given. The colour is inserted into the style text as it
                            // stands.
                            if (string.IsNullOrWhiteSpace(gridCellColorSpecification.CssClass) == false)
                            {
                                args.Cell.AddClass(new string[] { gridCellColorSpecification.CssClass });
                            }
                            else
                            {
                                args.Cell.AddStyle(new string[] { $"background-color: {gridCellColorSpecification.BackgroundColor}" });
                            }
                        }
                    }
                }
            }
        }

        // Returns a deterministic identifier ("h" and eight hex digits) for a custom command ID.
        // Uses FNV-1a hashing instead of string.GetHashCode() because .NET randomises the string
        // hash code per process startup — the same ID would stamp a different class name on the
        // same row after every restart.
        // The hash is also case-sensitive, so "edit" and "Edit" produce different identifiers.
        private static string HashCommandId(string id)
        {
            // Null and empty IDs all map to one fixed name, so such commands share one set of
            // classes and one label attribute.
            if (string.IsNullOrEmpty(id))
            {
                return "hunknown";
            }
            uint hash = 2166136261u;
            // Each UTF-16 char is XORed in and then multiplied. The uint product wraps modulo 2^32
            // in the default unchecked context.
            foreach (char c in id)
            {
                hash ^= c;
                hash *= 16777619u;
            }
            // X8 pads to eight uppercase hex digits, so a hash of 255 would give "h000000FF". The
            // result holds only letters and digits, so it fits into CSS class and attribute names.
            return $"h{hash:X8}";
        }

        /// <summary>
        /// The CSS rules from GetCommandRowStateCss select buttons by this class, so a command's
        /// button must carry the class built from the same ID.
        /// </summary>
        private static string GetCommandButtonCssClass(string id)
        {
            return "b3-cmd-" + HashCommandId(id);
        }

        /// <summary>
        /// Each command gets its own attribute name, so the labels of several commands can sit on
        /// the same row element.
        /// </summary>
        private static string GetCommandRowLabelAttribute(string id)
        {
            return "data-b3-cmd-label-" + HashCommandId(id);
        }

        // Stamps each command's accessible label for the row onto the row as a command-specific
        // attribute. A failing label function is handed to onFailure and the remaining commands
        // and rows are still drawn.
        private static void ApplyCommandRowLabels(GridCustomCommandSpecification<TDataListIdentifierType>[] commandSpecifications,
                                                  IDictionary<string, object> rowData,
                                                  CellDOM row,
                                                  Action<Exception> onFailure)
        {
            foreach (var spec in commandSpecifications.OrEmpty())
            {
                if (spec.AccessibleLabelForRow == null)
                {
                    continue;
                }
                try
                {
                    string? computedLabel = spec.AccessibleLabelForRow(rowData);
                    // A blank label adds no attribute. A label such as "  Edit row 7 " is stored
                    // trimmed as "Edit row 7".
                    if (string.IsNullOrWhiteSpace(computedLabel))
                    {
                        continue;
                    }
                    row.SetAttribute(new Dictionary<string, object>
                    {
                        [GetCommandRowLabelAttribute(spec.ID)] = computedLabel.Trim()
                    });
                }
                catch (Exception ex)
                {
                    // The exception is caught per command, so the loop goes on with the next
                    // command.
                    onFailure(ex);
                }
            }
        }

        /// <summary>
        /// Only the first failure per component instance is logged, and later failures from any row
        /// or function return here silently. The flag is never cleared in this code.
        /// </summary>
        private void ReportRowFunctionFailure(Exception ex)
        {
            if (_rowFunctionFailureLogged)
            {
                return;
            }
            _rowFunctionFailureLogged = true;
            // When ErrorLogger is null, the flag is still set and nothing is recorded.
            ErrorLogger?.AddToErrorLog(ex,
                "The grid's row class, row id, command label or command state function failed; the rows are drawn without it.",
                LogMetaData.None);
        }

        // Bakes command visibility and enabled state into the row DOM before it leaves the server,
        // using one command-specific state class per command. Command specifications are registered
        // once and hold no reference to any particular row, so this is the natural seam for
        // row-aware behaviour.
        private static async Task ApplyCustomCommandPerRowState(GridCustomCommandSpecification<TDataListIdentifierType>[] commandSpecifications,
                                                         IDictionary<string, object> rowData,
                                                         dynamic row)
        {
            if (commandSpecifications == null || !commandSpecifications.Any())
            {
                return;
            }
            foreach (var spec in commandSpecifications)
            {
                // Visibility is checked first, and enabled state only for visible commands, so a
                // row gets at most one of the two classes per command. A missing function counts
                // as true. For example, a specification with only an IsEnabledForRow function that
                // returns false yields just the disabled class.
                bool isVisible = (spec.IsVisibleForRow == null) || await spec.IsVisibleForRow(rowData);
                if (!isVisible)
                {
                    // The row is typed dynamic, so AddClass is resolved at runtime against the
                    // object passed in.
                    row.AddClass(new string[] { "b3-cmd-hidden-" + HashCommandId(spec.ID) });
                }
                else
                {
                    bool isEnabled = (spec.IsEnabledForRow == null) || await spec.IsEnabledForRow(rowData!);
                    if (!isEnabled)
                    {
                        row.AddClass(new string[] { "b3-cmd-disabled-" + HashCommandId(spec.ID) });
                    }
                }
            }
        }

        // Evaluates whether a command is both visible and enabled for the given row data.
        private static async Task<bool> IsCommandEnabledForRow(GridCustomCommandSpecification<TDataListIdentifierType> commandSpecification,
                                                        IDictionary<string, object> rowData)
        {
            // The checks run in the same order as ApplyCustomCommandPerRowState. A false
            // visibility result returns at once, so IsEnabledForRow is not called for a hidden
            // command.
            if (commandSpecification.IsVisibleForRow != null && !await commandSpecification.IsVisibleForRow(rowData))
            {
                return false;
            }
            if (commandSpecification.IsEnabledForRow != null && !await commandSpecification.IsEnabledForRow(rowData))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds rules per command, not per row: each rule acts on a command's button only inside
        /// a row that carries that command's state class. Commands with neither function add
        /// nothing, so when no command depends on the row the result is an empty string. An ID
        /// present in both lists yields the same rule twice.
        /// </summary>
        private string GetCommandRowStateCss()
        {
            var rules = new List<string>();
            foreach (var spec in GridCustomCommandSpecifications.OrEmpty())
            {
                var cmdClass = HashCommandId(spec.ID);
                if (spec.IsVisibleForRow != null)
                {
                    // The doubled braces are escapes in the interpolated string and produce
                    // literal CSS braces. A hashed class hX gives "tr.b3-cmd-hidden-hX
                    // button.b3-cmd-hX { display: none !important; }".
                    rules.Add($"tr.b3-cmd-hidden-{cmdClass} button.b3-cmd-{cmdClass} {{ display: none !important; }}");
                }
                if (spec.IsEnabledForRow != null)
                {
                    // Disabled buttons stay visible at half opacity but ignore pointer events.
                    rules.Add($"tr.b3-cmd-disabled-{cmdClass} button.b3-cmd-{cmdClass} {{ pointer-events: none !important; opacity: 0.5 !important; }}");
                }
            }
            foreach (var spec in FirstColumnGridCustomCommandSpecifications.OrEmpty())
            {
                var cmdClass = HashCommandId(spec.ID);
                if (spec.IsVisibleForRow != null)
                {
                    rules.Add($"tr.b3-cmd-hidden-{cmdClass} button.b3-cmd-{cmdClass} {{ display: none !important; }}");
                }
                if (spec.IsEnabledForRow != null)
                {
                    rules.Add($"tr.b3-cmd-disabled-{cmdClass} button.b3-cmd-{cmdClass} {{ pointer-events: none !important; opacity: 0.5 !important; }}");
                }
            }
            return string.Join("\n", rules);
        }

        private void CancelDeleteAll()
        {
            // HideAsync is started but not awaited, so the handler returns before the dialog has
            // finished closing.
            DeleteAllConfirmationDialog?.HideAsync();
        }

        private void CancelDeleteSelected()
        {
            DeleteSelectedConfirmationDialog?.HideAsync();
        }

        // Resets confirmation state when the dialog is closed, so no subsequent open
        // inherits stale confirmation from the previous one.
        private void DeleteAllDialogClosed()
        {
            _deleteConfirmationPromptValue = "";
            _isDeleteAllConfirmed = false;
        }

        private async Task DeleteConfirmed()
        {
            // With no grid, nothing can be deleted. The failure is logged and the dialog is still
            // closed.
            if (TheGrid == null)
            {
                ErrorLogger.AddToErrorLog(new Exception("DeleteConfirmed() called but _grid is null"), LogMetaData.None);
                await DeleteRowConfirmationDialog.HideAsync();
                return;
            }

            // The dialog is hidden before the delete starts, so it is not left open while
            // DeleteRecordAsync runs.
            await DeleteRowConfirmationDialog.HideAsync();

            // Set only while the delete runs; cleared in finally so a failed delete never
            // leaves a stale confirmation behind.
            _rowDeleteConfirmed = true;
            try
            {
                await TheGrid.DeleteRecordAsync();
            }
            finally
            {
                _rowDeleteConfirmed = false;
            }
        }

        private void CancelDelete()
        {
            DeleteRowConfirmationDialog?.HideAsync();
        }

        #region Sidebar

        protected void CloseSideBar()
        {
            ShowRecordSidebar = false;
        }

        private void CloseDataRecordFileManagerDialog()
        {
            // Hiding the dialog is started without being awaited, and the flag is cleared straight
            // after.
            ManageRecordFilesDialog?.HideAsync();
            ShowManageRecordFilesDialog = false;
        }

        #endregion

        #region Toolbar Buttons

        internal List<object> GetToolbarItems()
        {
            try
            {
                // A null result means no toolbar. It is returned when the toolbar is off or no
                // edit-mode buttons are set.
                if (!EnableToolBar || EditModeButtonsOrDefault == null)
                {
                    return null;
                }
                // The signature holds every input the build function reads, so the cached items
                // are rebuilt whenever one of them changes, including in-place edits of the
                // edit-mode button array.
                var signature = $"{ComponentID}|{ReadOnly}|{string.Join(",", EditModeButtonsOrDefault)}|{AllowExport}|{AllowPrint}|{ShowColumnChooser}";
                // The same list instance is kept between calls until the signature changes. For
                // example, "grid1|False|Add,DeleteAll|True|False|True" becomes
                // "...|True|True|True" when AllowPrint turns on, which forces one rebuild.
                if (_toolbarItems == null || signature != _toolbarItemsSignature)
                {
                    _toolbarItems = BuildToolbarItems();
                    _toolbarItemsSignature = signature;
                }
                return _toolbarItems;
            }
            catch (Exception ex)
            {
                // The failure is reported through OnException, the callback is started without
                // waiting for it, and then null is returned.
                _ = HandleExceptionAsync(ex, "Could not get toolbar items.");
            }
            return null;
        }

        /// <summary>
        /// Items keep a fixed order: Add, Delete, CSV Export and Print, then the grid's built-in
        /// search box and the optional column chooser, which are named by plain strings.
        /// </summary>
        private List<object> BuildToolbarItems()
        {
            var items = new List<object>();

            // Add / Delete-All are the only writing toolbar buttons, so a read-only
            // component leaves them out.
            if (!ReadOnly)
            {
                if (EditModeButtonsOrDefault.Contains(GridEditModeButton.Add))
                {
                    // Item IDs start with ComponentID, so this button in a grid with ID grid1 gets
                    // the ID grid1_btn_add.
                    items.Add(new ItemModel()
                    {
                        Id = $"{ComponentID}_btn_add",
                        Text = "Add",
                        PrefixIcon = "e-add e-icons e-btn-icon e-icon-left",
                        CssClass = GetCssClass("__btn-add"),
                        Align = ItemAlign.Left
                    });
                }
                if (EditModeButtonsOrDefault.Contains(GridEditModeButton.DeleteAll))
                {
                    items.Add(new ItemModel()
                    {
                        Id = $"{ComponentID}_btn_delete",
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
                items.Add(new ItemModel()
                {
                    Id = $"{ComponentID}_btn_csv_export",
                    PrefixIcon = "e-csvexport e-icons e-btn-icon e-icon-left",
                    Text = "CSV Export",
                    CssClass = GetCssClass("__btn-export-csv"),
                    Align = ItemAlign.Left
                });
            }
            if (AllowPrint)
            {
                items.Add(new ItemModel()
                {
                    Id = $"{ComponentID}_btn_print",
                    PrefixIcon = "e-print e-icons e-btn-icon e-icon-left",
                    Text = "Print",
                    CssClass = GetCssClass("__btn-print"),
                    Align = ItemAlign.Left
                });
            }
            // Search is added whenever a toolbar is built, even when it holds no other items.
            items.Add("Search");
            if (ShowColumnChooser)
            {
                items.Add("ColumnChooser");
            }

            return items;
        }

        #endregion

        #region Private Helpers

        private string GetCssClass(string subCssClass)
        {
            // Plain concatenation: a main class "grid" plus "__btn-add" gives "grid__btn-add".
            return _mainCssClass + subCssClass;
        }

        private string GetEditOneTitle(ExpandoObject context)
        {
            // A record with no non-empty _id is treated as new. For a list named Customer, a
            // missing _id gives "Add Customer", while _id "abc" with FriendlyID "C-12" gives "Edit
            // Customer: C-12".
            string? recordId = context.OrEmpty().Any(x => x.Key == "_id") ? context.GetSafeStringValue("_id") : null;
            if (recordId.IsNullOrEmpty())
            {
                return $"Add {FriendlyDataListName}";
            }
            string friendlyID = context.GetSafeStringValue("FriendlyID");
            return $"Edit {FriendlyDataListName}: {friendlyID}";
        }

        protected async Task LoadColumns()
        {
            try
            {
                if (DataListQuery == null)
                {
                    return;
                }
                IColumnDefinition[] colDefsFromDB = await DataListQuery.GetColumnDefinitions(this.DataStoreName, this.DataListName);
                var colDefs = colDefsFromDB.AsEnumerable();
                if (CalculatedColumns.OrEmpty().Any())
                {
                    // Union removes duplicates by the definitions' default equality, not by name.
                    colDefs = colDefs.Union(CalculatedColumns);
                }
                // Only a bool or nullable bool IsArchived column counts. The flag is set before
                // role filtering, so it stays true even when IsArchived is hidden from this user.
                _hasIsArchivedColumn = colDefs.Any(x => x.Name == "IsArchived"
                    && (x.Type == typeof(bool) || x.Type == typeof(bool?)));

                // Column-level security: a column named by a specification with view roles is
                // kept only when the current user is in one of those roles. Columns no
                // specification names are unaffected.
                var columnSecuritySpecifications = GridColumnSecuritySpecifications.OrEmpty().Where(q => q.RolesWithViewRights.OrEmpty().Any());
                if (columnSecuritySpecifications.Any())
                {
                    // The user is looked up only when some specification restricts viewing.
                    var currentUser = await GetCurrentUser();
                    // When two specifications name the same column, only the first counts. A
                    // specification for "Salary" with roles ["HR"] drops Salary for a user outside
                    // HR but keeps "Name", which no specification names. The query is lazy, so it
                    // is evaluated again each time colDefs is enumerated below.
                    colDefs = colDefs
                        .Select(col => new
                        {
                            col,
                            columnSecuritySpecification = columnSecuritySpecifications.FirstOrDefault(q => q.ColumnName == col.Name)
                        })
                        .Where(c => c.columnSecuritySpecification == null
                                    || c.columnSecuritySpecification.RolesWithViewRights.Any(q => currentUser.IsInRole(q)))
                        .Select(c => c.col);
                }

                // The loader receives the role-filtered definitions, so VisibleColumns cannot
                // bring back a column removed by role.
                DataColumns = new DataGridColumnLoader().LoadColumns(colDefs.ToArray(), this.VisibleColumns, this.MaxColumnsToDisplay, this.ExportableColumns);
                // The check also uses the filtered definitions, so a VisibleColumns value naming
                // only role-hidden columns counts as not found and leaves the grid with no
                // columns.
                _visibleColumnsNotFound = !string.IsNullOrWhiteSpace(VisibleColumns) && !HasAnyValidVisibleColumns(colDefs.ToArray(), VisibleColumns);
                if (_visibleColumnsNotFound)
                {
                    // Visible columns specified but none were found - show no columns.
                    DataColumns = new List<GridColumnModel>();
                }
                LogTemplatedDateAndYesNoColumnsOnce();
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex, $"Error: the list of columns could not be loaded", $"Please check connectivity and try again.");
            }
        }

        // Logs once per component which visible date and yes/no columns are drawn by a column
        // template instead of the built-in cell.
        private void LogTemplatedDateAndYesNoColumnsOnce()
        {
            if (_templateNoticeLogged)
            {
                return;
            }
            // Picks visible columns typed as date-time, local date or boolean that have a template
            // specification, matched by name without regard to case.
            string[] templatedColumns = DataColumns.OrEmpty()
                .Where(c => c.Visible
                    && (c.Type.IsDateTime() || c.Type.IsLocalDate() || c.Type.IsBoolean())
                    && GetTemplateSpecificationForColumn(c.Name) != null)
                .Select(c => c.Name)
                .ToArray();
            // The flag is set only when something is logged, so a later LoadColumns can still log
            // the notice once.
            if (templatedColumns.Length == 0)
            {
                return;
            }
            _templateNoticeLogged = true;
            ErrorLogger?.AddToSystemLog(
                $"DataGrid '{ComponentID}' draws a column template instead of the built-in date or yes/no cell "
                + $"for: {string.Join(", ", templatedColumns)}. The template applies the date format, time zone and "
                + "checkbox look itself.", LogMetaData.None);
        }

        private bool HasAnyValidVisibleColumns(IColumnDefinition[] columnDefinitions, string visibleColumnsSpecification)
        {
            // For each spec, the first settings dictionary with a Column entry supplies the name. A
            // spec without one cannot match a named column.
            string[] colSpecs = VisibleColumnParser.SplitByColumnSeparator(visibleColumnsSpecification);
            foreach (string colSpec in colSpecs)
            {
                var columnFieldSettings = VisibleColumnParser.GetColumnSettings(colSpec);
                // Extract the field name from column settings.
                string fieldName = "";
                foreach (var col in columnFieldSettings)
                {
                    if (col.ContainsKey(ColumnsSettingType.Column))
                    {
                        _ = col.TryGetValue(ColumnsSettingType.Column, out fieldName);
                        break;
                    }
                }
                // The comparison is exact and case-sensitive after trimming, so " Name " matches a
                // column Name but "name" does not. The first hit returns true.
                if (columnDefinitions.Any(x => x.Name == fieldName?.Trim()))
                {
                    // The requested column exists.
                    return true;
                }
            }
            return false;
        }

        private string GetColumnHeaderText(GridColumnModel column)
        {
            // Only the FriendlyID column's header can be renamed this way.
            if (column.Name == "FriendlyID" && !string.IsNullOrEmpty(FriendlyIDDisplayNameOverride))
            {
                return FriendlyIDDisplayNameOverride;
            }
            return column.DisplayName;
        }

        private string GetHeaderTooltipText(GridColumnModel column)
        {
            return GetHeaderTooltipText(column.Name, GetColumnHeaderText(column));
        }

        private string GetHeaderTooltipText(string columnName, string defaultTooltipText)
        {
            if (string.IsNullOrWhiteSpace(columnName))
            {
                return defaultTooltipText;
            }
            // An override whose text is null or blank falls back to the default. For example, an
            // entry "Price" with value "" leaves the header text as the tooltip.
            if (HeaderTooltipOverrides != null && HeaderTooltipOverrides.TryGetValue(columnName, out object? overrideValue))
            {
                string overrideText = overrideValue?.ToString();
                if (!string.IsNullOrWhiteSpace(overrideText))
                {
                    return overrideText;
                }
            }
            return defaultTooltipText;
        }

        private async Task<ClaimsPrincipal> GetCurrentUser()
        {
            var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
            return authState.User;
        }

        private GridColumnTemplateSpecification GetTemplateSpecificationForColumn(string columnName)
        {
            // Matching ignores case and takes the first specification, so later specifications for
            // the same column are ignored.
            return GridColumnTemplateSpecifications
                .OrEmpty()
                .FirstOrDefault(q => q.ColumnName.Equals(columnName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The friendly error text and suggested action go into SimpleFriendlyException together
        /// with the original message and exception. Nothing is logged here.
        /// </summary>
        private async Task HandleExceptionAsync(Exception ex, string error = $"Error: the data could not be loaded.", string suggestedAction = "")
        {
            // Reports the failure to the page through OnException.
            await OnException.InvokeAsync(new SimpleFriendlyException(error, suggestedAction, ex.Message, ex));
        }

        protected static string? ResolveChangedBy(IDictionary<string, object?> data)
        {
            // UpdatedBy wins when it holds non-blank text. Otherwise CreatedBy is returned, even
            // if it is blank or missing, so UpdatedBy " " with CreatedBy "u2" gives "u2".
            string? updatedBy = data.GetSafeStringValue("UpdatedBy");
            if (!string.IsNullOrWhiteSpace(updatedBy))
            {
                return updatedBy;
            }
            return data.GetSafeStringValue("CreatedBy");
        }

        protected async Task PublishCRUDNotificationSafely(CRUDOperationNotification notification)
        {
            // Publishing is optional: without a publisher the call does nothing.
            if (MessagePublisher == null)
            {
                return;
            }
            try
            {
                // TypeNameHandling.All makes Newtonsoft.Json write .NET type names into the
                // payload, so the notification's concrete type can be restored on reading.
                await MessagePublisher.EnqueueMessage(notification, Newtonsoft.Json.TypeNameHandling.All);
            }
            catch (Exception ex)
            {
                // Publish failures are logged with the operation, ID and list, and are not
                // rethrown, so the calling CRUD operation is not failed by messaging.
                ErrorLogger.AddToErrorLog(ex, $"Failed to publish CRUD operation notification: {notification.OperationType} {notification.ID} on {notification.DataStoreName}/{notification.DataListName}", LogMetaData.None);
            }
        }

        #endregion
    }
}
