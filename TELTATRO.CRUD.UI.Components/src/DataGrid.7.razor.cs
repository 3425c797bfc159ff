using TELTATRO.Blicks.Contracts;
using TELTATRO.Blicks.Contracts.DataGrid;
using TELTATRO.Blicks.Contracts.Models.Filtering;
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.Core.ComplexTypes;
using TELTATRO.CRUD.Core.Compliance;
using TELTATRO.CRUD.Core.Extensions;
using TELTATRO.CRUD.DataAccess;
using TELTATRO.CRUD.UI.Components.ComponentParameters;
using TELTATRO.CRUD.UI.Components.Constants;
using TELTATRO.CRUD.UI.Components.Extensions;
using TELTATRO.Common.StringUtilities;
using TELTATRO.CRUD.UI.Components.Model;
using TELTATRO.CRUD.UI.Components.Model.Blocks;
using TELTATRO.Messaging.Core.ServiceBus;
using TELTATRO.CRUD.UI.Components.Messaging;
using System.ComponentModel.DataAnnotations;
using System.Dynamic;
using System.Threading.Tasks;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor;
using TELTATRO.Common.DynamicComponent;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.Logging;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.CRUD.UI.Components.Events;
using TELTATRO.UI.Components.Shared.Model;
using Blazored.LocalStorage;
using Humanizer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.RichTextEditor;
using TELTATRO.CRUD.UI.Components.JsModules;
using NodaTime;
using NodaTime.Extensions;

namespace TELTATRO.CRUD.UI.Components;

public partial class DataGrid<TDataListIdentifierType> : ComponentBase, IDynamicComponent, IAsyncDisposable
{
    #region * Constants *
    private const int MAX_ITEMS_FOR_GROUPS_TO_START_EXPANDED = 40;
    public const int DEFAULT_MAX_COLUMNS_TO_DISPLAY = 10;
    public const string BuiltInEditCommandID = "builtin-edit";
    #endregion

    #region * Public Properties *
    [Inject]
    public IErrorLogger ErrorLogger { get; set; }

    /// <summary>
    /// The DataList contains which columns are available to display and edit, and the overall data structure for the component.
    /// </summary>
    [Inject]
    public IDataListQuery DataListQuery { get; set; }

    [Inject]
    private IDataListWrite DataListWrite { get; set; }

    [Inject]
    public ILocalStorageService LocalStorage { get; set; }

    [Inject]
    public AuthenticationStateProvider AuthenticationStateProvider { get; set; }

    [Inject]
    IJSRuntime JSRuntime { get; set; }

    [Inject]
    IWebHostEnvironment WebHostEnvironment { get; set; }

    protected bool IsGridInitialized;

    public bool IsAllGroupCollapseOnce;

    #endregion

    #region * Component Parameters *
    /// <summary>
    /// contains the name of the data source to use.  This name is defined and configured in the 
    /// configuration.json file.
    /// </summary>
    [Parameter, Required]
    public string DataStoreName { get; set; }
    /// <summary>
    /// contains the name of the table in the DataStoreName to access.  This name is defined and configured in the 
    /// configuration.json file.
    /// </summary>
    [Parameter, Required]
    public string DataListName { get; set; }

    /// <summary>
    /// Contains the name of the table or view used for saving edits to a datalist, for when the primary
    /// DataListName is a view that does not support updates.
    /// </summary>
    [Parameter]
    public string DataListNameForEdit { get; set; }

    /// <summary>
    /// A friendly name to display in the header of the grid.  Defaults to the DataListName
    /// </summary>
    [Parameter]
    public string FriendlyDataListName { get; set; }
    /// <summary>
    /// Not used
    /// </summary>
    [Parameter]
    public string NotesServiceUrl { get; set; }
    /// <summary>
    /// Semicolon-separated list of columns to display; if not provided, all columns from the DataList will be shown.
    /// </summary>
    [Parameter]
    public string VisibleColumns { get; set; }

    /// <summary>
    /// Semicolon-separated list of columns to sort by: optionally append a colon and then a, for Ascending; or d, for Descending
    /// Example: StartDate:d;OperatorName;ReleaseDate:d;CompletionDate:a
    /// </summary>
    [Parameter]
    public string InitialSortColumns { get; set; }

    /// <summary>
    /// Handy if you need to build a grid that has additional calculated columns.  DataGrid can accept to TWO collections
    /// of these calculated column definitions.  The first set is defined here, and they will appear to the user
    /// like all the other columns for the grid (but the DataGrid knows they are different).  Whenever the DataGrid
    /// retrieves a row from the data source, it will call each IColumnDefinition calculator in this array with the row's
    /// data as a dynamic object and set the value of this column into that same dynamic object, before returning the data
    /// to the user.
    /// </summary>
    /// <example>
    /// ICalculatedColumn[] columnCalculator = 
    ///             new []
    ///                 {
    ///                     new ICalculatedColumn[]
    ///                     new ICalculatedColumn()
    ///                     {
    ///                         Name = "MonthName",
    ///                         DisplayName = "Month Name",
    ///                         DataType = typeof(string),
    ///                         Calculator = (dynamic d) => ((DateTime)d.CreationTime).Date.ToString("MMMM")
    ///                     }
    ///                 };
    /// </example>
    [Parameter]
    public IColumnDefinition[] CalculatedColumns { get; set; }

    /// <summary>
    /// Sortable calculated columns for over-the-wire data source.  These will be honored to OrderBy clause properties
    /// if they are enabled for sorting.
    /// 
    /// Here is an example of how to have column sorting on a calulated column, where the name of the calculated column
    /// is DaysLeft, which is based on the RecordDate column.
    /// 
    ///                 SortableCalculatedColumns = new IDictionary<string, object>[]
    ///                 {
    ///                     new Dictionary<string, object>()
    ///                     {
    ///                         { "Name", "DaysLeft" },
    ///                         { "DataType", typeof(int) },
    ///                         { "SortExpressionBuilder",
    ///                                 (IDataListQuery act) => act.OrderBy(it => it.RecordDate) }
    ///                     },
    ///                 },
    /// 
    /// </summary>
    [Parameter]
    public IDictionary<string, object>[] SortableCalculatedColumns { get; set; }

    /// <summary>
    /// Semicolon-separated list of columns to be exported; if not provided, all visible columns from the DataList will be shown.
    /// </summary>
    [Parameter]
    public string ExportableColumns { get; set; }

    /// <summary>
    /// Callback you can provide to modify a single row after it's been retrieved; use this to 
    /// replace a value with a different value i.e. where the nominal column value is an ID like 54003,
    /// and the display should be displayed not as 54003 but the text version corresponding to the ID.
    /// </summary>
    /// <example>
    ///           objectTransformer = (singleRow) =>
    ///            {
    ///                int? siteCode = singleRow["SiteCode"] as int?;
    ///                singleRow["SiteCode"] = (siteCode == null) ? "" : _siteTranslator.GetRecordByID(siteCode.GetValueOrDefault())?.Label ;
    ///                return Task.CompletedTask;
    ///            }
    /// </example>
    [Parameter]
    public Func<IDictionary<string, object>[], Task> DataTransformer { get; set; }

    /// <summary>
    /// If true, date parsing will make its best guess regardless of regional format.
    /// Defaults to false to respect the current culture's date format (e.g. DD/MM/YYYY in AU).
    /// </summary>
    [Parameter]
    public bool BestEffortDateParsing { get; set; }

    /// <summary>
    /// How many columns the grid should attempt to display in the grid - all other columns will be removed.
    ///  Note: It is the user's resposibility to set this paramter as being less than desired=visible columns.
    ///  default value is set in the code as default to 10
    /// </summary>
    [Parameter]
    public int MaxColumnsToDisplay { get; set; }

    /// <summary>
    /// Whether or not the column chooser should be displayed in the toolbar
    /// </summary>
    [Parameter]
    public bool ShowColumnChooser { get; set; }

    /// <summary>
    /// Whether or not to enable viewing the entire record in the sidebar via cntrl-clicking on a single row
    /// </summary>
    [Parameter]
    public bool EnableFullRecordInSidebar { get; set; }

    /// <summary>
    /// Enables Syncfusion virtualization for large datasets.
    /// Forces the grid height to fill the available space and uses a fixed row height (default 36px).
    /// </summary>
    [Parameter]
    public bool EnableVirtualization { get; set; }

    /// <summary>
    /// Enables virtual scrolling without fixed row heights.
    /// Useful when rows may wrap multiple lines and need to auto-size.
    /// </summary>
    [Parameter]
    public bool EnableVirtualMaskRow { get; set; }

    [Parameter]
    public RenderFragment<SelectedRow> SidebarCustomTab2 { get; set; }

    [Parameter]
    public GridCustomCommandSpecification<TDataListIdentifierType>[] GridCustomCommandSpecifications { get; set; }

    /// <summary>
    /// Used to place grid custom commands in the first column, this parameter controls what actions are available for each row when the pointer is over the first column cell inside the grid
    /// </summary>
    [Parameter]
    public GridCustomCommandSpecification<TDataListIdentifierType>[] FirstColumnGridCustomCommandSpecifications { get; set; }
    
    /// <summary>
    /// Column title for the custom command column in the grid
    /// </summary>
    [Parameter]
    public string FirstColumnGridCustomCommandHeaderText { get; set; }
    
    private bool HasCustomCommandsInFirstColumn => FirstColumnGridCustomCommandSpecifications.OrEmpty().Any();
    
    [Parameter]
    public string DoubleClickCommandIDs { get; set; }

    [Parameter]
    public GridCellColorSpecification[] GridCellColorSpecifications { get; set; }

    [Parameter]
    public ColumnSecuritySpecification[] GridColumnSecuritySpecifications { get; set; }

    [Parameter]
    public GridColumnTemplateSpecification[] GridColumnTemplateSpecifications { get; set; }
    
    [Parameter]
    public bool EnableRecordFilesManager { get; set; }

    [Parameter]
    public IFriendlyIDCalculator FriendlyIDCalculator { get; set; }

    [Parameter]
    public string EditFields { get; set; }

    [Parameter]
    public string AddFields { get; set; }

    /// <summary>
    /// This is to enable overriding the UI display title of the Friendly ID column / field.
    /// FriendlyID is this grid's naming convention for the FriendlyID concept; if your friendly
    /// id field is named something different you may set that field name to displayed name
    /// for the FriendlyID field in the grid columns
    /// </summary>
    [Parameter]
    public string FriendlyIDDisplayNameOverride { get; set; }

    [Parameter]
    public AddressBlockModel[] AddressBlockModels { get; set; }

    /// <summary>
    /// Dialog settings for the add / edit dialog.  When not supplied, a default dialog size is used.
    /// </summary>
    [Parameter]
    public DialogSettings AddEditDialogSettings { get; set; }

    [Parameter]
    public bool ReadOnly { get; set; }

    [Parameter]
    public bool EnableColumnFiltering { get; set; }

    [Parameter]
    public bool EnableGrouping { get; set; }

    [Parameter]
    public bool ShouldGroupsStartCollapsed { get; set; }

    /// <summary>
    /// Sets a default value in the Edit form / add form for the key-value pairs supplied to this dictionary.
    /// This is handy for when you want to start adding records and the adding form already has some field(s)
    /// with default values.  Note that the keys used here MUST match the list of EditFields / AddFields;  the
    /// reason for this is that this is a default value provider, not an arbitrary collection of user editable
    /// items.  This component is not intended records with arbitrary non-uniform fields.
    /// </summary>
    [Parameter]
    public IDictionary<string, object> DefaultValues { get; set; }

    [Parameter]
    public RenderFragment<ExpandoObject> DetailTemplate { get; set; }

    [Parameter]
    public string EmptyMessage { get; set; }

    [Parameter]
    public RenderFragment EditOneAfterFormFieldsBeforeCommandButtonsTemplate { get; set; }

    [Parameter]
    public RenderFragment AddOneAfterFormFieldsBeforeCommandButtonsTemplate { get; set; }

    [Parameter]
    public string[] PageSizes { get; set; }

    [Parameter]
    public FilterDataSourceBy[] Filters { get; set; }

    [Parameter]
    public bool IncludeArchivedRecords { get; set; }

    [Parameter]
    public double RowHeight { get; set; }

    [Parameter] 
    public EventCallback<RecordSavedEventArgs> RecordSaved { get; set; } 
    
    [Parameter] 
    public EventCallback<RowDeletedEventArgs<ExpandoObject>> RecordDeleted { get; set; }
    
    [Parameter] 
    public EventCallback<RecordsBeforeDeleteEventArgs> RecordsBeforeDeleted { get; set; }
    
    [Parameter] 
    public EventCallback<RecordBeforeSaveEventArgs> RecordBeforeSave { get; set; }

    [Parameter]
    public EventCallback<SimpleFriendlyException> OnException { get; set; }

    /// <summary>
    /// Allows you to add buttons to the right of a group caption in the default group template. Use this if you 
    /// want to do custom group level behavior like filtering down to the records within that group.
    /// </summary>
    [Parameter]
    public DataGridGroupButtonConfiguration[] DataGridGroupButtonConfigurations { get; set; }

    [Parameter]
    public GridAggregateColumnSpecification[] GridAggregateColumnSpecifications { get; set; }
    
    [Parameter]
    public bool ShouldIgnoreFieldsetGroupingConventionForEditFields { get; set; }

    [Parameter]
    public EventCallback<BeforeDisplaySubmittedFormValidationErrorsEventArgs> BeforeDisplaySubmittedFormValidationErrorsInEditor { get; set; }

    /// <summary>
    /// Set this property to true if it is a mobile-first version of the same UI.
    /// 
    /// When setting it to true, it basically suppresses the render on the First-Row more-sign menu,
    /// and it suppresses the sidebar dialogs for html and html-block shema fields.
    /// </summary>
    [Parameter]
    public bool IsRenderedForSmallScreen { get; set; }


    [Parameter]
    public bool AutoWrapContentText { get; set; }
    
    [Parameter]
    public GridRowsDragAndDropSpecification RowsDragAndDropSpecification { get; set; }

    public bool AllowRowDragAndDrop => RowsDragAndDropSpecification?.RowOrderNumberColumnName != null;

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
    
    private GridEditModeButton[] EditModeButtonsOrDefault => EditModeButtons ?? 
                                                             [
                                                                 GridEditModeButton.Add, GridEditModeButton.Edit,
                                                                 GridEditModeButton.Delete, GridEditModeButton.DeleteAll
                                                             ];
    
    [Parameter]
    public GridEditModeButton[] EditModeButtons { get; set; }
    
    [Parameter]
    public bool ShouldShiftRowsOnDragAndDrop { get; set; }

    [Parameter]
    public string[] GroupColumns { get; set; }

    [Parameter]
    public int PageSize { get; set; }

    [Parameter]
    public EventCallback<BeforeFilterByColumnArgs> BeforeFilterByColumn { get; set; }

    [Parameter]
    public bool EnableHeaderTooltips { get; set; }

    [Parameter]
    public IMessagePublisher<CRUDOperationNotification> MessagePublisher { get; set; }

    /// <summary>
    /// Optional per-column header tooltip text overrides.
    /// Keys are either the data column names (e.g. "ProduceName") or fully
    /// qualified column names (e.g. "dbo.ActiveProduceSummaries.ProduceName").
    /// </summary>
    [Parameter]
    public IDictionary<string, object> HeaderTooltipOverrides { get; set; }

    /// <summary>
    /// Toolbar items for the rich text editor; when not provided, the default tools are used.
    /// </summary>
    [Parameter]
    public ToolbarItemModel[] WysiwygToolbarItems { get; set; }

    #endregion

    #region * Not Bound - Can not set from outside *

    public string ComponentID => DataStoreName + "_" + DataListName;

    public IList<GridColumnModel> DataColumns { get; set; }

    /// <summary>
    /// For when you need to directly handle selected records of the grid adapter (DataGrid)
    /// You may then call RefreashIfNecessaryAsync method on the refarenced DataGrid
    /// </summary>
    public IList<ExpandoObject> SelectedRecords => TheGrid?.SelectedRecords;

    public SfGrid<ExpandoObject> TheGrid;

    #endregion

    #region * Protected Properties *

    protected SfDialog DeleteRowConfirmationDialog;
    protected SfDialog DeleteAllConfirmationDialog;
    protected SfDialog DeleteSelectedConfirmationDialog;
    protected SfDialog ManageRecordFilesDialog;
    protected SfTextBox DeleteAllConfirmationTextBox;
    protected SfSidebar Sidebar;
    protected CustomDataGridAdaptor CustomDataGridAdapter;
    protected SelectedRow SelectedRow;

    protected bool ShowRecordSidebar;
    protected bool ShowManageRecordFilesDialog;

    bool _hasIsArchivedColumn;
    bool _visibleColumnsNotFound;
    protected virtual IEnumerable<GridDropDownItem> BoolColumnFilterValues => new[]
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

    protected ToolbarItemModel[] EffectiveWysiwygToolbarItems => WysiwygToolbarItems ?? _defaultWysiwygTools;

    #endregion

    #region * Private Properties *
    /// <summary>
    /// A list of columns that we can initially group on. This is used to initially group
    /// the data on these columns.
    /// </summary>
    private string[] _groupColumns;

    private int countCallsToSetParameters;
    private string _errorMessage;
    private bool _disposed;
    private bool _isDeleteAllConfirmed;
    private bool _isLoaded;
    private ComponentHelpersJsModule _commandAriaLabelJsModule;
    private bool _isCollapsingGroupsOnFirstBind;
    private List<object> _toolbarItems;
    private string _toolbarItemsSignature;

    EditOne<string> _editOne;
    AddOne<string> _addOne;
    DialogSettings _addEditDialogSettings;

    protected virtual string ShowFullRecordCommandTitle => "View More";
    protected virtual string ManageRecordFilesCommandTitle => "Manage files";

    const string _mainCssClass = "b3-data-grid";

    private string _cssClassDataListName => (!DataListNameForEdit.IsNullOrEmpty()) ? "datalistname-for-edit" : "datalistname";

    protected bool EnableRecordSidebar => SidebarCustomTab2 is not null || EnableFullRecordInSidebar;

    private bool HasDataColumns => DataColumns.OrEmpty().Any();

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
                return 10;
            }

            return int.MaxValue;
        }
    }

    #endregion

    #region * Public Methods *

    public async Task<IEnumerable<ExpandoObject>> GetVisibleRows()
    {
        if (TheGrid is not null)
        {
            return await TheGrid.GetCurrentViewRecordsAsync();
        }

        return null;
    }

    public async Task<IEnumerable<ExpandoObject>> GetDataSource()
    {
        return await CustomDataGridAdapter.GetFullDataRows(0, 0);
    }

    public async Task Refresh()
    {
        if (CustomDataGridAdapter is not null)
        {
            CustomDataGridAdapter.ClearCache();
        }

        if (TheGrid is not null)
        {
            await TheGrid.Refresh(false);
        }
    }

    public async Task Refresh(FilterDataSourceBy[] filters)
    {
        if (CustomDataGridAdapter is not null)
        {
            CustomDataGridAdapter.ClearCache();
            CustomDataGridAdapter.UpdatePreFilters(filters);
            Filters = filters;
            StateHasChanged();
        }

        if (TheGrid is not null)
        {
            await TheGrid.Refresh(false);
        }
    }

    public async Task UpdatePredicate(List<CustomWhereFilter> whereFilters = null)
    {
        if (CustomDataGridAdapter is not null)
        {
            CustomDataGridAdapter.ClearCache();
            CustomDataGridAdapter.UpdateWhereFilter(whereFilters);
        }

        if (TheGrid is not null)
        {
            await TheGrid.Refresh(false);
        }
    }

    public async Task ClearSelectionAsync()
    {
        if (TheGrid is not null)
        {
            await TheGrid.ClearSelectionAsync();
        }
    }

    #endregion

    #region * Component Logic Methods *

    public override async Task SetParametersAsync(ParameterView parameters)
    {
        try
        {
            countCallsToSetParameters++;
            if (countCallsToSetParameters < 10)
            {
                if (parameters.TryGetValue<string>(nameof(DataStoreName), out var dataStoreName) && dataStoreName.IsNullOrEmpty())
                {
                    throw new ArgumentNullException(nameof(DataStoreName));
                }

                if (parameters.TryGetValue<string>(nameof(DataListName), out var dataListName) && dataListName.IsNullOrEmpty())
                {
                    throw new ArgumentNullException(nameof(DataListName));
                }

                if (parameters.TryGetValue<GridRowsDragAndDropSpecification>(nameof(RowsDragAndDropSpecification), out var dragAndDropSpecification)
                    && dragAndDropSpecification is not null)
                {
                    if (parameters.TryGetValue<string>(nameof(InitialSortColumns), out var initialSortColumns) && !string.IsNullOrWhiteSpace(initialSortColumns))
                    {
                        throw new Exception("InitialSortColumns cannot be used with RowsDragAndDropSpecification");
                    }

                    if (parameters.TryGetValue<int>(nameof(PageSize), out var pageSize) && pageSize > 0)
                    {
                        throw new Exception("PageSize cannot be used with RowsDragAndDropSpecification");
                    }
                }
            }

            await base.SetParametersAsync(parameters);
        }
        catch (Exception ex)
        {
            await HandleExceptionAsync(ex, $"Error: could not load records for '{DataListName}'.", "Check that columns in the data source have not changed");
        }
    }

    protected override void OnParametersSet()
    {
        if (MaxColumnsToDisplay == 0)
            MaxColumnsToDisplay = DataGrid<TDataListIdentifierType>.DEFAULT_MAX_COLUMNS_TO_DISPLAY;

        if (AddEditDialogSettings is null)
        {
            _addEditDialogSettings = new DialogSettings
                                         {
                                             Width = "50%",
                                             MinHeight = "300px",
                                             CssClass = "top-10-percent"
                                         };
        }
        else
        {
            _addEditDialogSettings = AddEditDialogSettings;
        }

        _commandRowStateCss = GetCommandRowStateCss();

        if (string.IsNullOrEmpty(AddFields))
        {
            AddFields = EditFields;
        }

        if (ShouldDataGridEnforceFriendlyIDConvention && !ReadOnly)
        {
            var editFields = EditFields == null ? Array.Empty<string>() : EditFields.Split(';');
            var addFields = AddFields == null ? Array.Empty<string>() : AddFields.Split(';');
            if (editFields.Contains("FriendlyID"))
            {
                _errorMessage =
                    "ERROR: List of edit fields contains FriendlyID, which is a calculated column and not supported for editing.  Grid is read-only.";
                this.ReadOnly = true;
            }
            else if (addFields.Contains("FriendlyID"))
            {
                _errorMessage =
                    "ERROR: List of add fields contains FriendlyID, which is a calculated column and not supported for adding.  Grid is read-only.";
                this.ReadOnly = true;
            }
            else if (FriendlyIDCalculator is null)
            {
                _errorMessage =
                    "ERROR: Must supply a function, FriendlyIDCalculator, to calculate the FriendlyID column for saving records.  Or else set EnableFriendlyIDColumnConventionEnforcement = false to override.  Grid is read-only.";
                ReadOnly = true;
            }
        }
    }

    protected override void OnInitialized()
    {
        // Reset the # of calls to SetParemters, linked to use in OnInit as a way of controlling
        // setting grid params / loading data from our async calls...
        countCallsToSetParameters = 0;
    }

    async Task InitializedGrid()
    {
        if (this.ComponentID is not null)
        {
            if (string.IsNullOrEmpty(DataListNameForEdit))
            {
                DataListNameForEdit = DataListName;
            }

            if (string.IsNullOrEmpty(FriendlyDataListName))
            {
                FriendlyDataListName = DataListNameForEdit.Replace("dbo.", "").Humanize();
            }
            
            if (!HasDataColumns)
            {
                await LoadColumns();

                // make sure we update the PreFilters only once
                // since on User clicks the refresh, we re-create a new Instance of the adapter
                // so we do not hit into an infinite loop
                if (CustomDataGridAdapter is not null)
                {
                    if (Filters?.Any() ?? false)
                    {
                        if (CustomDataGridAdapter.PreFilters == null)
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
            // after loading the data grid columns, 
            // read column visibility setting from localstorage
            // Pull list of visible columns stored in local storage, which
            // are saved only when the user makes updates to the column chooser settings so that
            // we can then show those columns as being visible at this point in time.
            // Note that this is done uniquely for each (user's) browser session and device, so
            // is not visible across devices.  If a user made any changes in the past to the column chooser, the data
            // grid will remember them because they will be stored in localstorage.
            var visibleColumnNames = await LocalStorage.GetItemAsync<List<string>>(ComponentID);
            if (visibleColumnNames.OrEmpty().Any())
            {
                foreach (var c in DataColumns.OrEmpty())
                {
                    c.Visible = visibleColumnNames.Contains(c.Name);
                }
            }
            
            if (!OnException.HasDelegate)
            {
                SetDefaultExceptionHandler();
            }
        }
    }

    private void SetDefaultExceptionHandler()
    {
        OnException = EventCallback.Factory.Create<SimpleFriendlyException>(this, async (SimpleFriendlyException ex) =>
        {
            this.ErrorLogger.AddToErrorLog(ex.InnerException ?? ex, LogMetaData.None);


            _errorMessage = ex.GetBestRelevantMessage(includeExceptionType: false);

            StateHasChanged();
            return;
        });
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await InitializedGrid();

            // signal the grid to refresh if we have groups
            if (EnableGrouping)
            {
                _groupColumns = GroupColumns ?? Array.Empty<string>();
                await TheGrid.Refresh(false); 
            }

            await SetInitialSorting();
            _isLoaded = true;
            
            this.StateHasChanged();
        }
    }

    internal async Task BoolColumnFilterChanged(string columnName, string newValue)
    {
        bool.TryParse(newValue, out var parsedValue);
        await HandleFilterChanged(columnName, newValue.IsNullOrWhiteSpace(),
            newValue == "1" || parsedValue);
    }

    async Task HandleFilterChanged<T>(string columnName, bool shouldClearFilter, T newValue)
    {
        if (TheGrid is null)
        {
            this.ErrorLogger.AddToErrorLog(
                new Exception(
                    "BoolColumnFilterChanged() called but _grid is null"),
                LogMetaData.None);
            return;
        }
        if (shouldClearFilter)
        {
            await TheGrid.ClearFilteringAsync(columnName);
        }
        else
        {
            var args = new BeforeFilterByColumnArgs(columnName)
            {
                NewValue = newValue
            };
            await BeforeFilterByColumn.InvokeAsync(args);
            
            await TheGrid.FilterByColumnAsync(columnName, "contains", args.NewValue);
        }
    }

    internal async Task DateColumnFilterChanged(string columnName, DateTime? newValue)
    {
        await HandleFilterChanged(columnName, !newValue.HasValue, newValue.ToString());
    }

    internal async Task StringColumnFilterChanged(string columnName, string newValue)
    {
        await HandleFilterChanged(columnName, newValue.IsNullOrWhiteSpace(), newValue);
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
        if (RecordBeforeSave.HasDelegate)
        {
            await RecordBeforeSave.InvokeAsync(args);
        }
    }

    #endregion
}
