/*
 * Routes a toolbar click to one action chosen by the clicked item's CSS class: adding a record,
 * opening a delete confirmation dialog, exporting to Excel or CSV, or printing. Each matching
 * branch returns, so the checks run in order and an item that matches none does nothing. Any
 * exception goes to HandleExceptionAsync.
 */
#pragma warning disable CS8602, CS8613, CS1998
using TELTATRO.Common.Logging;
using TELTATRO.CRUD.UI.Components.Events;
using Microsoft.AspNetCore.Components;
using Syncfusion.Blazor.Navigations;

namespace TELTATRO.CRUD.UI.Components;

public partial class DataGrid<TDataListIdentifierType> : ComponentBase
{
	#region ToolbarClick Handling

	private async Task HandleToolbarClick(ClickEventArgs eventArgs)
	{
		try
		{
			// The missing grid is logged rather than thrown, so an early click does nothing.
			if (TheGrid is null)
			{
				ErrorLogger.AddToErrorLog(
					new Exception("HandleToolbarClick() called but _grid is null."),
					LogMetaData.None
				);
				return;
			}

			// A null class becomes empty, so Contains cannot throw.
			var cssClass = eventArgs.Item.CssClass ?? "";

			if (cssClass.Contains(GetCssClass("__btn-add")))
			{
				if (BeginAddRecord.HasDelegate)
				{
					var args = new BeginAddArgs();
					await BeginAddRecord.InvokeAsync(args);
					// The callback can set Cancelled to stop the add.
					if (!args.Cancelled)
					{
						await TheGrid.AddRecordAsync();
					}
				}
				else
				{
					await TheGrid.AddRecordAsync();
				}

				return;
			}

			if (cssClass.Contains(GetCssClass("__btn-delete-all")))
			{
				// With rows selected, this button asks to delete only those rows; otherwise it
				// asks to delete all.
				if (TheGrid.SelectedRecords.Any())
				{
					await InvokeAsync(() => DeleteSelectedConfirmationDialog.ShowAsync());
				}
				else
				{
					await InvokeAsync(() => DeleteAllConfirmationDialog.ShowAsync());
				}

				return;
			}

			if (cssClass.Contains(GetCssClass("__btn-export-excel")))
			{
				await ExportToExcel();
				return;
			}

			if (cssClass.Contains(GetCssClass("__btn-export-csv")))
			{
				await ExportToCSV();
				return;
			}

			if (cssClass.Contains(GetCssClass("__btn-print")))
			{
				await InvokeAsync(TheGrid.PrintAsync);
				return;
			}
		}
		catch (Exception ex)
		{
			await HandleExceptionAsync(
				ex,
				$"Error: the request for toolbar item '{eventArgs?.Name}' "
					+ $"could not be processed."
			);
		}
	}

	#endregion
}
