using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.Core.Extensions;
using TELTATRO.CRUD.UI.Components.Events;
using TELTATRO.CRUD.UI.Components.Helpers;
using TELTATRO.CRUD.UI.Components.Messaging;
using TELTATRO.CRUD.UI.Components.Model;
using TELTATRO.Data.Core.Dictionaries;
using TELTATRO.Messaging.Core.ServiceBus;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Newtonsoft.Json;
using Syncfusion.Blazor.Grids;
using TELTATRO.Common.Logging;
using System.Security.Claims;
using TELTATRO.CRUD.UI.Components.ComponentParameters;
using TELTATRO.Common.ErrorHandling.Exceptions;


namespace TELTATRO.CRUD.UI.Components
{
    public partial class DataGrid<TDataListIdentifierType> : ComponentBase, TELTATRO.Common.DynamicComponent.IDynamicComponent, IAsyncDisposable
    {
        protected async Task LoadColumns()
        {
            try
            {
                // Without a query service the columns stay unloaded.
                if (DataListQuery is null)
                {
                    return;
                }

                var columnDefinitions = await DataListQuery.GetColumnDefinitions(DataStoreName, DataListName);

                var databaseColumns = columnDefinitions.AsEnumerable();
                if (CalculatedColumns.OrEmpty().Any())
                {
                    databaseColumns = databaseColumns.Union(CalculatedColumns);
                }

                // Detect whether the underlying data store includes an IsArchived column.
                // Type must be bool (or Nullable<bool>) to avoid false matches
                // against an unrelated string-typed column.
                _hasIsArchivedColumn = databaseColumns.Any(x => x.Name == "IsArchived" && (x.Type == typeof(bool) || x.Type == typeof(bool?)));

                // Column-level security: when a security spec carries one or more view roles, hide
                // the column from the user unless they hold at least one of those roles.
                // A security spec without any view roles is treated as "no restriction on this column".
                var columnSecuritySpecs = GridColumnSecuritySpecifications.OrEmpty()
                    .Where(q => q.RolesWithViewRights.OrEmpty().Any());

                if (columnSecuritySpecs.Any())
                {
                    var currentUser = await GetCurrentUser();

                    databaseColumns = databaseColumns
                        .Select(col => new
                        {
                            col,
                            columnSecuritySpecification = columnSecuritySpecs
                                .FirstOrDefault(q => q.ColumnName == col.Name)
                        })
                        .Where(c => c.columnSecuritySpecification is null
                                    || c.columnSecuritySpecification.RolesWithViewRights
                                        .Any(q => currentUser.IsInRole(q)))
                        .Select(c => c.col);
                }

                DataColumns = new DataGridColumnLoader().LoadColumns(databaseColumns.ToArray(), VisibleColumns, MaxColumnsToDisplay, ExportableColumns);

                _visibleColumnsNotFound = !string.IsNullOrWhiteSpace(VisibleColumns) && !HasAnyValidVisibleColumns(databaseColumns.ToArray(), VisibleColumns);
                if (_visibleColumnsNotFound)
                {
                    DataColumns = new List<GridColumnModel>();
                }
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex, "Error: the list of columns could not be loaded", "Please check connectivity and try again.");
            }
        }

        private bool HasAnyValidVisibleColumns(IColumnDefinition[] columnDefinitions, string visibleColumnsSpecification)
        {
            var columnsSpecifications = VisibleColumnParser.SplitByColumnSeparator(visibleColumnsSpecification);

            foreach (var columnSpecification in columnsSpecifications)
            {
                var setting = VisibleColumnParser.GetColumnSettings(columnSpecification);
                var fieldName = "";
                foreach (var columnSetting in setting)
                {
                    if (columnSetting.ContainsKey(ColumnsSettingType.FieldName))
                    {
                        columnSetting.TryGetValue(ColumnsSettingType.FieldName, out fieldName);
                        break;
                    }
                }

                if (columnDefinitions.Any(x => x.Name == fieldName?.Trim()))
                {
                    return true;
                }
            }

            return false;
        }


        private string GetColumnHeaderText(GridColumnModel column)
        {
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

        private string? GetHeaderTooltipText(string? columnName, string? defaultTooltipText)
        {
            if (string.IsNullOrWhiteSpace(columnName)) return defaultTooltipText;

            if (HeaderTooltipOverrides is not null &&
                HeaderTooltipOverrides.TryGetValue(columnName, out var overrideValue))
            {
                var text = overrideValue?.ToString();
                if (!string.IsNullOrWhiteSpace(text))
                {
                    return text;
                }
            }

            return defaultTooltipText;
        }

        private async Task<ClaimsPrincipal> GetCurrentUser()
        {
            var authstate = await AuthenticationStateProvider!.GetAuthenticationStateAsync();

            return authstate.User;
        }

        private GridColumnTemplateSpecification? GetTemplateSpecificationForColumn(string columnName)
        {
            return GridColumnTemplateSpecifications.OrEmpty().FirstOrDefault(q => q.ColumnName.Equals(columnName, StringComparison.OrdinalIgnoreCase));
        }

        private async Task HandleExceptionAsync(Exception ex, string error = "Error: the data could not be loaded.", string suggestedAction = "")
        {
            await OnException.InvokeAsync(new SimpleFriendlyException(error, suggestedAction, ex.Message, ex));
        }

        /// <summary>
        /// Reads the user who last changed a record, falling back to the user who created it.
        /// </summary>
        protected static string? ResolveChangedBy(IDictionary<string, object> data)
        {
            var changedBy = data.GetSafeStringValue("UpdatedBy");
            if (!string.IsNullOrWhiteSpace(changedBy)) return changedBy;

            return data.GetSafeStringValue("CreatedBy");
        }

        /// <summary>
        /// Broadcasts a successful CRUD save/delete so other viewers of the same DataListName
        /// can refresh themselves. Does nothing without a publisher, and logs and suppresses
        /// publish-side failures so they never affect a save the user believes succeeded.
        /// </summary>
        protected async Task PublishCRUDNotificationSafely(CRUDOperationNotification notification)
        {
            if (MessagePublisher is null) return;

            try
            {
                await MessagePublisher.EnqueueMessage(notification, Newtonsoft.Json.TypeNameHandling.All);
            }
            catch (Exception publishEx)
            {
                // A publish failure is logged and suppressed rather than rethrown, so the save
                // response remains what the user actually experienced.
                ErrorLogger!.AddToErrorLog(publishEx,
                    $"Failed to publish CRUD operation notification: {notification.OperationType} " +
                    $"{notification.ID} on {notification.DataStoreName}/{notification.DataListName}");
            }
        }

        private readonly List<string> _exportFolders = new();

        /// <summary>
        /// Releases the resources, references and event callbacks held by the component.
        /// </summary>
        /// <returns>A ValueTask representing the asynchronous dispose operation.</returns>
        public async ValueTask DisposeAsync()
        {
            if (_disposed) return;
            try
            {
                _cts.Cancel();

                if (TheGrid != null)
                {
                    await TheGrid.DisposeAsync();
                }
                if (DeleteRowConfirmationDialog != null)
                {
                    await DeleteRowConfirmationDialog.DisposeAsync();
                }

                if (DeleteAllConfirmationDialog != null)
                {
                    await DeleteAllConfirmationDialog.DisposeAsync();
                }

                if (DeleteSelectedConfirmationDialog != null)
                {
                    await DeleteSelectedConfirmationDialog.DisposeAsync();
                }

                if (ManageRecordFilesDialog != null)
                {
                    await ManageRecordFilesDialog.DisposeAsync();
                }

                if (DeleteAllConfirmationTextBox != null)
                {
                    await DeleteAllConfirmationTextBox.DisposeAsync();
                }

                if (Sidebar != null)
                {
                    await Sidebar.DisposeAsync();
                }

                if (CustomDataGridAdapter != null)
                {
                    await CustomDataGridAdapter.DisposeAsync();
                }

                if (_commandAriaLabelJsModule is not null)
                {
                    await _commandAriaLabelJsModule.DisposeAsync();
                }

                // Clear and release column definitions.
                DataColumns?.Clear();
                DataColumns = null;

                // Clear selected records.
                SelectedRecords?.Clear();

                // Release references to columns used for grouping
                _groupColumns = null;

                // Clear event handlers to avoid memory leaks.
                BeforeDataBound = default;
                AfterDataBound = default;
                RecordSaved = default;
                RecordDeleted = default;
                RecordsBeforeDeleted = default;
                RecordBeforeSave = default;
                OnException = default;
                BeginEditRecord = default;
                BeginAddRecord = default;
                OnRowSelected = default;
                OnRowDeselecting = default;

                DataTransformer = null;

                // Release references to custom command and color specifications.
                GridCustomCommandSpecifications = null;
                DoubleClickCommandIDs = null;
                GridColumnTemplateSpecifications = null;
                GridCellColorSpecifications = null;
                GridColumnSecuritySpecifications = null;
                DataGridGroupButtonConfigurations = null;
                GridAggregateColumnSpecifications = null;

                // Release references to calculated columns.
                SortableCalculatedColumns = null;
                CalculatedColumns = null;

                // Release Edit and Add column configuration:
                _editOne = null;
                _addOne = null;

                // Release reference to selected row:
                SelectedRow = null;

                // Release reference to default WYSIWYG Tools:
                _defaultWysiwygTools = null;

                // Release reference to Add/Edit Dialog:
                _addEditDialogSettings = null;

                // The CSV export folders kept for the browser's download go with the grid.
                foreach (var exportFolder in _exportFolders)
                {
                    if (Directory.Exists(exportFolder)) Directory.Delete(exportFolder, recursive: true);
                }

                // Finally dispose the CancellationTokenSource
                _cts.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLogger?.AddToErrorLog(ex);
            }
            finally
            {
                _disposed = true;
            }
        }

    }
}
