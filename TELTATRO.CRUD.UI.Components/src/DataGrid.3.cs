using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using TELTATRO.CRUD.DataAccess;
using TELTATRO.CRUD.UI.Components.Model;
using TELTATRO.CRUD.UI.Components.Events;
using TELTATRO.Blicks.Contracts.Auth;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.CustomAttributes;
using TELTATRO.CRUD.Core.ColumnType;
using TELTATRO.CRUD.Core.CQRS.DataListReads.Queries;
using TELTATRO.CRUD.Core.Extensions;
using TELTATRO.CRUD.UI.Components.Auth;
using Syncfusion.Blazor.Grids;
using System.Dynamic;
using TELTATRO.Data.Core.Dictionaries;
using NodaTime;
using TELTATRO.CRUD.Core.CQRS.DataListGroupCollapses.Queries;
using TELTATRO.CRUD.Core.CQRS.DataListGroupCollapses;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.Common.DynamicComponent;
using TELTATRO.Common.ServerSideBlazorHelpers;
using Microsoft.Extensions.Options;
using Syncfusion.Blazor.Navigations;
using TELTATRO.CRUD.UI.Components.Events.EventsArgs;
using TELTATRO.CRUD.Core.EnforcementLevel;
using TELTATRO.Common.Logging;
using TELTATRO.Common.SimpleLogging;
using TELTATRO.CRUD.Core.PackedValues;
using TELTATRO.CRUD.UI.Components.DataParsers;
using TELTATRO.CRUD.UI.Components.JsModules;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TELTATRO.CRUD.UI.Components.DialogModels;
using TELTATRO.CRUD.UI.Components.Messaging;
using TELTATRO.CRUD.UI.Components.PartsOfRecord;
using Syncfusion.Blazor.Popups;
using TELTATRO.CRUD.Core.DataListStoreDescriptions;
using Action = Syncfusion.Blazor.Grids.Action;

namespace TELTATRO.CRUD.UI.Components;

public partial class DataGrid<TDataListIdentifierType> : ComponentBase, IDynamicComponent, IAsyncDisposable
{
    protected async Task HandleRecordSaved(RecordSavedEventArgs args)
    {
        try
        {
            if (TheGrid is null)
            {
                ErrorLogger.AddToErrorLog(new Exception("HandleRecordSaved() called but _grid is null. Proceeding anyway.."));
            }
            // Close the grid's edit state BEFORE reloading, so that the Refresh()
            // below doesn't try to update rows while the grid is still in edit mode.
            if (TheGrid is not null && TheGrid.IsEdit)
            {
                await TheGrid.CloseEditAsync();
            }
            await Refresh();
            if (RecordSaved.HasDelegate)
            {
                await RecordSaved.InvokeAsync(args);
            }
            // Publish a broadcast notification so interested components can react.
            if (MessagePublisher is not null && args?.Data is not null)
            {
                CRUDOperationType operationType = args.IsNew ? CRUDOperationType.Create : CRUDOperationType.Update;
                string changedBy = ResolveChangedBy(args.Data);
                CRUDOperationNotification notification = new()
                {
                    OperationType = operationType,
                    ID = args.ID,
                    FriendlyID = SafeDictionaryValues.GetSafeStringValue(args.Data, "FriendlyID"),
                    ChangedBy = changedBy,
                    DateChanged = DateTime.UtcNow,
                    DataStoreName = DataStoreName,
                    DataListName = DataListNameForEdit
                };
                await PublishCRUDNotificationSafely(notification);
            }
        }
        catch (Exception ex)
        {
            await HandleExceptionAsync(ex,
                $"Error: the data for ID '{args?.ID}' could not be saved.",
                "Please check the record.");
        }
    }

    private SortColumn[] InitialSorting
    {
        get
        {
            if (string.IsNullOrEmpty(InitialSortColumns))
            {
                return [];
            }

            var columns = InitialSortColumns.Split(',');

            if (columns.Length == 0)
            {
                return [];
            }

            return columns
                .Select(columnName => new SortColumn
                {
                    Direction = columnName.Contains("(desc)") ? SortDirection.Descending : SortDirection.Ascending,
                    Field = columnName.Replace("(desc)", "").Replace("(asc)", "")
                })
                .ToArray();
        }
    }

    /// <summary>
    /// Returns the name of the first column in the sort columns array for the initial sort column specification.
    /// </summary>
    /// <returns></returns>
    private string? GetInitialSortingFirstColumnName()
    {
        if (!InitialSorting.Any())
        {
            return null;
        }

        var firstColumn = InitialSorting.First();
        return firstColumn.Field;
    }

    /// <summary>
    /// Gets the order direction of the first column in the initial sort column specification.
    /// </summary>
    /// <returns></returns>
    private OrderDirection GetFirstReadOrderDirection()
    {
        if (AllowRowDragAndDrop)
        {
            return OrderDirection.Asc;
        }

        if (!InitialSorting.Any())
        {
            return OrderDirection.Desc;
        }

        var firstColumn = InitialSorting.First();

        if (firstColumn.Direction == SortDirection.Ascending)
        {
            return OrderDirection.Asc;
        }

        return OrderDirection.Desc;
    }

    /// <summary>
    /// Sorts columns in accordance with <see cref="InitialSortColumns"/>
    /// </summary>
    /// <returns></returns>
    private async Task SetInitialSorting()
    {
        if (InitialSorting.Any())
        {
            await TheGrid.SortColumnsAsync(InitialSorting.ToList(), true);
        }
    }



    private void UpdateSelectedRow(RecordSavedEventArgs args)
    {
        if (TheGrid is null)
        {
            ErrorLogger.AddToErrorLog(new Exception("UpdateSelectedRow() called but _grid is null."));
            return;
        }

        if (TheGrid.SelectedRecords is null || !TheGrid.SelectedRecords.Any())
        {
            return;
        }

        IDictionary<string, object?>? selectedRow = TheGrid.SelectedRecords.FirstOrDefault(x => SafeDictionaryValues.GetSafeStringValue(x, "_id") == args.ID);
        if (selectedRow is not null)
        {
            args.Data.Keys.Where(key => key != "_id").ToList().ForEach(key => selectedRow[key] = SafeDictionaryValues.GetSafeStringValue(args.Data, key));
        }
    }

    private async Task OnRowDropped(Syncfusion.Blazor.Grids.RowDroppedEventArgs<ExpandoObject> args)
    {
        // N.B.: in effect this function is called when you drop a row on the grid.
        // For good documentation here on how it works, see:
        // https://ej2.syncfusion.com/documentation/grid/row-dragndrop#drag-and-drop-across-the-grid

        if (TheGrid is null)
        {
            return;
        }

        await TheGrid.ShowSpinnerAsync();

        // Due to the way Syncfusion implements drag and drop rows,
        // we have to re-order the grid's data here - this could involve
        // swapping values between row pairs, or shifting rows up or down.
        var currentRecords = ShouldShiftRowsOnDragAndDrop
            ? await ShiftRows(args.FromIndex, args.DropIndex)
            : await SwapRows(args.FromIndex, args.DropIndex);

        // Update each item in the database with its new order number
        for (int i = 0; i < currentRecords.Count; i++)
        {
            var newOrderNumber = i + 1;
            var row = currentRecords[i];
            if (SafeDictionaryValues.GetSafeGuidValue(row, "_id", allowEmptyGuid: false) is not { } id)
            {
                throw new InvalidOperationException("Row missing or invalid _id");
            }

            await DataListWrite
                .Update<Dictionary<string, object?>>(
                    new DataListItemKey(DataStoreName, DataListNameForEdit,id ),
                    new Dictionary<string, object?>
                    {
                        { RowsDragAndDropSpecification.RowOrderNumberColumnName, newOrderNumber }
                    });
        }

        // Give the now-reordered data back to the grid
        await Refresh();
        await TheGrid.HideSpinnerAsync();
    }

    /// <summary>
    /// Swaps two rows in the grid - for more info, see `OnRowDropped()` <br />
    /// Puts the new order of the rows in the grid <br />
    /// </summary>
    /// <param name="fromIndex"></param>
    /// <param name="dropIndex"></param>
    /// <returns></returns>
    private async Task<List<ExpandoObject>> SwapRows(int fromIndex, int dropIndex)
    {
        List<ExpandoObject> currentRecords = (await GetVisibleRows()).ToList();
        currentRecords.Swap(fromIndex, dropIndex);



        return currentRecords;
    }

    /// <summary>
    /// Shifts a row up or down the order in the grid, depending on which index is larger - for more info, see `OnRowDropped()` <br />
    /// Puts the new order of the rows in the grid <br />
    /// </summary>
    /// <param name="fromIndex"></param>
    /// <param name="dropIndex"></param>
    /// <returns></returns>
    private async Task<List<ExpandoObject>> ShiftRows(int fromIndex, int dropIndex)
    {
        List<ExpandoObject> currentRecords = (await GetVisibleRows()).ToList();

        var movingOutTodayRow = currentRecords[fromIndex];
        currentRecords.RemoveAt(fromIndex);
        currentRecords.Insert(dropIndex, movingOutTodayRow);

        return currentRecords;
    }

    /// <summary>
    /// This is called by Syncfusion after every refresh of the grid's data. This is an opportunity to do work that needs
    /// to be done after the grid has finished loading data - for example, showing tooltips on grid command buttons.
    /// </summary>
    /// <returns></returns>
    private async Task OnGridDataBound()
    {
        // Guard against re-entrant calls. The refresh and CollapseAllGroupAsync() below
        // trigger OnGridDataBound a second time before this method has fully returned.
        if (_isCollapsingGroupsOnFirstBind)
        {
            return;
        }

        // At this point the grid is fully done loading data. So you can now do work that needs
        // to be done after the grid has finished loading data!

        // Collapse all groups:
        if (EnableGrouping && !IsAllGroupCollapseOnce
                           && (ShouldGroupsStartCollapsed || TheGrid.TotalItemCount > MAX_ITEMS_FOR_GROUPS_TO_START_EXPANDED))
        {
            IsAllGroupCollapseOnce = true;
            _isCollapsingGroupsOnFirstBind = true;
            try
            {
                await TheGrid.Refresh(false);

                // Add a delay before collapsing the groups to give adequate loading time
                // for the data in the background.
                await Task.Delay(100);
                await TheGrid.CollapseAllGroupAsync();
            }
            finally
            {
                _isCollapsingGroupsOnFirstBind = false;
            }
        }

        await SetCommandButtonAriaLabels();

        try
        {
            await AfterDataBound.InvokeAsync();
        }
        catch (Exception exception)
        {
            await HandleExceptionAsync(exception, $"Error: the grid's after-data-bound handler failed.", "");
        }
    }

    /// <summary>
    /// Sets accessible names on grid command buttons.
    /// Runs after every grid data bind.
    /// </summary>
    private async Task SetCommandButtonAriaLabels()
    {
        List<CommandButtonAriaLabelMapping> mappings = BuildCommandButtonAriaLabelMappings();
        if (mappings.Count == 0)
        {
            return;
        }

        try
        {
            _commandAriaLabelJsModule ??= new ComponentHelpersJsModule(JSRuntime);
            await _commandAriaLabelJsModule.LoadJsModule();
            await _commandAriaLabelJsModule.SetCommandAriaLabels(ComponentID, mappings);
        }
        catch (JSDisconnectedException)
        {
            // Prerender / SignalR disconnect — nothing to do.
        }
    }

    private List<CommandButtonAriaLabelMapping> BuildCommandButtonAriaLabelMappings()
    {
        List<CommandButtonAriaLabelMapping> result = [];

        foreach (GridCustomCommandSpecification<TDataListIdentifierType> spec in
                 GridCustomCommandSpecifications.OrEmpty().Concat(FirstColumnGridCustomCommandSpecifications.OrEmpty()))
        {
            string accessibleLabel = GetCommandAccessibleLabel(spec.TooltipText, spec.CommandText);
            if (string.IsNullOrWhiteSpace(accessibleLabel))
            {
                continue;
            }

            result.Add(new CommandButtonAriaLabelMapping
            {
                CssClass = GetCommandButtonCssClass(spec.ID),
                AriaLabel = accessibleLabel
            });
        }

        return result;
    }

    private static string GetCommandAccessibleLabel(string? tooltipText, string? commandText)
    {
        if (!string.IsNullOrWhiteSpace(tooltipText))
        {
            return tooltipText;
        }

        return commandText;
    }

    private async Task HandleRecordDeleted(RowDeletedEventArgs<ExpandoObject> args)
    {
        // If the user has specified a RecordDeleted event callback, invoke it
        // after the record has been deleted.
        if (RecordDeleted.HasDelegate)
        {
            await RecordDeleted.InvokeAsync(args);
        }
    }

    /// <summary>
    /// Dispatches every command button click. Custom commands are run first;
    /// the built-in sidebar commands ("Show full record", "Manage files") are handled afterwards.
    /// </summary>
    protected async Task HandleCommandClicked(CommandClickEventArgs<ExpandoObject> eventArgs)
    {
        try
        {
            if (GridCustomCommandSpecifications.OrEmpty().Any(x => x.ID == eventArgs.CommandColumn.ID))
            {
                var commandSpecification = GridCustomCommandSpecifications.OrEmpty().Single(x => x.ID == eventArgs.CommandColumn.ID);

                await TryRunCustomCommand(commandSpecification, eventArgs.RowData);
            }

            if (FirstColumnGridCustomCommandSpecifications.OrEmpty().Any(x => x.ID == eventArgs.CommandColumn.ID))
            {
                var commandSpecification = FirstColumnGridCustomCommandSpecifications.OrEmpty().Single(x => x.ID == eventArgs.CommandColumn.ID);

                await TryRunCustomCommand(commandSpecification, eventArgs.RowData);
            }

            if (eventArgs.CommandColumn.Title == ShowFullRecordCommandTitle)
            {
                SelectedRow = new SelectedRow(
                    SafeDictionaryValues.GetSafeStringValue(eventArgs.RowData, "_id"),
                    SafeDictionaryValues.GetSafeStringValue(eventArgs.RowData, "FriendlyID")
                );
                ShowRecordSidebar = true;
            }
            else if (eventArgs.CommandColumn.Title == ManageRecordFilesCommandTitle)
            {
                SelectedRow = new SelectedRow(
                    SafeDictionaryValues.GetSafeStringValue(eventArgs.RowData, "_id"),
                    SafeDictionaryValues.GetSafeStringValue(eventArgs.RowData, "FriendlyID")
                );
                ShowManageRecordFilesDialog = true;
            }
        }
        catch (Exception exception)
        {
            await HandleExceptionAsync(exception, $"Error: the command '{eventArgs?.CommandColumn?.Title}' could not be processed.", "");
        }
    }

    /// <summary>
    /// Optionally gates a command by its <see cref="GridCustomCommandSpecification{TDataListIdentifierType}.IsEnabled"/>
    /// predicate and runs <see cref="GridCustomCommandSpecification{TDataListIdentifierType}.CustomCommandEventCallback"/>.<br />
    /// Used for both grid command buttons and double-click commands.
    /// </summary>
    /// <param name="commandSpecification">The specification for the command.</param>
    /// <param name="rowData">The row the command applies to.</param>
    /// <returns><c>true</c> if the command was run; <c>false</c> if its <c>IsEnabled</c> predicate returned <c>false</c>.</returns>
    private static async Task<bool> TryRunCustomCommand(
        GridCustomCommandSpecification<TDataListIdentifierType> commandSpecification,
        ExpandoObject rowData)
    {
        bool isEnabled = await IsCommandEnabledForRow(commandSpecification, rowData);
        if (!isEnabled)
        {
            return false;
        }

        await commandSpecification.CustomCommandEventCallback.InvokeAsync(new CustomCommandEventCallbackArgs<TDataListIdentifierType>
        {
            ID = SafeDictionaryValues.GetSafeObjectValue<TDataListIdentifierType>(rowData, "_id"),
            RowData = rowData
        });

        return true;
    }

    /// <summary>
    /// Handles the <c>OnRecordDoubleClick</c> event from the grid and delegates to
    /// <see cref="RunFirstEligibleDoubleClickCommand"/>.<br />
    /// Does nothing if <see cref="DoubleClickCommandIDs"/> is empty, or if the event carries no row data.
    /// </summary>
    /// <param name="eventArgs">The event args from the grid; <see cref="RecordClickEventArgs{TValue}.RowData"/> contains the row.</param>
    protected virtual async Task HandleRowDoubleClicked(RecordDoubleClickEventArgs<System.Dynamic.ExpandoObject> eventArgs)
    {
        if (string.IsNullOrEmpty(DoubleClickCommandIDs) || eventArgs?.RowData == null)
        {
            return;
        }

        await RunFirstEligibleDoubleClickCommand(eventArgs.RowData, eventArgs.RowIndex);
    }

    /// <summary>
    /// Handles <c>onkeydown</c> on the inner grid wrapper div. Fires when the user presses Enter
    /// while a single row is selected and focus is inside the grid, and dispatches
    /// <see cref="RunFirstEligibleDoubleClickCommand"/> with the selected row's data and index.<br />
    /// Does nothing if <see cref="DoubleClickCommandIDs"/> is empty, the key isn't Enter, the grid is
    /// in edit mode, or no/multiple rows are selected.
    /// </summary>
    /// <param name="args">The keyboard event args from Blazor.</param>
    protected async Task HandleGridWrapperKeyDown(KeyboardEventArgs? args)
    {
        if (args?.Key != "Enter" || string.IsNullOrEmpty(DoubleClickCommandIDs))
        {
            return;
        }

        // Enter inside an editable cell (e.g. inline edit) commits the edit;
        // don't hijack it for navigation.
        if (TheGrid?.IsEdit == true)
        {
            return;
        }

        (ExpandoObject Data, int Index)? selectedRow = GetSingleSelectedRow();
        if (selectedRow is null)
        {
            return;
        }

        await RunFirstEligibleDoubleClickCommand(selectedRow.Value.Data, selectedRow.Value.Index);
    }

    /// <summary>
    /// Returns the single currently-selected row from the grid as <c>(Data, Index)</c>, or
    /// <c>null</c> if no row is selected or if multiple rows are selected. Uses single-selection
    /// semantics — Enter-to-activate is meant for one row at a time.
    /// </summary>
    protected virtual (ExpandoObject Data, int Index)? GetSingleSelectedRow()
    {
        if (TheGrid is null)
        {
            return null;
        }

        List<ExpandoObject>? selectedRecords = TheGrid.SelectedRecords;
        if (selectedRecords == null || selectedRecords.Count != 1)
        {
            return null;
        }

        List<int>? selectedIndexes = TheGrid.SelectedRowIndexes;
        int rowIndex = selectedIndexes?.FirstOrDefault() ?? -1;
        if (rowIndex < 0)
        {
            return null;
        }

        return (selectedRecords[0], rowIndex);
    }

    /// <summary>
    /// Walks <see cref="DoubleClickCommandIDs"/> (in order) and runs the first command that's eligible
    /// for the supplied row — gated by the per-row <c>IsEnabled</c> predicate.
    /// </summary>
    private async Task RunFirstEligibleDoubleClickCommand(ExpandoObject rowData, int rowIndex)
    {
        foreach (string rawId in DoubleClickCommandIDs!.Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            string id = rawId.Trim();

            if (id == BuiltInEditCommandID)
            {
                if (!ReadOnly)
                {
                    // Make sure the double-clicked row is the one being edited.
                    await RunBuiltInEditAsync(rowIndex);
                    return;
                }
                continue;
            }

            GridCustomCommandSpecification<TDataListIdentifierType>? custom = GridCustomCommandSpecifications.OrEmpty()
                .Concat(FirstColumnGridCustomCommandSpecifications.OrEmpty())
                .FirstOrDefault(x => x.ID == id);

            if (custom is not null)
            {
                bool ran = await TryRunCustomCommand(custom, rowData);
                if (ran)
                {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Runs the grid's built-in inline-edit command on the given row. Selects the row first
    /// (so the inline editor opens on the right one) and then starts the edit.
    /// </summary>
    protected virtual async Task RunBuiltInEditAsync(int rowIndex)
    {
        if (TheGrid is null)
        {
            return;
        }

        await TheGrid.SelectRowAsync(rowIndex);
        await TheGrid.StartEditAsync();
    }

    protected async Task HandleActionBegin(ActionEventArgs<ExpandoObject> eventArgs)
    {
        try
        {
        try
        {
            if (TheGrid is null)
            {
                return;
            }

            // Show the Syncfusion spinner while the DB action is getting run
            await TheGrid.ShowSpinnerAsync();

            // Show the delete row confirmation dialog box if the user has clicked the row deletion button
            if (eventArgs.RequestType == Action.Delete && CanDelete)
            {
                eventArgs.Cancel = true; // Cancel the built-in grid's delete operation
                CanDelete = false;
                await DeleteRowConfirmationDialog.ShowAsync();
                return;
            }

            // If we are in edit or 'add mode' and the user has clicked the built-In 'update' button of the grid - don't submit the form to the server - we want (Syncfusion's) validation to pass first!
            // When this is called, we are in the middle of clicking the update button.
            if (eventArgs.RequestType == Action.Save)
            {
                eventArgs.Cancel = true; // Cancel the built-in grid's edit/update operation

                bool newOperation = eventArgs.PrimaryKeyValue is null;

                // If we're in 'add mode' - do the post:
                if (newOperation)
                {
                    await _addOne.SaveRecord();
                    return;
                }

                // If we're in 'edit mode' - do the put:
                await _editOne.SaveRecord();
            }
        }
        catch (Exception ex)
            {
                // Always clear the Syncfusion spinner if an exception is thrown.
                if (TheGrid is not null)
                {
                    await TheGrid.HideSpinnerAsync();
                }
                await HandleExceptionAsync(ex, $"Error: the action '{eventArgs?.Action}' could not begin.", "");
            }
        }
        finally
        {
            // When the action was cancelled, clear the spinner.
            if (eventArgs.Cancel && TheGrid is not null)
            {
                await TheGrid.HideSpinnerAsync();
            }
        }
    }

    protected async Task HandleActionComplete(ActionEventArgs<ExpandoObject> eventArgs)
    {
        try
        {
        if (TheGrid is null)
        {
            if (!_disposed)
            {
                ErrorLogger.AddToErrorLog(new Exception($"HandleActionComplete() called for '{DataListName}' but _grid is null."));
            }
            return;
        }

        if (eventArgs.RequestType == Action.ColumnState)
        {
            var columns = await TheGrid.GetVisibleColumnsAsync();

            var visibleColumns = columns.Select(x => x.Field);

            // The grid's ID is used as the browser's local storage key for its visible columns.
            await LocalStorage.SetItemAsync<IEnumerable<string>>(TheGrid.ID, visibleColumns);
        }

        if (eventArgs.RequestType == Action.Reorder || GroupColumns is { Length: > 0 })
        {
            PageSize = TheGrid.TotalItemCount > 0 ? TheGrid.TotalItemCount : PageSize;
        }
        }
        catch (Exception exception)
        {
            await HandleExceptionAsync(exception, $"Error: the action '{eventArgs?.Action}' was not completed.", "");
        }
        finally
        {
            if (TheGrid is not null)
            {
                await TheGrid.ClearSelectionAsync();
                await TheGrid.HideSpinnerAsync();
            }
        }

        return;
    }

    protected async Task HandleRowDeselecting(RowDeselectEventArgs<ExpandoObject> eventArgs)
    {
        if (TheGrid is null)
        {
            ErrorLogger.AddToErrorLog(new Exception("HandleRowDeselecting() called but _grid is null."));
            return;
        }

        if (OnRowDeselecting.HasDelegate)
        {
            await OnRowDeselecting.InvokeAsync(eventArgs);
        }
    }


    protected async Task HandleRowSelected(RowSelectEventArgs<ExpandoObject> eventArgs)
    {
        SelectedRow = new SelectedRow(SafeDictionaryValues.GetSafeStringValue(eventArgs.Data, "_id"),
                SafeDictionaryValues.GetSafeStringValue(eventArgs.Data, "FriendlyID"));

        // If user has specified an event to run after a row is selected, then run it.
        if (OnRowSelected.HasDelegate)
        {
            await OnRowSelected.InvokeAsync(eventArgs);
        }
    }

    private async Task ExportToExcel()
    {
        if (TheGrid is not null)
        {
            SfGrid<ExpandoObject> grid = TheGrid;
            ExcelExportProperties exportProperties = await BuildExcelExportProperties(".xlsx", 0, 0, true);
            await grid.ExportToExcelAsync(true, exportProperties);
        }
    }
}
