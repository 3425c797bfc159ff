/*
 * Holds the parameters, injected services and state of a grid component whose rows are
 * ExpandoObject records, plus the public methods a parent uses to reload, refilter, read rows and
 * clear selection. SetParametersAsync checks the incoming names and the drag-and-drop limits
 * before Blazor assigns any parameter, and sends any failure to HandleExceptionAsync rather than
 * letting it escape. OnParametersSet then derives dependent state: the effective dialog settings,
 * the add-field list and the read-only fallback for the FriendlyID convention. Each reload path
 * clears the adapter cache before asking TheGrid to refresh, and each grid call is skipped until
 * TheGrid or the adapter has been assigned. DisposeAsync deletes the CSV export folders and
 * releases the helper JS module once.
 */
using TELTATRO.Common.DynamicComponent;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.Logging;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.Core.Compliance;
using TELTATRO.CRUD.Core.Extensions;
using TELTATRO.CRUD.DataAccess;
using TELTATRO.CRUD.UI.Components.Events;
using TELTATRO.CRUD.UI.Components.JsModules;
using TELTATRO.CRUD.UI.Components.Messaging;
using TELTATRO.CRUD.UI.Components.Model;
using TELTATRO.CRUD.UI.Components.Model.Blocks;
using TELTATRO.Messaging.Core.ServiceBus;
using Blazored.LocalStorage;
using Humanizer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Newtonsoft.Json.Linq;
using NodaTime;
using NodaTime.Text;
using Syncfusion.Blazor.FileManager;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.RichTextEditor;
using Syncfusion.Blazor.Spinner;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Dynamic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;

namespace TELTATRO.CRUD.UI.Components;

public partial class DataGrid<TDataListIdentifierType> : ComponentBase, IDynamicComponent, IAsyncDisposable
{
    private const int MAX_ITEMS_FOR_GROUPS_TO_START_EXPANDED = 40;
    public const int DEFAULT_MAX_COLUMNS_TO_DISPLAY = 10;
    /// <summary>
    /// Public so callers can refer to the built-in edit command by the same ID the grid uses.
    /// </summary>
    public const string BuiltInEditCommandID = "builtin-edit";
    /// <summary>
    /// CSS classes put on the built-in command buttons, so they can be styled and found apart from
    /// custom command buttons.
    /// </summary>
    private const string SaveCommandButtonCssClass = "b3-cmd-builtin-save";
    private const string CancelCommandButtonCssClass = "b3-cmd-builtin-cancel";
    private const string EditCommandButtonCssClass = "b3-cmd-builtin-edit";
    private const string DeleteCommandButtonCssClass = "b3-cmd-builtin-delete";
    protected bool IsGridInitialized = false;
    public bool IsAllGroupCollapseOnce = false;
    private bool _rowDeleteConfirmed = false;
    public SfGrid<ExpandoObject>? TheGrid;
    protected SfDialog? DeleteRowConfirmationDialog;
    protected SfDialog? DeleteAllConfirmationDialog;
    protected SfDialog? DeleteSelectedConfirmationDialog;
    protected SfDialog? ManageRecordFilesDialog;
    protected SfTextBox? DeleteAllConfirmationTextBox;
    private bool _isDeleteAllConfirmed;
    [Inject] public IErrorLogger? ErrorLogger { get; set; }

    [Inject] public IDataListQuery? DataListQuery { get; set; }
    [Inject] private IDataListWrite? DataListWrite { get; set; }

    [Inject] public ILocalStorageService? LocalStorage { get; set; }

    [Inject] public AuthenticationStateProvider? AuthenticationStateProvider { get; set; }
    [Inject] private IJSRuntime? JSRuntime { get; set; }
    [Inject] private IWebHostEnvironment? WebHostEnvironment { get; set; }

    /// <summary>
    /// The attribute only marks the parameter. SetParametersAsync throws only when DataStoreName is
    /// passed with an empty value, not when it is left out.
    /// </summary>
    [Required]
    [Parameter]
    public string? DataStoreName { get; set; }

    [Required]
    [Parameter]
    public string? DataListName { get; set; }

    [Parameter] public string? DataListNameForEdit { get; set; }
    [Parameter] public string? FriendlyDataListName { get; set; }
    private string? _suppliedFriendlyDataListName;

    [Parameter] public string? AccessibleName { get; set; }

    /// <summary>
    /// Chooses the accessible name for the grid in priority order. AccessibleName wins when it is
    /// not blank, then the FriendlyDataListName recorded in SetParametersAsync, otherwise null. For
    /// example, AccessibleName "" with FriendlyDataListName "Open orders" gives "Open orders".
    /// </summary>
    private string? GridAccessibleName
    {
        get
        {
            // If supplied, prefer AccessibleName - others can also be supplied.
            if (string.IsNullOrWhiteSpace(AccessibleName))
            {
                // If not supplied, use FriendlyDataListName.
                if (string.IsNullOrWhiteSpace(_suppliedFriendlyDataListName))
                {
                    return null;
                }
                return _suppliedFriendlyDataListName;
            }
            return AccessibleName;
        }
    }

    [Parameter] public string? NotesServiceUrl { get; set; }
    [Parameter] public string? VisibleColumns { get; set; }
    [Parameter] public string? InitialSortColumns { get; set; }
    [Parameter] public IColumnDefinition[]? CalculatedColumns { get; set; }
    [Parameter] public IDictionary<string, object>[]? SortableCalculatedColumns { get; set; }

    [Parameter] public string? ExportableColumns { get; set; }

    [Parameter] public Func<IDictionary<string, object>[], Task>? DataTransformer { get; set; }

    [Parameter] public bool BestEffortDateParsing { get; set; } = false;

    /// <summary>
    /// A value of 0 does not stay: OnParametersSet turns it back into
    /// DEFAULT_MAX_COLUMNS_TO_DISPLAY, which is 10.
    /// </summary>
    [Parameter] public int MaxColumnsToDisplay
    {
        get; set;
    } = DEFAULT_MAX_COLUMNS_TO_DISPLAY;

    [Parameter] public bool ShowColumnChooser { get; set; }
    [Parameter] public bool EnableFullRecordInSidebar { get; set; }
    [Parameter] public bool EnableVirtualization { get; set; }
    [Parameter] public bool EnableVirtualMaskRow { get; set; }
    [Parameter] public RenderFragment<SelectedRow>? SidebarCustomTab2 { get; set; }
    [Parameter] public GridCustomCommandSpecification<TDataListIdentifierType>[]? GridCustomCommandSpecifications { get; set; }
    [Parameter] public GridCustomCommandSpecification<TDataListIdentifierType>[]? FirstColumnGridCustomCommandSpecifications { get; set; }
    [Parameter] public string? FirstColumnGridCustomCommandHeaderText { get; set; }
    [Parameter] public string? DoubleClickCommandIDs { get; set; }

    private bool HasCustomCommandsInFirstColumn => FirstColumnGridCustomCommandSpecifications.OrEmpty().Any();

    [Parameter] public RecordLinkSpecification? RecordLinkSpecification { get; set; }
    [Inject] private NavigationManager? RecordLinkNavigationManager { get; set; }

    [Parameter] public GridCellColorSpecification[]? GridCellColorSpecifications { get; set; }
    [Parameter] public GridRowSpecification? GridRowSpecification { get; set; }
    [Parameter] public ColumnSecuritySpecification[]? GridColumnSecuritySpecifications { get; set; }
    [Parameter] public GridColumnTemplateSpecification[]? GridColumnTemplateSpecifications { get; set; }
    [Parameter] public bool PinActionsColumn { get; set; }
    [Parameter] public bool EnableRecordFilesManager { get; set; }

    [Parameter] public IFriendlyIDCalculator? FriendlyIDCalculator { get; set; }

    [Parameter]
    public string? EditFields { get; set; }

    [Parameter]
    public string? AddFields { get; set; }

    [Parameter]
    public string? FriendlyIDDisplayNameOverride { get; set; }

    [Parameter]
    public AddressBlockModel[]? AddressBlockModels { get; set; }

    [Parameter] public DialogSettings? AddEditDialogSettings { get; set; }

    [Parameter] public bool ShouldIgnoreFieldsetGroupingConventionForEditFields { get; set; }

    /// <summary>
    /// The row currently shown in the record sidebar or dialogs; it stays null until a row is
    /// chosen.
    /// </summary>
    protected TELTATRO.CRUD.UI.Components.Model.SelectedRow? SelectedRow;

    [Parameter] public bool ReadOnly { get; set; }

    [Parameter] public bool EnableColumnFiltering { get; set; }

    [Parameter] public bool EnableGrouping { get; set; }

    [Parameter] public bool ShouldGroupsStartCollapsed { get; set; }

    [Parameter] public string[]? GroupColumns { get; set; }

    [Parameter] public int PageSize { get; set; }

    [Parameter] public RenderFragment<ExpandoObject>? DetailTemplate { get; set; }

    [Parameter] public string? EmptyMessage { get; set; }

    [Parameter] public RenderFragment? EditOneAfterFormFieldsBeforeCommandButtonsTemplate { get; set; }

    [Parameter] public RenderFragment? AddOneAfterFormFieldsBeforeCommandButtonsTemplate { get; set; }

    [Parameter] public ValidationTiming AddOneValidationTiming { get; set; } = ValidationTiming.OnFirstSubmit;

    [Parameter] public string[]? PageSizes { get; set; }

    [Parameter] public FilterDataSourceBy[]? Filters { get; set; }
    private bool _hasIsArchivedColumn;

    [Parameter] public bool IncludeArchivedRecords { get; set; }

    [Parameter] public double RowHeight { get; set; }

    [Parameter] public IDictionary<string, object>? DefaultValues { get; set; }

    [Parameter] public EventCallback<RecordSavedEventArgs> RecordSaved { get; set; }

    [Parameter] public EventCallback<RowDeletedEventArgs<ExpandoObject>> RecordDeleted { get; set; }

    [Parameter] public EventCallback<RecordsBeforeDeleteEventArgs> RecordsBeforeDeleted { get; set; }

    [Parameter] public EventCallback<BeforeDisplaySubmittedFormValidationErrorsEventArgs> BeforeDisplaySubmittedFormValidationErrorsInEditor { get; set; }

    [Parameter] public EventCallback<RecordBeforeSaveEventArgs> RecordBeforeSave { get; set; }

    [Parameter] public EventCallback<SimpleFriendlyException> OnException { get; set; }

    private bool _visibleColumnsNotFound;

    [Parameter] public TELTATRO.CRUD.UI.Components.ComponentParameters.DataGridGroupButtonConfiguration[]? DataGridGroupButtonConfigurations { get; set; }

    [Parameter] public GridAggregateColumnSpecification[]? GridAggregateColumnSpecifications { get; set; }

    private string[]? _groupColumns;

    [Parameter]
    public bool IsRenderedForSmallScreen { get; set; }

    [Parameter]
    public bool AutoWrapContentText { get; set; }

    [Parameter]
    public GridRowsDragAndDropSpecification? RowsDragAndDropSpecification { get; set; }

    /// <summary>
    /// True only when a drag-and-drop specification is supplied and it names the column that stores
    /// the row order number. A specification with a null column name leaves reordering off.
    /// </summary>
    public bool AllowRowDragAndDrop { get => RowsDragAndDropSpecification?.RowOrderNumberColumnName != null; }

    [Parameter]
    public EventCallback<RowsReorderedEventArgs> OnRowsReordered { get; set; }

    private const string _mainCssClass = "b3-data-grid";

    /// <summary>CSS class applied to the default edit dialog wrapper when <see cref="DataGrid{TDataListIdentifierType}.DimEditDialogBackdrop"/> is true.</summary>
    internal const string EditDialogDimCssClass = "b3-grid-edit-dialog-dim";

    private const string DefaultEditDialogCssClasses = "top-10-percent b3-grid-default-edit-dialog";

    [Parameter]
    public bool ShowSelectionCheckbox { get; set; }

    [Parameter]
    public bool DimEditDialogBackdrop { get; set; }

    /// <summary>
    /// Gives the CSS class name "datalistname-for-edit" when a separate edit list name is supplied,
    /// otherwise "datalistname", so styling can tell the two setups apart.
    /// </summary>
    private string _cssClassDataListName
    {
        get
        {
            if (TELTATRO.Common.OtherExtensions.StringFunctions.IsNullOrEmpty(DataListNameForEdit))
                return "datalistname";

            return "datalistname-for-edit";
        }
    }

    /// <summary>
    /// The "--pinned-actions" modifier is added only when pinning is requested and an actions
    /// column actually exists, so a grid with no commands never gets the pinned layout.
    /// </summary>
    private string WrapperCssClass => PinActionsColumn && HasActionsColumn
        ? GetCssClass("") + " " + GetCssClass("--pinned-actions")
        : GetCssClass("");

    /// <summary>
    /// Works out the page size passed to the grid. A nonzero PageSize is used as given. With
    /// PageSize 0 and InitialSortColumns "Name" the result is DEFAULT_MAX_COLUMNS_TO_DISPLAY, which
    /// is 10. With neither set it is int.MaxValue, so all rows fit on one page.
    /// </summary>
    private int SafePageSize
    {
        get
        {
            if (PageSize != 0)
            {
                return PageSize;
            }
            if (!string.IsNullOrWhiteSpace(InitialSortColumns))
            {
                return DEFAULT_MAX_COLUMNS_TO_DISPLAY;
            }
            return int.MaxValue;
        }
    }

    [Parameter]
    public EventCallback<RowSelectionChangedEventArgs> OnSelectionChanged { get; set; }

    [Parameter]
    public EventCallback<BeginEditArgs<ExpandoObject>> BeginEditRecord { get; set; }

    [Parameter]
    public EventCallback<BeginAddArgs> BeginAddRecord { get; set; }

    [Parameter]
    public EventCallback<RowSelectEventArgs<ExpandoObject>> OnRowSelected { get; set; }

    [Parameter]
    public EventCallback<RowDeselectEventArgs<ExpandoObject>> OnRowDeselecting { get; set; }

    [Parameter]
    public EventCallback<BeforeDataBoundArgs<ExpandoObject>> BeforeDataBound { get; set; }

    [Parameter]
    public EventCallback AfterDataBound { get; set; }

    [Parameter]
    public GridEditModeButton[]? EditModeButtons { get; set; }

    [Parameter]
    public bool ShouldShiftRowsOnDragAndDrop { get; set; }

    [Parameter]
    public EventCallback<BeforeFilterByColumnArgs> BeforeFilterByColumn { get; set; }

    /// <summary>
    /// Null means every built-in button is shown: Add, Edit, Delete and DeleteAll. An empty array
    /// is not null, so the ?? keeps it and no edit-mode buttons are shown.
    /// </summary>
    private GridEditModeButton[] EditModeButtonsOrDefault => EditModeButtons
        ?? [
            GridEditModeButton.Add,
            GridEditModeButton.Edit,
            GridEditModeButton.Delete,
            GridEditModeButton.DeleteAll
        ];

    protected SfSidebar? Sidebar;
    private bool _isLoaded = false;

    private ComponentHelpersJsModule? _helpersJsModule;
    private bool _isCommandKeyboardEnabled;
    private ElementReference _wrapperElement;
    private bool _isCollapsingGroupsOnFirstBind;
    private string? _reportedRecordLinkConflict;

    [Parameter] public bool EnableHeaderTooltips { get; set; }
    [Parameter] public IMessagePublisher<CRUDOperationNotification>? MessagePublisher { get; set; }

    [Parameter]
    public IDictionary<string, object>? HeaderTooltipOverrides { get; set; }

    /// <summary>
    /// Options for the filter drop-down on boolean columns. A null value gives a blank "no filter"
    /// entry, and 0 and 1 map to No and Yes. A new array is built on every read, so changing one
    /// result never affects another.
    /// </summary>
    protected virtual IEnumerable<GridDropDownItem> BoolColumnFilterValues
    {
        get
        {
            return new GridDropDownItem[]
            {
            new GridDropDownItem
            {
                Value = null,
                Text = ""
            },
            new GridDropDownItem
            {
                Value = 0,
                Text = "No"
            },
            new GridDropDownItem
            {
                Value = 1,
                Text = "Yes"
            }
            };
        }
    }

    protected virtual string EditCommandTitle => "Edit";

    protected virtual string DeleteCommandTitle => "Delete";

    protected virtual string SaveCommandTitle => "Save";

    protected virtual string CancelCommandTitle => "Cancel";

    protected virtual string ShowFullRecordCommandTitle => "View More";

    protected virtual string ManageRecordFilesCommandTitle => "Manage files";

    protected bool ShowRecordSidebar = false;
    protected bool ShowManageRecordFilesDialog = false;

    /// <summary>
    /// The sidebar is used when a custom second tab is supplied, when the full record is requested,
    /// or both.
    /// </summary>
    protected bool EnableRecordSidebar => SidebarCustomTab2 != null || EnableFullRecordInSidebar;

    /// <summary>
    /// Keys this grid instance by store and list name. For example, "Sales" and "Orders" give
    /// "Sales_Orders". A null part joins as empty, so a null store name gives "_Orders".
    /// </summary>
    public string ComponentID => DataStoreName + "_" + DataListName;

    protected CustomDataGridAdaptor? CustomDataGridAdapter;

    public IList<GridColumnModel>? DataColumns { get; set; }

    private bool HasDataColumns => DataColumns.OrEmpty().Any();

    // Current selection convenience property
    public IList<ExpandoObject>? SelectedRecords => TheGrid?.SelectedRecords;

    private EditOne<string>? _editOne;
    private AddOne<string>? _addOne;

    /// <summary>
    /// The dialog settings the grid actually uses. OnParametersSet rebuilds this on every pass from
    /// AddEditDialogSettings and DimEditDialogBackdrop, so it can differ from the raw parameter.
    /// </summary>
    private DialogSettings? _addEditDialogSettings;
    private bool _templateNoticeLogged = false;

    private List<object>? _toolbarItems;
    private string? _toolbarItemsSignature;

    private bool _isReorderRefusalShown;

    [Parameter] public Syncfusion.Blazor.RichTextEditor.ToolbarItemModel[]? WysiwygToolbarItems { get; set; }
    /// <summary>
    /// Falls back to the grid's default WYSIWYG tools whenever the caller passes no toolbar items.
    /// </summary>
    protected Syncfusion.Blazor.RichTextEditor.ToolbarItemModel[]? EffectiveWysiwygToolbarItems => WysiwygToolbarItems ?? _defaultWysiwygTools;

    /// <summary>
    /// Returns only the records of the grid's current view, or null while TheGrid has not yet been
    /// assigned.
    /// </summary>
    public async Task<IEnumerable<ExpandoObject>?> GetVisibleRows()
    {
        if (TheGrid != null)
        {
            return await TheGrid.GetCurrentViewRecordsAsync();
        }
        return null;
    }

    /// <summary>
    /// The adapter is dereferenced with !, so this must only be called after CustomDataGridAdapter
    /// has been assigned. Unlike GetVisibleRows, it asks the adapter directly instead of reading
    /// the grid's current view.
    /// </summary>
    public async Task<IEnumerable<ExpandoObject>?> GetDataSource()
    {
        return await CustomDataGridAdapter!.GetFullDataRows(0, 0);
    }

    /// <summary>
    /// The adapter cache is cleared first, so the following TheGrid.Refresh does not reuse what the
    /// adapter cached from the earlier query. Either step is skipped when its reference is still
    /// null.
    /// </summary>
    public async Task Refresh()
    {
        if (CustomDataGridAdapter != null)
        {
            CustomDataGridAdapter!.ClearCache();
        }
        if (TheGrid != null)
        {
            await TheGrid.Refresh();
        }
    }

    /// <summary>
    /// The new filters reach the adapter and the Filters parameter only when the adapter exists.
    /// StateHasChanged re-renders with the replaced Filters. If the adapter is null, the grid still
    /// refreshes, but the filters are dropped.
    /// </summary>
    public async Task Refresh(FilterDataSourceBy[] filters)
    {
        if (CustomDataGridAdapter != null)
        {
            CustomDataGridAdapter!.ClearCache();
            CustomDataGridAdapter!.UpdatePreFilters(filters);
            Filters = filters;
            this.StateHasChanged();
        }
        if (TheGrid != null)
        {
            await TheGrid.Refresh();
        }
    }

    /// <summary>
    /// Update a grid's predicate filter without reloading the component.
    /// </summary>
    /// <param name="whereFilters">The filters to apply to the grid's datasource.</param>
    /// <returns></returns>
    public async Task UpdatePredicate(List<CustomWhereFilter>? whereFilters = null)
    {
        // whereFilters goes to the adapter as passed, including the null default. The cache is
        // cleared before the refresh for the same reason as in Refresh.
        if (CustomDataGridAdapter != null)
        {
            CustomDataGridAdapter!.ClearCache();
            CustomDataGridAdapter!.UpdateWhereFilter(whereFilters);
        }
        if (TheGrid != null)
        {
            await TheGrid.Refresh();
        }
    }

    /// <summary>
    /// Clear selections.
    /// </summary>
    /// <returns></returns>
    public async Task ClearSelectionAsync()
    {
        if (TheGrid != null)
        {
            await TheGrid.ClearSelectionAsync();
        }
    }

    /// <summary>
    /// Runs before Blazor assigns the incoming values, so it can reject a bad combination first. An
    /// exception thrown here skips base.SetParametersAsync, which leaves every parameter from this
    /// pass unassigned. The error is then routed to HandleExceptionAsync instead of being thrown to
    /// the parent.
    /// </summary>
    public override async Task SetParametersAsync(ParameterView parameters)
    {
        try
        {
            // OnInitialized runs inside the first base.SetParametersAsync call and sets this
            // counter back to 0. As a result, the checks below run on the first pass and on the
            // nine passes after it, and later passes skip them.
            countCallsToSetParameters++;

            if (countCallsToSetParameters < DataGrid<TDataListIdentifierType>.DEFAULT_MAX_COLUMNS_TO_DISPLAY)
            {
                // Fires only when the parameter is present in this pass and empty. A pass that
                // leaves DataStoreName out is not checked.
                if (parameters.TryGetValue("DataStoreName", out string dataStoreName)
                    && TELTATRO.Common.OtherExtensions.StringFunctions.IsNullOrEmpty(dataStoreName)
                    )
                {
                    throw new System.ArgumentNullException("DataStoreName");
                }

                if (parameters.TryGetValue("DataListName", out string dataListName)
                    && TELTATRO.Common.OtherExtensions.StringFunctions.IsNullOrEmpty(dataListName)
                    )
                {
                    throw new System.ArgumentNullException("DataListName");
                }

                // Reordering by drag and drop needs the rows in their stored order on one page, so
                // this rule and its message reject a non-blank initial sort and a positive page
                // size alongside it. PageSize 0 is still accepted.
                if (parameters.TryGetValue<GridRowsDragAndDropSpecification>(nameof(RowsDragAndDropSpecification), out var rowsDragAndDropSpecification)
                    && rowsDragAndDropSpecification != null)
                {
                    // We don't allow sorting and pagination in the grid when using row drag and drop
                    if (parameters.TryGetValue("InitialSortColumns", out string? initialSortColumns) && !string.IsNullOrWhiteSpace(initialSortColumns))
                    {
                        throw new Exception("InitialSortColumns cannot be used with RowsDragAndDropSpecification");
                    }

                    if (parameters.TryGetValue(nameof(PageSize), out int pageSize) && pageSize > 0)
                    {
                        throw new Exception("PageSize cannot be used with RowsDragAndDropSpecification");
                    }
                }
            }

            // Records what the caller passed in this pass, including an explicit null. A pass
            // without the parameter keeps the earlier value, which GridAccessibleName then reads.
            if (parameters.TryGetValue("FriendlyDataListName", out string? friendlyDataListName))
            {
                _suppliedFriendlyDataListName = friendlyDataListName;
            }

            await base.SetParametersAsync(parameters);
        }
        catch (Exception exception)
        {
            await HandleExceptionAsync(exception, $"Error: could not load records for '{DataListName}'.", "Check that columns in the data source have not changed");
        }
    }
    /// <summary>Makes the 0 default in the web design into the expanded 10 if setting was not explicitly specified.</summary>
    protected override void OnParametersSet()
    {
        // The grid cannot show 0 columns, so 0 is treated as "not set" and becomes 10.
        if (MaxColumnsToDisplay == 0)
        {
            MaxColumnsToDisplay = DEFAULT_MAX_COLUMNS_TO_DISPLAY;
        }

        // Three cases follow. With no supplied settings, a 50%-wide default is built, with the dim
        // class added when requested. Supplied settings without dimming are used as they are.
        // Supplied settings with dimming are copied into a new DialogSettings, so the caller's
        // object is never changed.
        if (AddEditDialogSettings is null)
        {
            _addEditDialogSettings = new DialogSettings
            {
                Width = "50%",
                MinHeight = "300px",
                CssClass = DimEditDialogBackdrop ? DefaultEditDialogCssClasses + " " + DataGrid<TDataListIdentifierType>.EditDialogDimCssClass : DefaultEditDialogCssClasses
            };
        }
        else if (!DimEditDialogBackdrop)
        {
            _addEditDialogSettings = AddEditDialogSettings;
        }
        else
        {
            var supplied = AddEditDialogSettings.CssClass;
            string mergedCss;
            // The class list is split on spaces so the dim class is not added twice. For example,
            // "wide b3-grid-edit-dialog-dim" stays unchanged, while "wide" becomes "wide
            // b3-grid-edit-dialog-dim". A null CssClass becomes just the dim class, because Trim
            // removes the leading space.
            if (supplied is { } css
                && css.Split(' ').Contains(DataGrid<TDataListIdentifierType>.EditDialogDimCssClass))
            {
                mergedCss = supplied;
            }
            else
            {
                mergedCss = (supplied + " " + DataGrid<TDataListIdentifierType>.EditDialogDimCssClass).Trim();
            }

            _addEditDialogSettings = new DialogSettings
            {
                Width = AddEditDialogSettings.Width,
                Height = AddEditDialogSettings.Height,
                MinHeight = AddEditDialogSettings.MinHeight,
                AllowDragging = AddEditDialogSettings.AllowDragging,
                ShowCloseIcon = AddEditDialogSettings.ShowCloseIcon,
                CloseOnEscape = AddEditDialogSettings.CloseOnEscape,
                EnableResize = AddEditDialogSettings.EnableResize,
                AnimationEffect = AddEditDialogSettings.AnimationEffect,
                AnimationDuration = AddEditDialogSettings.AnimationDuration,
                AnimationDelay = AddEditDialogSettings.AnimationDelay,
                Target = AddEditDialogSettings.Target,
                XValue = AddEditDialogSettings.XValue,
                YValue = AddEditDialogSettings.YValue,
                ZIndex = AddEditDialogSettings.ZIndex,
                CssClass = mergedCss
            };
        }

        _commandRowStateCss = GetCommandRowStateCss();
        ReportRecordLinkTemplateConflict();

        // An empty or null AddFields falls back to the edit field list, so the add and edit forms
        // show the same fields unless AddFields is supplied.
        if (string.IsNullOrEmpty(AddFields))
        {
            AddFields = EditFields;
        }

        var isFriendlyIDSpecified = FriendlyIDCalculator != null;

        // Runs only while the grid is editable. Fields are split on ';' and matched exactly and
        // case-sensitively, so " FriendlyID" with a space does not match. The checks go in order:
        // edit fields, then add fields, then the missing calculator. Only the first failure sets
        // _errorMessage, and it also turns the grid read-only. For example, EditFields
        // "Name;FriendlyID" gives the edit-fields message.
        if (!ReadOnly && ShouldDataGridEnforceFriendlyIDConvention)
        {
            var hasFriendlyID = EditFields?.Split(';').Contains("FriendlyID") ?? false;
            var hasAddFriendlyID = AddFields?.Split(';').Contains("FriendlyID") ?? false;

            if (hasFriendlyID)
            {
                _errorMessage = "ERROR: List of edit fields contains FriendlyID, which is a calculated column and not supported for editing.  Grid is read-only.";
                // ReadOnly stays true on later passes unless the parent passes the parameter
                // again.
                ReadOnly = true;
            }
            else if (hasAddFriendlyID)
            {
                _errorMessage = "ERROR: List of add fields contains FriendlyID, which is a calculated column and not supported for adding.  Grid is read-only.";
                ReadOnly = true;
            }
            else if (!isFriendlyIDSpecified)
            {
                _errorMessage = "ERROR: Must supply a function, FriendlyIDCalculator, to calculate the FriendlyID column for saving records.  Or else set EnableFriendlyIDColumnConventionEnforcement = false to override.  Grid is read-only.";
                ReadOnly = true;
            }
        }
    }

    /// <summary>
    /// Resets the counter that SetParametersAsync uses to limit its validation to the early
    /// parameter passes.
    /// </summary>
    protected override void OnInitialized()
    {
        countCallsToSetParameters = 0;
    }

    private bool _rowFunctionFailureLogged;
    private string? _errorMessage;
    private bool _disposed;
    // The CSV export folders under the web root, kept for the browser's download until the grid goes.
    private readonly List<string> _exportFolders = new();

    /// <summary>
    /// Can be called more than once: after the first call, _disposed makes later calls return at
    /// once.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_disposed)
            return;

        foreach (var exportFolder in _exportFolders)
        {
            try
            {
                Directory.Delete(exportFolder, recursive: true);
            }
            catch
            {
                // Temporary files, so failing to delete them is not an error.
            }
        }

        if (_helpersJsModule != null)
        {
            // A failure while disposing the JS module is swallowed, so component disposal always
            // finishes and _disposed is set.
            try
            {
                await _helpersJsModule.DisposeAsync();
            }
            catch
            {
                // Module might already be disposed
            }
            _helpersJsModule = null;
        }

        _disposed = true;
    }
}
