/*
 * Handles the grid's action events and toolbar clicks. Before an action, it refreshes the
 * available actions, lets the grouping logic decide whether form handling runs, and cancels the
 * grid's own action while an object is open in the window manager. The one exception is a save
 * with no errors and no open validation dialog. After an action, it stores the visible columns,
 * widens the page during grouping and always resets the view state. Toolbar clicks are dispatched
 * by matching the item's CSS class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using TELTATRO.Common.DynamicComponent;
using TELTATRO.CRUD.Core.Metadata.Data;
using TELTATRO.CRUD.DataAccess.DataTables;
using TELTATRO.CRUD.DataAccess.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Data;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.FileManager;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.RichTextEditor;
using Action = Syncfusion.Blazor.Grids.Action;
using ClickEventArgs = Syncfusion.Blazor.Navigations.ClickEventArgs;

namespace TELTATRO.CRUD.UI.Components;

public partial class DataGrid<TDataListIdentifierType> : ComponentBase, IDynamicComponent, IAsyncDisposable
{
    #region methods -------------------------------------------------

    protected async Task HandleActionBegin(ActionEventArgs<ExpandoObject> eventArgs)
    {
        if (DataList == null!) return;
        RefreshActions();
        // A true result from the grouping step skips form handling for this event.
        bool suppressFormHandling = await HandleGroupColumns(eventArgs);
        if (!suppressFormHandling)
            await HandleForms(eventArgs);
        // A clean save returns here so the grid completes it. Any other action, or a save with
        // errors, falls through and may be cancelled below.
        if (eventArgs.RequestType == Action.Save && !HasErrors && !(ValidationErrorDialogIsOpen ?? false)) return;
        if (WindowManager?.CurrentObject != null)
            eventArgs.Cancel = true;
    }

    protected async Task HandleToolbarClick(ClickEventArgs eventArgs)
    {
        try
        {
            if (TheGrid == null)
            {
                ErrorLogger.AddToErrorLog(new Exception("HandleToolbarClick() called but _grid is null."));
                return;
            }
            
            string itemCssClass = eventArgs.Item.CssClass ?? "";
            
            // Matching uses substring checks in this order, and the first match wins.
            if (itemCssClass.Contains(GetCssClass("__btn-add")))
            {
                await BeginAdd();
            }
            else if (itemCssClass.Contains(GetCssClass("__btn-delete-all")))
            {
                // With rows selected, only those are offered for deletion. Otherwise the user is
                // asked to confirm deleting everything.
                if (TheGrid.SelectedRecords.Any())
                    await InvokeAsync(() => DeleteSelectedConfirmationDialog.ShowAsync());
                else
                    await InvokeAsync(() => DeleteAllConfirmationDialog.ShowAsync());
            }
            else if (itemCssClass.Contains(GetCssClass("__btn-export-excel")))
                await ExportToExcel();
            else if (itemCssClass.Contains(GetCssClass("__btn-export-csv")))
                await ExportToCSV();
            else if (itemCssClass.Contains(GetCssClass("__btn-print")))
                await InvokeAsync(TheGrid.PrintAsync);
        }
        catch (Exception exc)
        {
            await HandleExceptionAsync(exc,
                $"Error: the request for toolbar item '{eventArgs?.Name}' could not be processed.");
        }
    }

    #endregion
}
