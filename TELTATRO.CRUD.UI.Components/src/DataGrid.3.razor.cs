/*
 * Hosts a generic grid of ExpandoObject rows and exposes the settings and event callbacks a
 * consuming page uses to shape it: calculated columns, a data transformer, toolbar and
 * group-caption commands, cell colours, column security, templates, aggregates, and hooks around
 * binding, selection, add, edit and delete. TheGrid is the shared centre: SelectedRecords reads
 * through it, SelectAllRows drives it, and DisposeAsync tears it down first. Group caption buttons
 * are resolved by index into DataGridGroupButtonConfigurations and call that entry's delegate.
 * Grid load failures are passed to HandleExceptionAsync. DisposeAsync runs at most once, guarded
 * by _disposed, and releases components, the adapter, the script module and every configured
 * reference.
 */
using System.ComponentModel;
using System.Dynamic;
using System.Text.Json;
using TELTATRO.Blicks.Contracts;
using TELTATRO.Common.DynamicComponent;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.Logging;
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.Core.Columns.Calculated;
using TELTATRO.CRUD.UI.Components.ComponentParameters;
using TELTATRO.CRUD.UI.Components.Events;
using TELTATRO.CRUD.UI.Components.JsModules;
using TELTATRO.CRUD.UI.Components.Model;
using TELTATRO.UI.Components;
using TELTATRO.UI.Components.Contracts;
using Humanizer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Options;
using Microsoft.JSInterop;
using NodaTime;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.FileManager;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.RichTextEditor;
using Syncfusion.Blazor.Spinner;
using TELTATRO.Common;
using TELTATRO.Common.Navigation;
using TELTATRO.CRUD.DataAccess.Abstractions;
using TELTATRO.Messaging.Core.Messaging.Concrete.SimpleMessaging;
using TELTATRO.UI.Components.DownloadFile;
using TELTATRO.UI.Components.Themes;
using Syncfusion.Blazor.Buttons;
using DialogButton = Syncfusion.Blazor.Popups.DialogButton;

namespace TELTATRO.CRUD.UI.Components;

/// <summary>
/// Container component, with all the server-communication logic
/// </summary>
/// <typeparam name="TDataListIdentifierType"></typeparam>
/// <remarks>
/// This component implements a 'saved-view' type data grid.
///
/// The general pattern is: the user can make view-impacting modification to the grid at any time,
/// such as filter, sort and grouping, but the persisted view does not change until the Save View button is clicked.
///
/// For this reason, we pass the IDataListAccessor instance around and call Save at the appropriate points
/// to ensure that the persisted view is updated.
///
/// When the Save View button is pressed as expected. In addition, if any save-worthy modifications are made,
/// and the component is about to be destroyed, then the IDataListAccessor is called to Save.
///
/// instance is passed around
/// 
/// </remarks>
public partial class DataGrid<TDataListIdentifierType> : ComponentBase, IDynamicComponent, IAsyncDisposable
{
    /// <summary>
    /// Names of grouped columns held by the component; DisposeAsync sets this to null along with
    /// the other state it releases.
    /// </summary>
    private string[] _groupColumns;
    /// <summary>
    /// Grid instance the component drives. It is a public field, so holders of the component can
    /// reach the grid directly. SelectedRecords, SelectAllRows and DisposeAsync all dereference it.
    /// </summary>
    public SfGrid<ExpandoObject> TheGrid;
    /// <summary>
    /// The confirmation dialogs and the record-files dialog are each disposed separately in
    /// DisposeAsync, and only when the reference is non-null, so a dialog that was never assigned
    /// is skipped.
    /// </summary>
    protected SfDialog DeleteRowConfirmationDialog;
    protected SfDialog DeleteAllConfirmationDialog;
    protected SfDialog DeleteSelectedConfirmationDialog;
    protected SfDialog ManageRecordFilesDialog;
    /// <summary>
    /// Text box inside the delete-all confirmation; disposed together with the dialogs.
    /// </summary>
    protected SfTextBox DeleteAllConfirmationTextBox;
    protected SfSidebar Sidebar;
    /// <summary>
    /// Becomes true only in DisposeAsync's finally block, so it is set even when cleanup throws,
    /// and every later DisposeAsync call returns at once without retrying.
    /// </summary>
    private bool _disposed = false;
    /// <summary>
    /// Data adaptor for the grid; DisposeAsync disposes it after the grid and dialogs have been
    /// released.
    /// </summary>
    protected CustomDataGridAdaptor CustomDataGridAdapter;
    /// <summary>
    /// Current row selection plus the add and edit state and dialog settings; DisposeAsync drops
    /// all of these references.
    /// </summary>
    protected SelectedRow SelectedRow = null;
    private EditOne<string> _editOne = null;
    private AddOne<string> _addOne = null;
    private DialogSettings _addEditDialogSettings;
    /// <summary>
    /// Helper script module; unlike the components, it is disposed by calling its own DisposeAsync
    /// directly rather than through DisposeIfPossible.
    /// </summary>
    private ComponentHelpersJsModule _helpersJsModule;
    /// <summary>
    /// Receives the error from SelectAllRows when there is no grid, and any exception raised during
    /// DisposeAsync. Only the dispose path uses a null-conditional call, so SelectAllRows relies on
    /// this being set.
    /// </summary>
    public IErrorLogger ErrorLogger { get; set; }
    /// <summary>
    /// Created with the instance and never replaced. DisposeAsync cancels it first and disposes it
    /// last, and a cancelled token source cannot be reset, so its token stays cancelled for the
    /// rest of this instance's life.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Default toolbar items typed from the rich text editor namespace; released to null on
    /// dispose.
    /// </summary>
    private ToolbarItemModel[] _defaultWysiwygTools;

    /// <summary>
    /// If the column definition developer wants support for calculated columns, they can add one
    /// of them to the column definition collection (the DataColumns) and then set a value in the
    /// column's ForeignTable property to be the name of the foreign-table holding the foreign column
    /// being fetched.
    ///
    /// For Example:
    ///   We have a database table named "Domain" and it has a foreign-key to the table "Status" named StatusId.
    ///   The column display format is a column named "Status Name", which would ordinarily be in the table Status itself.
    ///   So we add a column to the DataColumns for Status Name, with the ForeignTable property set to the string "Status".
    ///
    ///   If we have multiple Status columns of types such as "DomainState" and "Status Name" in the DataColumns collection
    ///   then we would add the column definition for Status Name twice and set the ForeignTable.
    ///
    ///   To make that sort happen, the developer passes the query strings, using this component parameter,.
    /// </summary>
    public IColumnDefinition[] CalculatedColumns { get; set; }
    
    /// <summary>
    /// Specifies one or more column definitions that correspond to aggregate (scalar-valued) subqueries.
    /// When set, these columns are included in the structured query's ColumnSelection and are materialized
    /// in query results by the server. Sort, filter, and group operations are applied natively by the query engine.
    /// This implementation is initially compatible with PostgreSQL only.
    /// </summary>
    public IDictionary<string,object>[] SortableCalculatedColumns { get; set; }
    
    /// <summary>
    /// This component parameter is optional, and if used, should be a delegate that the
    /// consuming component will supply. it will be called after the data is fetched from
    /// the data access layer, but before it is either placed into or retrieved from the
    /// grid-adapter cache. This is useful if the user wants to do some data transformation
    /// before displaying it in the grid. This can be used with the CalculatedColumns property
    /// to add some calculated columns to the grid.
    /// </summary>
    public Func<IDictionary<string, object>[], Task> DataTransformer { get; set; }
    /// <summary>
    /// For each grid, we can supply a number of commands that will appear in the toolbar.
    /// When a given toolbar button is pressed, the configured delegate will be called.
    /// the component user will specify each task-button's ID, which is how they can tell
    /// which button is which. The caption is set in the metadata, and the commands are
    /// obtained from the metadata as well.
    /// </summary>
    /// <remarks>
    /// This is effectively a GridSortOptionCommandSpecification but it doesn't affect grid behavior,
    /// which runs SortSetting-backed commands in the standard syncfusion style.
    /// 
    /// Note that I'm using "class" and not "record" in these definitions, because the expectation
    /// is that the consuming component will set the delegate at some later time. Records only allow you
    /// to use an initializer at creation time.
    ///
    /// Also, using records with the property pattern used to cause a compile error. However, I haven't
    /// investigated that lately, so it's possible this is no longer true.
    /// 
    /// </remarks>
    public GridCustomCommandSpecification<TDataListIdentifierType>[] GridCustomCommandSpecifications { get; set; }
    
    /// <summary>
    /// To enable double-click support, the WebApp consuming this component
    /// is able to turn on and off double-click feature, with a delimited-string
    /// identifying which commands will double-click. The delimiter is the millkake
    /// character, |.
    /// The strings needs to be lowercase.  
    /// </summary>
    public string DoubleClickCommandIDs { get; set; }

    /// <summary>
    /// When a column is displaying a foreign-key, then the column displays the value from
    /// the foreign-table. It can be configured to show a hyperlink to open the full record
    /// in a new window. This object specifics that configuration. 
    /// </summary>
    public RecordLinkSpecification RecordLinkSpecification { get; set; }

    /// <summary>
    /// When a column value is displayed within the column's cell, the adapter can
    /// call an external template function to color the background, letting that
    /// column's code make the color decision. The colorizer in question may select
    /// the color and then paint the cell, or simply return a string which will
    /// be used as the background color style postfix, such as "red" in the standard
    /// table-cell decoration "background-color:red".
    /// </summary>
    public GridCellColorSpecification[] GridCellColorSpecifications { get; set; }
    
    

    /// <summary>
    /// When a user is permitted to view a record, there is a possibility
    /// that some of the fields in that record are not permitted to be viewed.
    /// This specification configures which columns to be colorized.
    /// </summary>
    /// <remarks>
    /// FOR FUTURE: If the column set is stored in a user preference, then
    /// a infobox (Visible toggle) can be shown in between the top graybar,
    /// with the names of blocked columns.
    ///
    /// If we do that, then we also should make a function so that clients 
    /// can see if a given column is blocked or not. 
    /// </remarks>
    public ColumnSecuritySpecification[] GridColumnSecuritySpecifications { get; set; }
    
    /// <summary>
    /// For any column in the grid, this object can specify an associated external component,
    /// such as an InjectGroupTypesComponent. When the user pops up the View, Edit, or Add
    /// options, then the (grid + context) object will be called to render the component
    /// specified in the relevant specification instance for the relevant key. 
    /// </summary>
    public GridColumnTemplateSpecification[] GridColumnTemplateSpecifications { get; set; }
    
    /// <summary>
    /// Optional callback invoked after a record has been successfully saved (added or edited).
    /// Use this to receive or process or interrogate the saved record data without intercepting the OnSave lifecycle.
    /// </summary>
    /// <remarks>
    /// This is an event parameter go get notified about a property.
    /// Which means classes in it get fields that are not constrained
    /// and may never be assigned.
    ///
    /// So, we don't want those set to null and so we need to
    /// make this suppression. Note that this doesn't get the message
    /// out about our (very nice) custom exception class.
    /// However, nothing else actually changed.
    ///
    /// NOTE: The following is for future iterations: The MsgSvcBridge should be able to send a telegram,
    /// just add a telegram, and also receives events and exceptions and send messages up
    /// to the consuming app using some specific method.
    ///
    /// For now, we had to suppress the warnings and not bother with exception-to-event conversion.
    /// </remarks>
    public EventCallback<RecordSavedEventArgs> RecordSaved { get; set; }

    /// <summary>
    /// Optional callback invoked after a record has been successfully deleted.
    /// Use this to receive or process or interrogate the saved record data without intercepting the OnSave lifecycle.
    /// </summary>
    /// <remarks>
    /// This is an event parameter go get notified about a property.
    /// Which means classes in it get fields that are not constrained
    /// and may never be assigned.
    ///
    /// So, we don't want those set to null and so we need to
    /// make this suppression. Note that this doesn't get the message
    /// out about our (very nice) custom exception class.
    /// However, nothing else actually changed.
    ///
    /// NOTE: The following is for future iterations: The MsgSvcBridge should be able to send a telegram,
    /// just add a telegram, and also receives events and exceptions and send messages up
    /// to the consuming app using some specific method.
    ///
    /// For now, we had to suppress the warnings and not bother with exception-to-event conversion.
    /// </remarks>
    public EventCallback<RowDeletedEventArgs<ExpandoObject>> RecordDeleted { get; set; }
    

    /// <summary>
    /// Optional callback invoked before the one or more records is going to be deleted
    /// using the "Delete Selected" toolbar feature.
    /// </summary>
    /// <remarks>
    /// This is an event parameter go get notified about a property.
    /// Which means classes in it get fields that are not constrained
    /// and may never be assigned.
    ///
    /// So, we don't want those set to null and so we need to
    /// make this suppression. Note that this doesn't get the message
    /// out about our (very nice) custom exception class.
    /// However, nothing else actually changed.
    ///
    /// NOTE: The following is for future iterations: The MsgSvcBridge should be able to send a telegram,
    /// just add a telegram, and also receives events and exceptions and send messages up
    /// to the consuming app using some specific method.
    ///
    /// For now, we had to suppress the warnings and not bother with exception-to-event conversion.
    /// </remarks>
    public EventCallback<RecordsBeforeDeleteEventArgs> RecordsBeforeDeleted { get; set; }
    
    
    /// <summary>
    /// Optional callback invoked after the record data has been read from the form,
    /// checked for completeness, and OnSave is about to be called for either a new record
    /// or an edited record. Can be used to cancel the save such as in the case where
    /// the user missed an entry.
    /// </summary>
    /// <remarks>
    /// This is an event parameter go get notified about a property.
    /// Which means classes in it get fields that are not constrained
    /// and may never be assigned.
    ///
    /// So, we don't want those set to null and so we need to
    /// make this suppression. Note that this doesn't get the message
    /// out about our (very nice) custom exception class.
    /// However, nothing else actually changed.
    ///
    /// NOTE: The following is for future iterations: The MsgSvcBridge should be able to send a telegram,
    /// just add a telegram, and also receives events and exceptions and send messages up
    /// to the consuming app using some specific method.
    ///
    /// For now, we had to suppress the warnings and not bother with exception-to-event conversion.
    /// </remarks>
    public EventCallback<RecordBeforeSaveEventArgs> RecordBeforeSave { get; set; }

    /// <summary>
    /// Optional callback invoked when any exception occurs in this page.
    /// When this callback is not set, this component NEVER creates a message-box: silence will be maintained.
    /// When this callback is set, this component NEVER creates a message-box: error is sent to the callback.
    /// </summary>
    public EventCallback<SimpleFriendlyException> OnException { get; set; }
    
    /// <summary>
    /// Optional array of configuration objects, that can define buttons displayed in
    /// group caption blocks.
    /// </summary>
    public DataGridGroupButtonConfiguration[] DataGridGroupButtonConfigurations { get; set; }
    
    /// <summary>
    /// A list of grid column aggregate function specifications, each of which specifies
    /// which kinds of calculations (such as sum or average, but not limited to those)
    /// should be displayed for a given column sometimes using several grid display formats.
    /// </summary>
    public GridAggregateColumnSpecification[] GridAggregateColumnSpecifications { get; set; }


    /// <summary>
    /// Optional callback invoked before a record is opened (by a double-click or File>Edit toolbar click) for edit.
    /// This happens before the dialog is opened or even the form is created.
    /// This callback can therefore be used open the DataGrid's Add/Edit popup,
    /// or set details in the form that is about to be creeated from the AddEdit dialog.
    /// </summary>
    public EventCallback<BeginEditArgs<ExpandoObject>> BeginEditRecord { get; set; }

    /// <summary>
    /// Optional callback invoked before a record is opened (by a double-click or File>Add toolbar click) for addition.
    /// This happens before the dialog is opened or even the form is created.
    /// This callback can therefore be used to populate the form in the dialog or do other edits first.
    /// </summary>
    public EventCallback<BeginAddArgs> BeginAddRecord { get; set; }


    /// <summary>
    /// Optional callback invoked after the grid data is loaded, before rows are bound.
    /// Seems to run almost immediately, before a single row is displayed.
    /// </summary>
    public EventCallback<BeforeDataBoundArgs<ExpandoObject>> BeforeDataBound { get; set; }
    /// <summary>
    /// Optional callback invoked after the grid data is loaded, after all rows are bound.
    /// </summary>
    public EventCallback AfterDataBound { get; set; }

    /// <summary>
    /// Optional callback invoked after a row is selected. Callback argument write-only; value not read by this callback.
    /// </summary>
    public EventCallback<RowSelectEventArgs<ExpandoObject>> OnRowSelected { get; set; }

    /// <summary>
    /// Optional callback invoked after a row is deselected. Callback argument write-only; value not read by this callback.
    /// </summary>
    public EventCallback<RowDeselectEventArgs<ExpandoObject>> OnRowDeselecting { get; set; }

    /// <summary>
    /// Collection of appearance-options for columns. This is optional.
    /// </summary>
    public IList<GridColumnModel> DataColumns { get; set; }

    /// <summary>
    /// Collection of selected records, valid only when ToolbarItemClick is called.
    /// </summary>
    public IList<ExpandoObject> SelectedRecords => TheGrid.SelectedRecords;

    /// <summary>
    /// Name used internally, and in setting the AccessKey Enum value
    /// </summary>
    public string Name => nameof(DataGrid<int>);
    /// <summary>
    /// Page to which this component is to be attached.
    /// </summary>
    public string Page { get; }
    /// <summary>
    /// I don't actually know what this does but it's in the interface.
    /// </summary>
    public Type Component { get; }
    /// <summary>
    /// Also don't know what this does.
    /// </summary>
    public IMenuItem? MenuItem { get;  } = null;

    /// <summary>
    /// Runs when a button in a group caption is clicked. buttonNumber is a zero-based index into
    /// DataGridGroupButtonConfigurations, and the caption context supplies the value of the group
    /// being shown.
    /// </summary>
    private async Task GroupButtonClick(CaptionTemplateContext captionTemplateContext, int buttonNumber)
    {
        // Each condition is evaluated only if the earlier ones hold. For example, with three
        // configurations, buttonNumber 2 reaches entry 2, while buttonNumber 3 fails the length
        // test and does nothing. The call also happens only when the entry has a delegate
        // assigned.
        if (DataGridGroupButtonConfigurations is not null &&
            buttonNumber < DataGridGroupButtonConfigurations.Length &&
            DataGridGroupButtonConfigurations[buttonNumber].ButtonClicked is not null) 
        {
            // Passes the entry's ButtonKey and the caption's group Key, so one handler can tell
            // both which button and which group raised the click. The result is awaited, so an
            // exception from the handler propagates to the caller of this method.
            await DataGridGroupButtonConfigurations[buttonNumber].ButtonClicked.Invoke(new GroupButtonClickEventArgs
            {
                ButtonKey = DataGridGroupButtonConfigurations[buttonNumber].ButtonKey,
                GroupName = captionTemplateContext.Key
            });
        }
    }
    
    /// <summary>
    /// Programmatically selects all rows currently loaded in the grid.
    /// </summary>
    public async Task SelectAllRows()
    {
        // With no grid there is nothing to select, so the call is logged as an error and the
        // method returns instead of throwing.
        if (TheGrid == null)
        {
            ErrorLogger.AddToErrorLog(new Exception("SelectAllRows() called but _grid is null."));
            return;
        }

        // The range is zero-based and inclusive at both ends, so the last index is the count minus
        // one. For example, with 25 items this selects rows 0 through 24.
        int itemCount = (await TheGrid.GetCurrentViewRecordsAsync()).Count; // rows loaded in the current view
        if (itemCount > 0)
        {
            await TheGrid.SelectRowsByRangeAsync(0, itemCount - 1); // select all rows
        }
    }
    
    /// <summary>
    /// Handles the grid's action-failure event by sending the reported exception to
    /// HandleExceptionAsync with a load-specific message. Nothing is rethrown from here.
    /// </summary>
    private async Task HandleActionFailure(FailureEventArgs arg)
    {
        await HandleExceptionAsync(arg.Error, errorLogGeneralMessage: "Error: the data could not be loaded.");
    }
    
    /// <summary>
    /// Performs asynchronous cleanup of the data grid and related UI resources.
    /// </summary>
    /// <remarks>Call DisposeAsync when you have finished using the data grid to release all associated
    /// resources. This method should be awaited to ensure proper cleanup. After calling DisposeAsync, the data grid
    /// instance should not be used again. This method is thread-safe; repeated calls will not attempt to dispose
    /// resources more than once.</remarks>
    /// <returns>A ValueTask that represents the asynchronous dispose operation.</returns>
    public async ValueTask DisposeAsync()
    {
        // A second call finds the flag set and returns immediately. This holds even after a failed
        // first attempt, because the flag is set in the finally block.
        if (_disposed)
        {
            return;
        }
        // Every cleanup step, including disposing the token source, sits inside this try. The
        // first step that throws skips all the steps after it, and the exception goes to the catch
        // block.
        try
        {
            //
            // We make this call first because we want to prevent
            // any later calls into this resource from succeeding.
            // This call stops background operations and prevents dispose-time back calls into us.
            //
            
            // Stop background operations (polling, debounce, etc.) and any subsequent: blocking dispose-time back calls into us.
            _cts.Cancel();
            
            // Release the grid data model early to break references back into our page.
            if (TheGrid != null)
            {
                // The grid is released before anything else it may depend on, namely the dialogs,
                // the adaptor and the script module.
                await DisposeIfPossible(TheGrid);
            }

            // The dialogs are disposed one at a time, in declaration order, each awaited before
            // the next begins.
            if (DeleteRowConfirmationDialog is not null)
            {
                await DisposeIfPossible(DeleteRowConfirmationDialog);
            }

            if (DeleteAllConfirmationDialog is not null)
            {
                await DisposeIfPossible(DeleteAllConfirmationDialog);
            }

            if (DeleteSelectedConfirmationDialog is not null)
            {
                await DisposeIfPossible(DeleteSelectedConfirmationDialog);
            }

            if (ManageRecordFilesDialog is not null)
            {
                await DisposeIfPossible(ManageRecordFilesDialog);
            }

            // The confirmation text box and the sidebar follow the dialogs, through the same
            // null-checked disposal helper.
            if (DeleteAllConfirmationTextBox is not null)
            {
                await DisposeIfPossible(DeleteAllConfirmationTextBox);
            }

            if (Sidebar is not null)
            {
                await DisposeIfPossible(Sidebar);
            }

        // The adaptor is disposed only after the grid that uses it has been released.
        if (CustomDataGridAdapter is not null)
        {
            await DisposeIfPossible(CustomDataGridAdapter);
        }

        if (_helpersJsModule is not null)
        {
            // The script module is disposed through its own asynchronous dispose, which is awaited
            // before any references are cleared.
            await _helpersJsModule.DisposeAsync();
        }

        // Only this component's reference is dropped; the list itself belongs to the caller and is
        // left intact.
        DataColumns = null;

        // SelectedRecords reads straight through TheGrid, so this clears whatever list the grid
        // returns for its selection.
        if (TheGrid is not null && SelectedRecords is not null)
        {
            SelectedRecords.Clear();
        }

        // The remaining steps only drop references and reset values, and none of them is awaited.
        _groupColumns = null;

        // Clear grid event-callback attributes
        BeforeDataBound = default;
        // A default EventCallback has no delegate, so any later invocation of these callbacks
        // completes without reaching the consumer's handlers.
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

        // Releasing the configured delegates and specification arrays drops this component's
        // references to objects supplied by the consuming page.
        DataTransformer = null;
        GridCustomCommandSpecifications = null;
        DoubleClickCommandIDs = null;
        RecordLinkSpecification = null;
        GridColumnTemplateSpecifications = null;
        GridCellColorSpecifications = null;
        GridColumnSecuritySpecifications = null;
        DataGridGroupButtonConfigurations = null;
        GridAggregateColumnSpecifications = null;
        SortableCalculatedColumns = null;
        CalculatedColumns = null;

        // The add, edit, selection, toolbar and dialog-settings state is dropped last, after
        // everything that might read it has been disposed.
        _editOne = null;
        _addOne = null;
        SelectedRow = null;
        _defaultWysiwygTools = null;
        _addEditDialogSettings = null;

        // The token source is disposed only after Cancel ran at the start of this method. Calling
        // Cancel after Dispose would throw an ObjectDisposedException.
        _cts.Dispose();

        }
        catch (Exception exception) 
        {
            // A failure during cleanup is logged and swallowed, so the caller of DisposeAsync
            // never sees it. The null-conditional call skips logging when no logger was set.
            ErrorLogger?.AddToErrorLog(exception);
        }
        finally
        {
            // Marks the instance as disposed whether cleanup finished or failed part way through.
            _disposed = true;
        }
    }
}
