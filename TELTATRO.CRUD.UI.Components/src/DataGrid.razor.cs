/*
 * Drives a Syncfusion grid whose rows are ExpandoObject records: after the first render it fills
 * in list names, loads columns and pre-filters, restores column visibility from browser local
 * storage, applies grouping and initial sorting, and only then marks the grid as loaded. Column
 * filter inputs, saves, deletes, command clicks and row drops all enter through handlers that call
 * the grid and then the parent's EventCallbacks. After each save it refreshes and publishes a
 * create or update notification. Drag and drop either hands the new row order to a subscriber or
 * writes a 1-based order number to every visible row. After every data bind it collapses large
 * groups once and sets keyboard access and ARIA attributes through one lazily created JS helper
 * module.
 */
namespace TELTATRO.CRUD.UI.Components;
using Blazored.LocalStorage;
using TELTATRO.CRUD.Core.Extensions;
using TELTATRO.CRUD.DataAccess;
using TELTATRO.Common.Logging;
using TELTATRO.CRUD.UI.Components.Messaging;
using TELTATRO.CRUD.UI.Components.Events;
using TELTATRO.CRUD.UI.Components.Helpers;
using TELTATRO.CRUD.UI.Components.JsModules;
using TELTATRO.CRUD.UI.Components.Model;
using TELTATRO.CRUD.UI.Components.Validators;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.Common.DynamicComponent;
using TELTATRO.UI.Components;
using Humanizer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Data;
using Syncfusion.Blazor.Grids;
using System.Net;
using System.Buffers;
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.Dynamic;
using TELTATRO.Common.OtherExtensions.ListExtensions;
using TELTATRO.Data.Core.Dictionaries;
using Microsoft.AspNetCore.Hosting;

/// <summary>
/// A quick DataGrid which is capable of handling most basic CRUD and the parameters can be easily adjusted for quick changes to a data view.
/// If no data columns are defined, then it will try to get them automatically, and this feature can be turned off.
/// </summary>
public partial class DataGrid<TDataListIdentifierType> : ComponentBase, IDynamicComponent, IAsyncDisposable
{
	/// <summary>
	/// Runs once from the first render and does nothing when ComponentID is null, because that ID
	/// is also the local storage key for the saved column list.
	/// </summary>
	private async Task InitializedGrid()
	{
		if (ComponentID != null)
		{
			if (string.IsNullOrEmpty(DataListNameForEdit))
			{
				DataListNameForEdit = DataListName;
			}

			if (string.IsNullOrEmpty(this.FriendlyDataListName))
			{
				// For example "dbo.CustomerOrders" becomes "CustomerOrders" and then Humanizer's
				// "Customer orders".
				this.FriendlyDataListName = DataListNameForEdit.Replace("dbo.", "").Humanize();
			}

			if (!HasDataColumns)
			{
				await LoadColumns();

				// Pre-filters reach the adapter only when columns were auto-loaded, and the
				// adapter is updated only when its current pre-filters are null or not Equal to
				// Filters.
				if (CustomDataGridAdapter is not null)
				{
					// If we auto-evaluate columns, then get all Filters from the adapter but only from the initialization.
					// i.e. we copy the original pre filters into the columns, as this will be used from the Grid component as pre filters.
					if (Filters?.Any() == true)
					{
						if (CustomDataGridAdapter.PreFilters is null)
						{
							CustomDataGridAdapter.UpdatePreFilters(Filters);
						}
						else if (!CustomDataGridAdapter.PreFilters.Equals(Filters))
						{
							CustomDataGridAdapter.UpdatePreFilters(Filters);
						}
					}
				}
			}

			var columnNamesToShow =
				await LocalStorage.GetItemAsync<List<string>>(ComponentID); //https://github.com/Blazored/LocalStorage
			// A stored list overrides every column: a column is visible only when its Name is in
			// the list, so columns added after the list was saved start hidden. With no stored
			// list or an empty one, the columns keep their own Visible values.
			if (columnNamesToShow.OrEmpty().Any())
			{
				foreach (var dataColumnToCheckIfVisible in DataColumns.OrEmpty())
				{
					dataColumnToCheckIfVisible.Visible = columnNamesToShow.Contains(dataColumnToCheckIfVisible.Name);
				}
			}
			
			// A parent-supplied OnException handler always wins; the default one is installed only
			// when none is bound.
			if (OnException.HasDelegate == false)
			{
				SetDefaultExceptionHandler();
			}
		}
	}

	private void SetDefaultExceptionHandler()
	{
		OnException = EventCallback.Factory.Create<SimpleFriendlyException>(this, async (ex) =>
		{
			// Logs the inner exception when there is one, so the underlying cause is recorded
			// rather than the friendly wrapper, then shows the friendly message and re-renders.
			ErrorLogger.AddToErrorLog(ex.InnerException ?? ex);

			_errorMessage = ex.GetBestRelevantMessage();
			StateHasChanged();
		});
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		if (firstRender)
		{
			// Initialization must finish before grouping and sorting, since both act on the
			// columns it loads.
			await InitializedGrid();
			if (EnableGrouping)
			{
				_groupColumns = GroupColumns ?? Array.Empty<string>();

				// The grid is refreshed so that it picks up the group columns that have just been
				// set.
				await TheGrid.Refresh();
			}
			
			await SetInitialSorting();
			_isLoaded = true; //the is loaded flag is used so that any access to grid / render state, Js access, etc. does not occur before rendering is done.
			StateHasChanged();
		}
	}

	/// <summary>
	/// This method is called when the value of one of the dropdown filters (or boolean values) change. 
	/// </summary>
	/// <param name="columnName"></param>
	/// <param name="newValue"></param>
	internal async Task BoolColumnFilterChanged(string columnName, string newValue)
	{
		var isBoolValueParsed = bool.TryParse(newValue, out var parseResult);
		// The filter is cleared for null or whitespace. Otherwise "1" or any case of "true"
		// filters on true and every other text filters on false, so "0" gives false.
		await HandleFilterChanged<bool>(columnName, newValue.IsNullOrWhiteSpace(), newValue == "1" || parseResult);
	}

	private async Task HandleFilterChanged<T>(string columnName, bool shouldClearFilter, T newValue)
	{
		if (TheGrid is null)
		{
			ErrorLogger.AddToErrorLog(new Exception($"{nameof(BoolColumnFilterChanged)}() called but _grid is null"));
			return;
		}

		if (shouldClearFilter)
		{
			await TheGrid.ClearFilteringAsync(columnName);
		}
		else
		{
			// BeforeFilterByColumn may replace NewValue, so the grid filters on args.NewValue
			// after the callback rather than on the original value.
			var args = new BeforeFilterByColumnArgs(columnName)
			{
				NewValue = newValue
			};

			await BeforeFilterByColumn.InvokeAsync(args);

			await TheGrid.FilterByColumnAsync(
				columnName,
				"contains",
				args.NewValue);
		}
	}

	/// <summary>
	/// This method is called when the value of one of the Date filters (or boolean values) change. 
	/// </summary>
	/// <param name="columnName"></param>
	/// <param name="newValue"></param>
	internal async Task DateColumnFilterChanged(string columnName, DateTime? newValue)
	{
		// A null date clears the filter; any other date is turned into text with DateTime.ToString
		// under the current culture before it is filtered on.
		await HandleFilterChanged<string>(columnName, newValue.HasValue == false, newValue.ToString());
	}

	internal async Task StringColumnFilterChanged(string columnName, string newValue)
	{
		await HandleFilterChanged<string>(columnName, newValue.IsNullOrWhiteSpace(), newValue);
	}

	protected async Task HandleCanceled(MouseEventArgs args)
	{
		if (TheGrid is not null)
		{
			await TheGrid.CloseEditAsync();
		}
	}

	protected async Task HandleRecordBeforeSave(RecordBeforeSaveEventArgs args)
	{
#pragma warning disable CS0618 // Type or member is obsolete
		if (RecordBeforeSave.HasDelegate)
		{
			await RecordBeforeSave.InvokeAsync(args);
		}
#pragma warning restore CS0618 // Type or member is obsolete
	}

	protected async Task HandleRecordSaved(RecordSavedEventArgs args)
	{
		// Also catches exceptions thrown by the parent's RecordSaved callback, so a failing
		// subscriber shows the save error message as well.
		try
		{
			if (TheGrid is null)
			{
				ErrorLogger.AddToErrorLog(new Exception($"{nameof(HandleRecordSaved)}() called but _grid is null. Proceeding anyway.."));
			}

			// Any open inline edit is closed before the refresh, and the refresh runs before
			// RecordSaved, so subscribers see the reloaded grid.
			if (TheGrid is not null && TheGrid.IsEdit)
			{
				await TheGrid.CloseEditAsync();
			}

			await Refresh();

			if (RecordSaved.HasDelegate)
			{
				await RecordSaved.InvokeAsync(args);
			}

			if (MessagePublisher is not null && args?.Data != null)
			{
				// IsNew picks Create and any other save picks Update. DateChanged is stamped in
				// UTC at publish time, not taken from the record.
				CRUDOperationType operationType = args.IsNew ? CRUDOperationType.Create : CRUDOperationType.Update;
				string changedBy = ResolveChangedBy(args.Data);
				var notification = new CRUDOperationNotification
				{
					OperationType   = operationType,
					ID = args.ID,
					FriendlyID = SafeDictionaryValues.GetSafeStringValue(args.Data, "FriendlyID"),
					ChangedBy       = changedBy,
					DateChanged     = DateTime.UtcNow,
					DataStoreName   = this.DataStoreName,
					DataListName    = this.DataListNameForEdit
				};

				await PublishCRUDNotificationSafely(notification);
			}

		}
		catch (Exception ex)
		{
			await HandleExceptionAsync(ex, $"Error: the data for ID '{args?.ID}' could not be saved.", $"Please check the record.");
		}
	}

	private SortColumn[] InitialSorting
	{
		get
		{
			if (string.IsNullOrEmpty(InitialSortColumns))
			{
				return Array.Empty<SortColumn>();
			}
			
			// "Name(desc),Created" gives Name descending and Created ascending. "(asc)" is removed
			// from a field name, and a column with no marker defaults to ascending.
			var columnNamesToSort = InitialSortColumns.Split(',');
				
			if (columnNamesToSort.Length == 0)
			{
				return Array.Empty<SortColumn>();
			}

			return columnNamesToSort.Select(columnName => new SortColumn
			{
				Direction = columnName.Contains("(desc)") ? SortDirection.Descending : SortDirection.Ascending,
				Field     = columnName.Replace("(desc)", "").Replace("(asc)", "")
			}).ToArray();
		}
	}

	private string GetInitialSortingFirstColumnName()
	{
		if (!InitialSorting.Any())
		{
			return null;
		}

		return InitialSorting.First().Field;
	}

	/// <summary>
	/// Row order is read ascending whenever drag and drop is on, so the stored order numbers match
	/// the rows on screen. Otherwise the first read is ascending only when the first initial sort
	/// column is ascending; with no initial sorting it is descending.
	/// </summary>
	private OrderDirection GetFirstReadOrderDirection()
	{
		if (AllowRowDragAndDrop)
		{
			return OrderDirection.Asc;
		}
		
		if (!InitialSorting.Any() || InitialSorting.First().Direction != SortDirection.Ascending)
		{
			return OrderDirection.Desc;
		}

		return OrderDirection.Asc;
	}

	private async Task SetInitialSorting()
	{
		if (InitialSorting.Any())
		{
			// Passing true makes these columns replace any current sort instead of adding to it.
			await TheGrid.SortColumnsAsync(InitialSorting.ToList(), true);
		}
	}

	private void UpdateSelectedRow(RecordSavedEventArgs args)
	{
		if (TheGrid is null)
		{
			ErrorLogger.AddToErrorLog(new Exception($"{nameof(UpdateSelectedRow)}() called but _grid is null."));
			return;
		}

		if (TheGrid.SelectedRecords is null || TheGrid.SelectedRecords.Any() == false)
		{
			return;
		}

		// Matches the selected record whose "_id", read as a string, equals the saved ID, then
		// copies every other saved value into it as a string. Nothing is copied when no selected
		// record matches.
		IDictionary<string, object> objToUpdate = TheGrid.SelectedRecords.FirstOrDefault(x => SafeDictionaryValues.GetSafeStringValue(x, "_id") == args.ID);

		if (objToUpdate is not null)
		{
			var columnNamesToUpdate = args.Data.Keys.Where(key => key != "_id");
			foreach (var key in columnNamesToUpdate)
			{
				objToUpdate[key] = SafeDictionaryValues.GetSafeStringValue(args.Data, key);
			}
		}
	}

	private async Task OnRowDropped(RowDroppedEventArgs<ExpandoObject> args)
	{
		if (TheGrid is null)
		{
			return;
		}

		// The spinner is hidden in the finally block so that a failed reorder or refresh does not
		// leave it showing; the exception itself still propagates.
		await TheGrid.ShowSpinnerAsync();
		try
		{
			var fromIndex = args.FromIndex;
			var dropIndex = args.DropIndex;

			var allRecords = await GetVisibleRows();

			await ReorderRowsAsync(fromIndex, dropIndex, allRecords.ToList());

			await Refresh();
		}
		finally
		{
			await TheGrid.HideSpinnerAsync();
		}
	}

	/// <summary>
	/// Reorders rows after a drag‑and‑drop operation, either by swapping or shifting
	/// the moved row relative to its new index, and persists each row’s updated order.
	/// Uses the configured row order column (or a default) as the source of truth, and
	/// assigns 1-based order numbers to all affected rows so that the stored order
	/// matches the visible grid layout.
	/// </summary>
	protected async Task ReorderRowsAsync(int fromIndex, int dropIndex, List<ExpandoObject> visibleRows)
	{
		// A refusal message from the previous drop is cleared before a new attempt. Messages that
		// did not come from a refusal are left alone.
		if (_isReorderRefusalShown)
		{
			_errorMessage = null;
			_isReorderRefusalShown = false;
		}

		// The moved row's ID is read before the list is reordered in place, because afterwards
		// fromIndex may point at a different row.
		var movedRowID = GetRowID(visibleRows[fromIndex]);

		// Shift on [A,B,C,D] from 0 to 2 gives [B,C,A,D]; swap gives [C,B,A,D].
		var currentRecords = ShouldShiftRowsOnDragAndDrop
			? ShiftRows(visibleRows, fromIndex, dropIndex)
			: SwapRows(visibleRows, fromIndex, dropIndex);

		// When a subscriber is bound, persisting the order is left to it and nothing is written
		// here. If it refuses, its message is HTML-encoded before it is shown, and the flag lets
		// the next drop clear it.
		if (OnRowsReordered.HasDelegate)
		{
			var reorderedArgs = new RowsReorderedEventArgs(
				movedRowID,
				fromIndex,
				dropIndex,
				RowsDragAndDropSpecification.RowOrderNumberColumnName,
				currentRecords.Select(GetRowID).ToList());

			await OnRowsReordered.InvokeAsync(reorderedArgs);

			if (reorderedArgs.IsRefused)
			{
				_errorMessage           = WebUtility.HtmlEncode(reorderedArgs.RefusalMessage);
				_isReorderRefusalShown = true;
				StateHasChanged();
			}

			return;
		}

		// Every row in the list is rewritten, not just the moved ones, with one Update call per
		// row. After the shift example the order numbers are B=1, C=2, A=3 and D=4.
		for (var i = 0; i < currentRecords.Count; i++)
		{
			var order = i + 1;

			var dataListItemKey = new DataListItemKey(DataStoreName, DataListNameForEdit, GetRowID(currentRecords[i]));
			var setOrder = new Dictionary<string, object>()
			{
				[RowsDragAndDropSpecification.RowOrderNumberColumnName] = order
			};
			await DataListWrite.Update<Dictionary<string, object>>(dataListItemKey, setOrder);
		}
	}

	private static Guid GetRowID(ExpandoObject row)
	{
		var rowID = SafeDictionaryValues.GetSafeGuidValue(row, "_id", false);

		if (rowID is null)
		{
			// Rows without a Guid "_id" cannot be reordered or identified, so this stops the whole
			// reorder before anything is written.
			throw new InvalidOperationException("Row missing or invalid _id");
		}

		return rowID.Value;
	}

	private static List<ExpandoObject> SwapRows(
		List<ExpandoObject> currentRecords,
		int fromIndex,
		int dropIndex)
	{
		currentRecords.Swap(fromIndex, dropIndex);
		return currentRecords;
	}

	private static List<ExpandoObject> ShiftRows(
		List<ExpandoObject> currentRecords,
		int fromIndex,
		int dropIndex)
	{
		//Shift: remove the item at fromIndex and insert it at dropIndex.
		var item = currentRecords[fromIndex];
		// Removing first shifts the later rows down one place, so dropIndex is applied to the
		// shortened list.
		currentRecords.RemoveAt(fromIndex);
		currentRecords.Insert(dropIndex, item);
		return currentRecords;
	}

	private async Task OnGridDataBound()
	{
		_rowFunctionFailureLogged = false;

		// The Refresh below rebinds the grid, which can raise this handler again; the flag makes
		// that nested call return at once instead of starting a second collapse.
		if (_isCollapsingGroupsOnFirstBind)
		{
			return;
		}

		// IsAllGroupCollapseOnce limits the automatic collapse to one time in the grid's life.
		// Later binds keep whatever groups the user has opened.
		if (EnableGrouping && !IsAllGroupCollapseOnce)
		{
			if (ShouldGroupsStartCollapsed || TheGrid.TotalItemCount > MAX_ITEMS_FOR_GROUPS_TO_START_EXPANDED) /* it can take a lot of time to render if we open too many groups */
			{
				IsAllGroupCollapseOnce = true;

				_isCollapsingGroupsOnFirstBind = true;
				try
				{
					await TheGrid.Refresh(false);

					// Let the expanded rows finish rendering before asking the grid to
					// mutate its content-table DOM for group collapse. This avoids a race
					// where JS runs before rows/headers exist (missing content header,
					// missing first divider, orphaned trailing rows).
					await Task.Delay(100);

					await TheGrid.CollapseAllGroupAsync();
				}
				finally
				{
					_isCollapsingGroupsOnFirstBind = false;
				}
			}
		}

		await EnableCommandKeyboardAccess();
		await SetCommandButtonAriaLabels();
		await SetGridAccessibility();

		try
		{
			// A failure in the parent's AfterDataBound is reported through HandleExceptionAsync,
			// so it does not abort the data bind.
			await AfterDataBound.InvokeAsync();
		}
		catch (Exception ex)
		{
			await HandleExceptionAsync(ex, $"Error: the grid's after-data-bound handler failed.", "");
		}
	}

	/// <summary>
	/// Without data columns there is never an actions column. With them, it is needed when any row
	/// action exists: editing, the full-record or record sidebar, the files manager, or custom
	/// commands.
	/// </summary>
	private bool HasActionsColumn => HasDataColumns && (ReadOnly == false || EnableFullRecordInSidebar || EnableRecordFilesManager || EnableRecordSidebar || GridCustomCommandSpecifications.OrEmpty().Any());

	private async Task EnableCommandKeyboardAccess()
	{
		// Bail out if the component has been disposed or teardown has begun.
		// Without this guard, a queued OnAfterRenderAsync continuation can run
		// after _cts has been cancelled and DisposeAsync has already completed,
		// creating fire-and-forget work on disposed state.
		if (_disposed || _cts.IsCancellationRequested || _isCommandKeyboardEnabled)
		{
			return;
		}

		try
		{
			if (_helpersJsModule == null)
			{
				// The three JS helpers share this module and create it on first use, whichever of
				// them runs first.
				_helpersJsModule = new ComponentHelpersJsModule(JSRuntime);
			}

			await _helpersJsModule.LoadJsModule();
			await _helpersJsModule.EnableCommandKeyboard(_wrapperElement);
			_isCommandKeyboardEnabled = true;
		}
		catch (JSDisconnectedException)
		{
			// Window/page unloading - ignore
		}
		catch (Exception ex)
		{
			ErrorLogger?.AddToErrorLog(ex);
		}
	}

	/// <summary>
	/// Decorates the Syncfusion grid with the ARIA attributes that defined columns cannot supply.
	/// Passes the number of loaded rows so that the script can reflect an empty grid.
	/// </summary>
	private async Task SetGridAccessibility()
	{
		if (_disposed || _cts.IsCancellationRequested)
		{
			return;
		}

		try
		{
			if (_helpersJsModule == null)
			{
				_helpersJsModule = new ComponentHelpersJsModule(JSRuntime);
			}

			await _helpersJsModule.LoadJsModule();
			// TotalItemCount reflects the loaded rows, not the server-side count, so an
			// "empty" state reliably means no rows are loaded/visible.
			await _helpersJsModule.SetGridAccessibility(_wrapperElement, TheGrid?.TotalItemCount ?? -1);
		}
		catch (JSDisconnectedException)
		{
			// Window/page unloading - ignore
		}
		catch (Exception ex)
		{
			ErrorLogger?.AddToErrorLog(ex);
		}
	}

	/// <summary>
	/// Sets the aria-label on the grid's command buttons (Save, Cancel, Edit, Delete, and any
	/// custom commands). Grid command buttons carry no <c>aria-label</c> in the markup, so each
	/// one would otherwise be announced only by its icon-font glyph or an orphaned,
	/// <c>aria-hidden</c> tooltip.
	/// </summary>
	private async Task SetCommandButtonAriaLabels()
	{
		var mappings = BuildCommandButtonAriaLabelMappings();
		if (mappings.Count == 0)
		{
			return;
		}

		try
		{
			if (_helpersJsModule == null)
			{
				_helpersJsModule = new ComponentHelpersJsModule(JSRuntime);
			}

			await _helpersJsModule.LoadJsModule();
			await _helpersJsModule.SetCommandAriaLabels(_wrapperElement, mappings);
		}
		catch (JSDisconnectedException)
		{
			// Window/page unloading - ignore
		}
		catch (Exception ex)
		{
			ErrorLogger?.AddToErrorLog(ex);
		}
	}

	private List<CommandButtonAriaLabelMapping> BuildCommandButtonAriaLabelMappings()
	{
		var mappings = new List<CommandButtonAriaLabelMapping>();

		foreach (var commandSpecification in GridCustomCommandSpecifications.OrEmpty()
			.Concat(FirstColumnGridCustomCommandSpecifications.OrEmpty()))
		{
			// The tooltip text is preferred and the command text is the fallback. A command with
			// neither and no per-row label gets no mapping.
			var accessibleLabel = GetCommandAccessibleLabel(commandSpecification.TooltipText, commandSpecification.CommandText);
			var hasRowLabel = commandSpecification.AccessibleLabelForRow != null;

			if (string.IsNullOrWhiteSpace(accessibleLabel) && !hasRowLabel)
			{
				continue;
			}

			mappings.Add(new CommandButtonAriaLabelMapping
			{
				CssClass           = GetCommandButtonCssClass(commandSpecification.ID),
				AriaLabel          = accessibleLabel,
				RowLabelAttribute  = hasRowLabel ? GetCommandRowLabelAttribute(commandSpecification.ID) : null
			});
		}

		// Save and Cancel labels are added for every editable grid. Edit and Delete labels are
		// added only when the edit-mode buttons include their sub-action buttons, since only then
		// do those buttons exist.
		if (!ReadOnly)
		{
			mappings.Add(new CommandButtonAriaLabelMapping { CssClass = SaveCommandButtonCssClass, AriaLabel = SaveCommandTitle });
			mappings.Add(new CommandButtonAriaLabelMapping { CssClass = CancelCommandButtonCssClass, AriaLabel = CancelCommandTitle });

			if (EditModeButtonsOrDefault.Contains(GridEditModeButton.EditSaveCancelSubActionButtons))
			{
				mappings.Add(new CommandButtonAriaLabelMapping { CssClass = EditCommandButtonCssClass, AriaLabel = EditCommandTitle });
			}

			if (EditModeButtonsOrDefault.Contains(GridEditModeButton.DeleteSaveCancelSubActionButtons))
			{
				mappings.Add(new CommandButtonAriaLabelMapping { CssClass = DeleteCommandButtonCssClass, AriaLabel = DeleteCommandTitle });
			}
		}

		return mappings;
	}

	private static string GetCommandAccessibleLabel(string tooltipText, string commandText)
	{
		if (!string.IsNullOrWhiteSpace(tooltipText))
		{
			return tooltipText;
		}

		return commandText;
	}

	private async Task HandleRecordDeleted(RowDeletedEventArgs<ExpandoObject> args)
	{
		if (RecordDeleted.HasDelegate)
		{
			await RecordDeleted.InvokeAsync(args);
		}
	}

	/// <summary>
	/// Handles user generated command button clicks
	/// </summary>
	/// <param name="eventArgs"></param>
	protected async Task HandleCommandClicked(CommandClickEventArgs<ExpandoObject> eventArgs)
	{
		try
		{
			// Custom commands are matched by column ID. Single throws when an ID is repeated
			// within one list; the exception is caught below and shown through
			// HandleExceptionAsync.
			if (GridCustomCommandSpecifications.OrEmpty().Any(x => x.ID == eventArgs.CommandColumn.ID ))
			{
				var customCommandSpecifications = GridCustomCommandSpecifications.OrEmpty().Single(x => x.ID == eventArgs.CommandColumn.ID);
				await TryRunCustomCommand(customCommandSpecifications, eventArgs.RowData);
			}

			if (FirstColumnGridCustomCommandSpecifications.OrEmpty().Any(x => x.ID == eventArgs.CommandColumn.ID ))
			{
				var customCommandSpecifications = FirstColumnGridCustomCommandSpecifications.OrEmpty().Single(x => x.ID == eventArgs.CommandColumn.ID);
				await TryRunCustomCommand(customCommandSpecifications, eventArgs.RowData);
			}

			// The built-in sidebar and files commands are recognised by comparing column titles,
			// so their titles must stay distinct from custom command titles.
			if (eventArgs.CommandColumn.Title == ShowFullRecordCommandTitle)
			{
				SelectedRow = new SelectedRow(SafeDictionaryValues.GetSafeStringValue(eventArgs.RowData, "_id"),
					SafeDictionaryValues.GetSafeStringValue(eventArgs.RowData, "FriendlyID"));
				ShowRecordSidebar = true;
				return;
			}
			
			if (eventArgs.CommandColumn.Title == ManageRecordFilesCommandTitle)
			{
				SelectedRow = new SelectedRow(SafeDictionaryValues.GetSafeStringValue(eventArgs.RowData, "_id"),
					SafeDictionaryValues.GetSafeStringValue(eventArgs.RowData, "FriendlyID"));
				ShowManageRecordFilesDialog = true;
			}
		}
		catch (Exception ex)
		{
			await HandleExceptionAsync(ex, $"Error: the command '{eventArgs?.CommandColumn?.Title}' could not be processed.", "");
		}
	}

	private static async Task<bool> TryRunCustomCommand(GridCustomCommandSpecification<TDataListIdentifierType> commandSpecification, ExpandoObject rowData)
	{
		// A command that is disabled for this row is skipped silently and its callback is not
		// invoked.
		var isEnabled = await IsCommandEnabledForRow(commandSpecification, rowData);

		if (isEnabled == false)
		{
			return false;
		}

		var args = new CustomCommandEventCallbackArgs<TDataListIdentifierType>
		{
			ID = SafeDictionaryValues.GetSafeObjectValue<TDataListIdentifierType>(
				rowData,
				"_id",
				false),
			RowData = rowData,
		};

		await commandSpecification.CustomCommandEventCallback.InvokeAsync(
			args);

		return true;
	}
}
