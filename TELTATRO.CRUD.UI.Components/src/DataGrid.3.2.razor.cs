/*
 * Renders a data-list grid inside one wrapper div, together with an optional CSV-progress banner,
 * an error block, three delete-confirmation dialogs, a record sidebar and a file-manager dialog.
 * The grid shows ExpandoObject rows supplied by a CustomDataGridAdaptor nested in an
 * SfDataManager. Its columns are built from DataColumns, and date, boolean and templated columns
 * get their own cell and filter templates. User actions come back through EventCallbacks bound to
 * handler methods of the same partial class. References to the grid, dialogs, sidebar, adaptor and
 * add/edit forms are captured into fields so those handlers can drive them, while flags such as
 * ReadOnly, AllowRowDragAndDrop and EnableGrouping, and state such as SelectedRow, decide what
 * each render emits.
 */
using System.Dynamic;
using System.Linq.Expressions;
using Humanizer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Data;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Spinner;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.CRUD.Core.Extensions;
using TELTATRO.CRUD.UI.Components.Events;
using TELTATRO.CRUD.UI.Components.Model;
using TELTATRO.Data.Core.Dictionaries;
using TELTATRO.UI.Components;
using MouseEventArgs = Microsoft.AspNetCore.Components.Web.MouseEventArgs;
using ToolbarClickEventArgs = Syncfusion.Blazor.Navigations.ClickEventArgs;
using DialogCloseEventArgs = Syncfusion.Blazor.Popups.CloseEventArgs;
using GridTextAlign = Syncfusion.Blazor.Grids.TextAlign;
using GridColumnType = Syncfusion.Blazor.Grids.ColumnType;
namespace TELTATRO.CRUD.UI.Components;

public partial class DataGrid<TDataListIdentifierType> : ComponentBase, TELTATRO.Common.DynamicComponent.IDynamicComponent, IAsyncDisposable
{
    /// <summary>
    /// Attribute name stamped on every plain element this method opens, and also written literally
    /// inside the raw markup strings further down; changing it here without changing those strings
    /// would leave those elements without the styles keyed on it.
    /// </summary>
    private const string ScopeAttribute = "b-w4g6ah2gcc";

    /// <summary>
    /// Rebuilds the whole tree on each render. The first integer of each builder call is a sequence
    /// number that Blazor's diff uses to match frames between renders, so every call site keeps one
    /// fixed value and calls inside loops reuse the same number on each iteration; computed or
    /// reordered numbers would make the diff mismatch frames.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetCssClass(""));
        // Writes the load flag as the literal string "true" or "false", so the attribute is always
        // present and its value, not its existence, carries the state.
        builder.AddAttribute(2, "data-is-loaded", _isLoaded ? "true" : "false");
        // Keyboard events from any element inside the wrapper bubble to this single handler.
        builder.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleGridWrapperKeyDown));
        builder.AddAttribute(4, ScopeAttribute, true);

        // The progress banner exists only while a CSV generation is running; without it the error
        // block and grid start directly under the wrapper.
        if (_csvGenerationProcessInfo.CsvGenerationIsInProgress)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "alert alert-info mb-3");
            builder.AddAttribute(9, ScopeAttribute, true);
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "style", "position: relative; width: 20px; height: 20px");
            builder.AddAttribute(13, "class", "me-3 mr-3");
            builder.AddAttribute(14, ScopeAttribute, true);
            builder.OpenComponent<SfSpinner>(16);
            builder.AddAttribute(17, "Visible", true);
            builder.AddAttribute(18, "Size", "20");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(20, "\n            CSV file generation is in progress.\n");

            // The counts line is added only once a total is known; e.g. ProcessedRecords 500 and
            // TotalRecords 2000 render as bold 500, " rows of ", bold 2000, " are ready".
            if (_csvGenerationProcessInfo.TotalRecords.HasValue)
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, ScopeAttribute, true);
                builder.OpenElement(24, "b");
                builder.AddAttribute(25, ScopeAttribute, true);
                builder.AddContent(26, _csvGenerationProcessInfo.ProcessedRecords);
                builder.CloseElement();
                builder.AddContent(27, " rows of ");
                builder.OpenElement(28, "b");
                builder.AddAttribute(29, ScopeAttribute, true);
                builder.AddContent(30, _csvGenerationProcessInfo.TotalRecords);
                builder.CloseElement();
                builder.AddContent(31, " are ready");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // The error block is always emitted and simply receives the current message, so it keeps
        // the same place in the tree whether or not an error is set.
        builder.OpenComponent<ErrorMessageBlock>(36);
        builder.AddAttribute(37, "ErrorMessage", _errorMessage);
        builder.CloseComponent();

        // Rows are ExpandoObject instances, so every column is addressed by its field name string
        // rather than by a typed property.
        builder.OpenComponent<SfGrid<ExpandoObject>>(39);
        builder.AddAttribute(40, "ID", ComponentID);
        builder.AddAttribute(41, "AllowFiltering", EnableColumnFiltering);
        // Sorting is turned off while row drag-and-drop is allowed, which leaves rows in the order
        // given by the row order number column used as the default order further down.
        builder.AddAttribute(42, "AllowSorting", !AllowRowDragAndDrop);
        builder.AddAttribute(43, "AllowSelection", true);
        // Paging is on only when grouping is off, paging is requested and drag-and-drop is off;
        // e.g. EnableGrouping false, AllowPaging true, AllowRowDragAndDrop false gives true, while
        // turning on grouping or drag-and-drop gives false whatever AllowPaging says.
        builder.AddAttribute(44, "AllowPaging", !EnableGrouping && AllowPaging && !AllowRowDragAndDrop);
        builder.AddAttribute(45, "EnableHover", true);
        builder.AddAttribute(46, "AllowGrouping", EnableGrouping);
        builder.AddAttribute(47, "AllowExcelExport", AllowExport);
        builder.AddAttribute(48, "AllowPdfExport", AllowExport);
        builder.AddAttribute(49, "EnableVirtualization", EnableVirtualization);
        builder.AddAttribute(50, "EnableVirtualMaskRow", EnableVirtualMaskRow);
        builder.AddAttribute(51, "Height", Height);
        builder.AddAttribute(52, "RowHeight", RowHeight);
        builder.AddAttribute(53, "ClipMode", ClipMode);
        builder.AddAttribute(54, "ShowColumnChooser", ShowColumnChooser);
        builder.AddAttribute(55, "EnableAdaptiveUI", true);
        // Small screens get the vertical row layout and all others the horizontal one.
        builder.AddAttribute(56, "RowRenderingMode", IsRenderedForSmallScreen ? RowDirection.Vertical : RowDirection.Horizontal);
        // The cast to object picks the general AddAttribute overload, so the toolbar item list is
        // passed through as a plain value.
        builder.AddAttribute(57, "Toolbar", (object)GetToolbarItems());
        builder.AddAttribute(58, "AllowTextWrap", AutoWrapContentText);
        builder.AddAttribute(59, "AllowRowDragAndDrop", AllowRowDragAndDrop);
        // All nested grid configuration (settings, data manager, events, columns, templates,
        // aggregates) is supplied through this one child-content fragment, which runs when the
        // grid renders its children.
        builder.AddAttribute(60, "ChildContent", (RenderFragment)(gridBuilder =>
        {
            gridBuilder.OpenComponent<GridTextWrapSettings>(62);
            gridBuilder.AddAttribute(63, "WrapMode", Syncfusion.Blazor.Grids.WrapMode.Content);
            gridBuilder.CloseComponent();

            gridBuilder.OpenComponent<GridGroupSettings>(65);
            // ShowGroupedColumn false hides a column from the rows once it is used for grouping,
            // since its value already appears in each group caption.
            gridBuilder.AddAttribute(66, "Columns", _groupColumns);
            gridBuilder.AddAttribute(67, "ShowDropArea", ShowGroupArea);
            gridBuilder.AddAttribute(68, "ShowGroupedColumn", false);
            // Builds each group caption from the header text, falling back to the field name when
            // the header is empty, titleized, then the group key and row count; e.g. field Status
            // with key Open and 7 rows shows "Status: Open (Count: 7)".
            gridBuilder.AddAttribute(69, "CaptionTemplate", (RenderFragment<object>)(context => captionBuilder =>
            {
                var item = context as CaptionTemplateContext;
                var headerText = item.HeaderText;
                if (string.IsNullOrEmpty(headerText))
                {
                    headerText = item.Field;
                }

                captionBuilder.OpenElement(72, "div");
                captionBuilder.AddAttribute(73, "class", "d-flex");
                captionBuilder.AddAttribute(74, ScopeAttribute, true);
                captionBuilder.OpenElement(76, "div");
                captionBuilder.AddAttribute(77, ScopeAttribute, true);
                captionBuilder.AddContent(79, headerText?.Titleize());
                captionBuilder.AddContent(80, ": ");
                captionBuilder.AddContent(81, item.Key);
                captionBuilder.AddContent(82, " ");
                captionBuilder.OpenElement(83, "span");
                captionBuilder.AddAttribute(84, "class", "ms-2");
                captionBuilder.AddAttribute(85, ScopeAttribute, true);
                captionBuilder.AddContent(86, "(Count: ");
                captionBuilder.AddContent(87, item.Count);
                captionBuilder.AddContent(88, ")");
                captionBuilder.CloseElement();
                captionBuilder.CloseElement();

                captionBuilder.OpenElement(91, "div");
                captionBuilder.AddAttribute(92, "class", "ms-4");
                captionBuilder.AddAttribute(93, ScopeAttribute, true);
                // Group buttons are optional; each configured entry yields one flat button whose
                // click passes the caption context and the button's index to GroupButtonClick.
                if (DataGridGroupButtonConfigurations != null)
                {
                    for (var index = 0; index < DataGridGroupButtonConfigurations.Length; index++)
                    {
                        // Copies the loop counter into a fresh variable per iteration; the click
                        // lambda and the text fragment run later, and capturing index itself would
                        // give every button the counter's final value, which equals the array
                        // length.
                        var buttonNumber = index;
                        captionBuilder.OpenComponent<SfButton>(96);
                        captionBuilder.AddAttribute(97, "IconCss", DataGridGroupButtonConfigurations[buttonNumber].ButtonIconCss);
                        captionBuilder.AddAttribute(98, "CssClass", "e-flat");
                        captionBuilder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GroupButtonClick(item, buttonNumber)));
                        captionBuilder.AddAttribute(100, "ChildContent", (RenderFragment)(buttonBuilder =>
                        {
                            buttonBuilder.AddContent(101, DataGridGroupButtonConfigurations[buttonNumber].ButtonText);
                        }));
                        captionBuilder.CloseComponent();
                    }
                }
                captionBuilder.CloseElement();
                captionBuilder.CloseElement();
            }));
            gridBuilder.CloseComponent();

            // Row selection allows several rows and persists across data reloads, which relies on
            // the hidden _id column declared as primary key below.
            gridBuilder.OpenComponent<GridSelectionSettings>(108);
            gridBuilder.AddAttribute(109, "Mode", Syncfusion.Blazor.Grids.SelectionMode.Row);
            gridBuilder.AddAttribute(110, "PersistSelection", true);
            gridBuilder.AddAttribute(111, "Type", Syncfusion.Blazor.Grids.SelectionType.Multiple);
            gridBuilder.CloseComponent();

            // Rows are loaded in CustomAdaptor mode: the nested CustomDataGridAdaptor receives the
            // column set, store and list names, pre-filters, archive options, sort defaults and
            // transformer it uses to fetch data.
            gridBuilder.OpenComponent<SfDataManager>(113);
            gridBuilder.AddAttribute(114, "Adaptor", Adaptors.CustomAdaptor);
            gridBuilder.AddAttribute(115, "ChildContent", (RenderFragment)(dataBuilder =>
            {
                dataBuilder.OpenComponent<CustomDataGridAdaptor>(117);
                dataBuilder.AddAttribute(118, "DataColumns", (IEnumerable<GridColumnModel>)DataColumns);
                dataBuilder.AddAttribute(119, "DataStoreName", DataStoreName);
                dataBuilder.AddAttribute(120, "DataListName", DataListName);
                dataBuilder.AddAttribute(121, "DataListNameForEdit", DataListNameForEdit);
                dataBuilder.AddAttribute(122, "PreFilters", Filters);
                dataBuilder.AddAttribute(123, "IncludeArchivedRecords", IncludeArchivedRecords);
                dataBuilder.AddAttribute(124, "HasIsArchivedColumn", _hasIsArchivedColumn);
                dataBuilder.AddAttribute(125, "RecordsBeforeDeleted", EventCallback.Factory.Create<RecordsBeforeDeleteEventArgs>(this, RecordsBeforeDeleted));
                // With drag-and-drop allowed the default order column is the row order number
                // column, so rows come back in their dragged order; otherwise the first column of
                // the initial sort is used.
                dataBuilder.AddAttribute(126, "DefaultOrderColumn", AllowRowDragAndDrop ? RowsDragAndDropSpecification.RowOrderNumberColumnName : GetInitialSortingFirstColumnName());
                dataBuilder.AddAttribute(127, "DefaultOrderDirection", GetFirstReadOrderDirection());
                dataBuilder.AddAttribute(128, "SortableCalculatedColumns", SortableCalculatedColumns);
                dataBuilder.AddAttribute(129, "BestEffortDateParsing", BestEffortDateParsing);
                dataBuilder.AddAttribute(130, "DataTransformer", (object)DataTransformer);
                dataBuilder.AddAttribute(131, "MessagePublisher", MessagePublisher);
                // The reference is assigned after this subtree renders, so CustomDataGridAdapter
                // is null until the first render has completed.
                dataBuilder.AddComponentReferenceCapture(132, value => CustomDataGridAdapter = (CustomDataGridAdaptor)value);
                dataBuilder.CloseComponent();
            }));
            gridBuilder.CloseComponent();

            gridBuilder.OpenComponent<GridPageSettings>(135);
            // Page size comes from SafePageSize, and PageSizes supplies the sizes offered in the
            // pager.
            gridBuilder.AddAttribute(136, "PageSize", SafePageSize);
            gridBuilder.AddAttribute(137, "PageSizes", (object)PageSizes);
            gridBuilder.CloseComponent();

            // Edit settings are emitted only for editable grids; in read-only mode the grid gets
            // no add, edit or delete configuration at all.
            if (!ReadOnly)
            {
                gridBuilder.OpenComponent<GridEditSettings>(140);
                gridBuilder.AddAttribute(141, "AllowAdding", true);
                gridBuilder.AddAttribute(142, "AllowEditing", true);
                gridBuilder.AddAttribute(143, "AllowDeleting", true);
                // Double-click opens the editor only when no double-click command IDs are
                // configured, so a configured double-click command does not also open the edit
                // dialog.
                gridBuilder.AddAttribute(144, "AllowEditOnDblClick", string.IsNullOrEmpty(DoubleClickCommandIDs));
                // Editing happens in a dialog whose header and body come from the templates below,
                // with dialog options taken from _addEditDialogSettings.
                gridBuilder.AddAttribute(145, "Mode", Syncfusion.Blazor.Grids.EditMode.Dialog);
                gridBuilder.AddAttribute(146, "Dialog", _addEditDialogSettings);
                gridBuilder.AddAttribute(147, "HeaderTemplate", (RenderFragment<object>)(context => headerBuilder =>
                {
                    headerBuilder.AddContent(149, GetEditOneTitle(context as ExpandoObject));
                }));
                gridBuilder.AddAttribute(151, "Template", (RenderFragment<object>)(context => templateBuilder =>
                {
                    // The record's _id decides which form is shown: without an _id the row is new
                    // and AddOne is rendered, with one EditOne is rendered for that record.
                    var record = context as ExpandoObject;
                    var id = record.OrEmpty().Any(x => x.Key == "_id")
                        ? SafeDictionaryValues.GetSafeStringValue(record, "_id")
                        : null;
                    // In the edit branch id is non-empty, so recordID there always equals the
                    // record's own _id; the generated GUID arises only when id is empty, which is
                    // the add branch.
                    var recordID = !StringFunctions.IsNullOrEmpty(id) ? id : Guid.NewGuid().ToString();

                    if (StringFunctions.IsNullOrEmpty(id))
                    {
                        // The add and edit forms share the same before-save, saved, validation and
                        // cancel callbacks, so those handlers serve both paths.
                        templateBuilder.OpenComponent<AddOne<string>>(154);
                        templateBuilder.AddAttribute(155, "ShowDataColumnsInGridColumns", AddFields);
                        templateBuilder.AddAttribute(156, "DataStoreName", DataStoreName);
                        templateBuilder.AddAttribute(157, "DataListName", DataListName);
                        templateBuilder.AddAttribute(158, "DataListNameForEdit", DataListNameForEdit);
                        templateBuilder.AddAttribute(159, "ShowCancel", true);
                        templateBuilder.AddAttribute(160, "DefaultValues", DefaultValues);
                        templateBuilder.AddAttribute(161, "RecordBeforeSave", EventCallback.Factory.Create<RecordBeforeSaveEventArgs>(this, HandleRecordBeforeSave));
                        templateBuilder.AddAttribute(162, "RecordSaved", EventCallback.Factory.Create<RecordSavedEventArgs>(this, HandleRecordSaved));
                        templateBuilder.AddAttribute(163, "BeforeDisplaySubmittedFormValidationErrors", EventCallback.Factory.Create<BeforeDisplaySubmittedFormValidationErrorsEventArgs>(this, BeforeDisplaySubmittedFormValidationErrorsInEditor));
                        templateBuilder.AddAttribute(164, "WysiwygToolbarItems", EffectiveWysiwygToolbarItems);
                        templateBuilder.AddAttribute(165, "AddressBlockModels", AddressBlockModels);
                        templateBuilder.AddAttribute(166, "FieldSecuritySpecifications", GridColumnSecuritySpecifications);
                        templateBuilder.AddAttribute(167, "Canceled", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCanceled));
                        templateBuilder.AddAttribute(168, "FriendlyIDDisplayNameOverride", FriendlyIDDisplayNameOverride);
                        templateBuilder.AddAttribute(169, "FriendlyIDCalculator", FriendlyIDCalculator);
                        templateBuilder.AddAttribute(170, "AfterFormFieldsBeforeCommandButtonsTemplate", (object)AddOneAfterFormFieldsBeforeCommandButtonsTemplate);
                        // Keeps the live add form in _addOne; the edit branch stores its form
                        // separately in _editOne.
                        templateBuilder.AddComponentReferenceCapture(171, value => _addOne = (AddOne<string>)value);
                        templateBuilder.CloseComponent();
                    }
                    else
                    {
                        templateBuilder.OpenComponent<EditOne<string>>(174);
                        // Unlike the add form, the edit form receives EditFields rather than
                        // AddFields, plus the fieldset grouping option and the default-value
                        // selection flag.
                        templateBuilder.AddAttribute(175, "ShowDataColumnsInGridColumns", this.EditFields);
                        templateBuilder.AddAttribute(176, "ShouldIgnoreFieldsetGroupingConvention", ShouldIgnoreFieldsetGroupingConventionForEditFields);
                        templateBuilder.AddAttribute(177, "DataStoreName", DataStoreName);
                        templateBuilder.AddAttribute(178, "DataListName", DataListName);
                        templateBuilder.AddAttribute(179, "DataListNameForEdit", DataListNameForEdit);
                        templateBuilder.AddAttribute(180, "RecordID", recordID);
                        templateBuilder.AddAttribute(181, "ShowCancel", true);
                        templateBuilder.AddAttribute(182, "DefaultValues", DefaultValues);
                        templateBuilder.AddAttribute(183, "RecordBeforeSave", EventCallback.Factory.Create<RecordBeforeSaveEventArgs>(this, HandleRecordBeforeSave));
                        templateBuilder.AddAttribute(184, "RecordSaved", EventCallback.Factory.Create<RecordSavedEventArgs>(this, HandleRecordSaved));
                        templateBuilder.AddAttribute(185, "BeforeDisplaySubmittedFormValidationErrors", EventCallback.Factory.Create<BeforeDisplaySubmittedFormValidationErrorsEventArgs>(this, BeforeDisplaySubmittedFormValidationErrorsInEditor));
                        templateBuilder.AddAttribute(186, "WysiwygToolbarItems", EffectiveWysiwygToolbarItems);
                        templateBuilder.AddAttribute(187, "AddressBlockModels", AddressBlockModels);
                        templateBuilder.AddAttribute(188, "FieldSecuritySpecifications", GridColumnSecuritySpecifications);
                        templateBuilder.AddAttribute(189, "Canceled", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCanceled));
                        templateBuilder.AddAttribute(190, "AllowDefaultValueSelection", AllowDefaultValueSelectionForDLDropdown);
                        templateBuilder.AddAttribute(191, "FriendlyIDDisplayNameOverride", FriendlyIDDisplayNameOverride);
                        templateBuilder.AddAttribute(192, "FriendlyIDCalculator", FriendlyIDCalculator);
                        templateBuilder.AddAttribute(193, "AfterFormFieldsBeforeCommandButtonsTemplate", (object)EditOneAfterFormFieldsBeforeCommandButtonsTemplate);
                        templateBuilder.AddComponentReferenceCapture(194, value => _editOne = (EditOne<string>)value);
                        templateBuilder.CloseComponent();
                    }
                }));
                // An empty footer template renders nothing in the dialog footer; the forms supply
                // their own cancel button through ShowCancel.
                gridBuilder.AddAttribute(197, "FooterTemplate", (RenderFragment<object>)(context => footerBuilder => { }));
                gridBuilder.CloseComponent();
            }

            gridBuilder.OpenComponent<GridFilterSettings>(200);
            // The filter bar applies a typed filter only when the user presses Enter, not on every
            // keystroke.
            gridBuilder.AddAttribute(201, "Mode", Syncfusion.Blazor.Grids.FilterBarMode.OnEnter);
            gridBuilder.CloseComponent();

            // Connects grid events to this component's handlers; the grid's OnDataBound goes to
            // BeforeDataBound and its DataBound event to OnGridDataBound.
            gridBuilder.OpenComponent<GridEvents<ExpandoObject>>(203);
            gridBuilder.AddAttribute(204, "OnDataBound", EventCallback.Factory.Create<BeforeDataBoundArgs<ExpandoObject>>(this, BeforeDataBound));
            gridBuilder.AddAttribute(205, "DataBound", EventCallback.Factory.Create<object>(this, OnGridDataBound));
            gridBuilder.AddAttribute(206, "CommandClicked", EventCallback.Factory.Create<CommandClickEventArgs<ExpandoObject>>(this, HandleCommandClicked));
            gridBuilder.AddAttribute(207, "OnRecordDoubleClick", EventCallback.Factory.Create<RecordDoubleClickEventArgs<ExpandoObject>>(this, HandleRowDoubleClicked));
            gridBuilder.AddAttribute(208, "RowSelected", EventCallback.Factory.Create<RowSelectEventArgs<ExpandoObject>>(this, HandleRowSelected));
            gridBuilder.AddAttribute(209, "RowDeselecting", EventCallback.Factory.Create<RowDeselectEventArgs<ExpandoObject>>(this, HandleRowDeselecting));
            gridBuilder.AddAttribute(210, "OnActionBegin", EventCallback.Factory.Create<ActionEventArgs<ExpandoObject>>(this, HandleActionBegin));
            gridBuilder.AddAttribute(211, "OnActionFailure", EventCallback.Factory.Create<FailureEventArgs>(this, HandleActionFailure));
            gridBuilder.AddAttribute(212, "OnActionComplete", EventCallback.Factory.Create<ActionEventArgs<ExpandoObject>>(this, HandleActionComplete));
            gridBuilder.AddAttribute(213, "QueryCellInfo", EventCallback.Factory.Create<QueryCellInfoEventArgs<ExpandoObject>>(this, CustomizeCell));
            gridBuilder.AddAttribute(214, "OnBeginEdit", EventCallback.Factory.Create<BeginEditArgs<ExpandoObject>>(this, BeginEditRecord));
            gridBuilder.AddAttribute(215, "RowDeleted", EventCallback.Factory.Create<RowDeletedEventArgs<ExpandoObject>>(this, HandleRecordDeleted));
            gridBuilder.AddAttribute(216, "RowDropped", EventCallback.Factory.Create<RowDroppedEventArgs<ExpandoObject>>(this, OnRowDropped));
            gridBuilder.AddAttribute(217, "RowDataBound", EventCallback.Factory.Create<RowDataBoundEventArgs<ExpandoObject>>(this, OnRowDataBound));
            gridBuilder.AddAttribute(218, "OnToolbarClick", EventCallback.Factory.Create<ToolbarClickEventArgs>(this, HandleToolbarClick));
            gridBuilder.CloseComponent();

            gridBuilder.OpenComponent<GridColumns>(220);
            gridBuilder.AddAttribute(221, "ChildContent", (RenderFragment)(columnsBuilder =>
            {
                // An extra leading command column is added only when data columns exist and
                // first-column custom commands are configured; it cannot be sorted, filtered,
                // grouped or picked in the column chooser.
                if (HasDataColumns && HasCustomCommandsInFirstColumn)
                {
                    columnsBuilder.OpenComponent<GridColumn>(224);
                    columnsBuilder.AddAttribute(225, "HeaderText", FirstColumnGridCustomCommandHeaderText);
                    columnsBuilder.AddAttribute(226, "AutoFit", true);
                    columnsBuilder.AddAttribute(227, "TextAlign", GridTextAlign.Right);
                    columnsBuilder.AddAttribute(228, "AllowSorting", false);
                    columnsBuilder.AddAttribute(229, "AllowFiltering", false);
                    columnsBuilder.AddAttribute(230, "ShowInColumnChooser", false);
                    columnsBuilder.AddAttribute(231, "AllowGrouping", false);
                    columnsBuilder.AddAttribute(232, "HeaderTemplate", ColumnHeaderTemplate(
                        FirstColumnGridCustomCommandHeaderText,
                        () => GetHeaderTooltipText(FirstColumnGridCustomCommandHeaderText, FirstColumnGridCustomCommandHeaderText)));
                    columnsBuilder.AddAttribute(250, "ChildContent", (RenderFragment)(commandColumnBuilder =>
                    {
                        commandColumnBuilder.OpenComponent<GridCommandColumns>(252);
                        commandColumnBuilder.AddAttribute(253, "ChildContent", (RenderFragment)(commandsBuilder =>
                        {
                            AddCustomCommandColumns(commandsBuilder, FirstColumnGridCustomCommandSpecifications);
                        }));
                        commandColumnBuilder.CloseComponent();
                    }));
                    columnsBuilder.CloseComponent();
                }

                // Each data column yields at most one grid column; the branch is chosen by name
                // first, then visibility, then type.
                foreach (var column in ((IEnumerable<GridColumnModel>)DataColumns).OrEmpty())
                {
                    // A calculated column can never be searched or filtered, and can be sorted
                    // only if it also matches a sortable calculated column; e.g. calculated and
                    // listed gives AllowSorting true, calculated but not listed gives false, a
                    // plain column gives true.
                    var isCalculated = CalculatedColumns.OrEmpty().Any(definition => IsCalculatedColumnFor(column, definition));
                    var isSortableCalculated = SortableCalculatedColumns.OrEmpty().Any(sortableColumn => IsSortableCalculatedColumnFor(column, sortableColumn));
                    var allowColumnSorting = !isCalculated || isSortableCalculated;
                    var columnHeaderText = GetColumnHeaderText(column);
                    // Header text and tooltip are computed once per column here and captured by
                    // the header template, instead of being recomputed each time the header
                    // renders.
                    var headerTooltipText = GetHeaderTooltipText(column);
                    var headerTemplate = ColumnHeaderTemplate(columnHeaderText, () => headerTooltipText);

                    // The _id column is added whatever its Visible setting, as a hidden,
                    // zero-width primary key kept out of the column chooser; the grid identifies
                    // rows by it for persisted selection and editing.
                    if (column.Name == "_id")
                    {
                        columnsBuilder.OpenComponent<GridColumn>(266);
                        columnsBuilder.AddAttribute(267, "Field", column.Name);
                        columnsBuilder.AddAttribute(268, "Type", GridColumnType.String);
                        columnsBuilder.AddAttribute(269, "IsPrimaryKey", true);
                        columnsBuilder.AddAttribute(270, "Visible", false);
                        columnsBuilder.AddAttribute(271, "ShowInColumnChooser", false);
                        columnsBuilder.AddAttribute(272, "Width", "0");
                        columnsBuilder.CloseComponent();
                    }
                    else if (column.Visible || column.Name == "FriendlyID")
                    {
                        // Date-time and local-date columns share this branch; their grid type is
                        // String, and the cell template receives the format used to display each
                        // value.
                        if (column.Type.IsDateTime() || column.Type.IsLocalDate())
                        {
                            // A blank or whitespace-only format falls back to MM/dd/yyyy.
                            var columnFormat = string.IsNullOrWhiteSpace(column.Format) ? "MM/dd/yyyy" : column.Format;

                            columnsBuilder.OpenComponent<GridColumn>(275);
                            columnsBuilder.AddAttribute(276, "AllowSorting", allowColumnSorting);
                            columnsBuilder.AddAttribute(277, "AllowSearching", !isCalculated);
                            columnsBuilder.AddAttribute(278, "AllowFiltering", !isCalculated);
                            columnsBuilder.AddAttribute(279, "Field", column.Name);
                            columnsBuilder.AddAttribute(280, "TextAlign", column.Align);
                            columnsBuilder.AddAttribute(281, "HeaderText", columnHeaderText);
                            columnsBuilder.AddAttribute(282, "Format", columnFormat);
                            columnsBuilder.AddAttribute(283, "Type", GridColumnType.String);
                            columnsBuilder.AddAttribute(284, "Width", column.Width);
                            columnsBuilder.AddAttribute(285, "Visible", column.Visible);
                            columnsBuilder.AddAttribute(286, "HeaderTemplate", headerTemplate);
                            columnsBuilder.AddAttribute(304, "Template", (RenderFragment<object>)(context => RenderDateColumnCell(column, columnFormat, context)));
                            columnsBuilder.AddAttribute(309, "FilterTemplate", (RenderFragment<object>)(context => RenderDateColumnFilter(column, context)));
                            columnsBuilder.CloseComponent();
                        }
                        else if (column.Type.IsBoolean())
                        {
                            // Unlike the other branches, boolean columns leave AllowFiltering
                            // unset, even when the column is calculated, while still supplying a
                            // custom filter template.
                            columnsBuilder.OpenComponent<GridColumn>(337);
                            columnsBuilder.AddAttribute(338, "AllowSorting", allowColumnSorting);
                            columnsBuilder.AddAttribute(339, "AllowSearching", !isCalculated);
                            columnsBuilder.AddAttribute(340, "Field", column.Name);
                            columnsBuilder.AddAttribute(341, "TextAlign", column.Align);
                            columnsBuilder.AddAttribute(342, "Width", column.Width);
                            columnsBuilder.AddAttribute(343, "Format", column.Format);
                            columnsBuilder.AddAttribute(344, "Visible", column.Visible);
                            columnsBuilder.AddAttribute(345, "HeaderText", columnHeaderText);
                            columnsBuilder.AddAttribute(346, "HeaderTemplate", headerTemplate);
                            columnsBuilder.AddAttribute(364, "Template", (RenderFragment<object>)(context => RenderBooleanColumnCell(column, context)));
                            columnsBuilder.AddAttribute(371, "FilterTemplate", (RenderFragment<object>)(context => RenderBooleanColumnFilter(column, context)));
                            columnsBuilder.CloseComponent();
                        }
                        else
                        {
                            // A cell template is created only when a template specification exists
                            // for the column name; otherwise template stays null and the grid
                            // shows the field value itself, with HTML encoding controlled per
                            // column by DisableHtmlEncode.
                            var columnTemplateSpec = GetTemplateSpecificationForColumn(column.Name);
                            RenderFragment<object> template = null;

                            if (columnTemplateSpec != null)
                            {
                                template = context => RenderColumnCell(column, columnTemplateSpec, context);
                            }

                            columnsBuilder.OpenComponent<GridColumn>(407);
                            columnsBuilder.AddAttribute(408, "AllowSorting", allowColumnSorting);
                            columnsBuilder.AddAttribute(409, "AllowSearching", !isCalculated);
                            columnsBuilder.AddAttribute(410, "AllowFiltering", !isCalculated);
                            // The object cast lets a possibly null template pass through the
                            // general AddAttribute overload.
                            columnsBuilder.AddAttribute(411, "Template", (object)template);
                            columnsBuilder.AddAttribute(412, "Field", column.Name);
                            columnsBuilder.AddAttribute(413, "Type", GridColumnType.String);
                            columnsBuilder.AddAttribute(414, "TextAlign", column.Align);
                            columnsBuilder.AddAttribute(415, "Format", column.Format);
                            columnsBuilder.AddAttribute(416, "Width", column.Width);
                            columnsBuilder.AddAttribute(417, "Visible", column.Visible);
                            columnsBuilder.AddAttribute(418, "HeaderText", columnHeaderText);
                            columnsBuilder.AddAttribute(419, "DisableHtmlEncode", column.DisableHtmlEncode);
                            columnsBuilder.AddAttribute(420, "HeaderTemplate", headerTemplate);
                            columnsBuilder.AddAttribute(438, "FilterTemplate", (RenderFragment<object>)(context => RenderColumnFilter(column, context)));
                            columnsBuilder.CloseComponent();
                        }
                    }
                }

                // The actions column is added when the grid is editable or any sidebar,
                // file-manager or custom command feature is on; a read-only grid with none of
                // these gets no actions column.
                if (HasDataColumns)
                {
                    if (!ReadOnly || EnableFullRecordInSidebar || EnableRecordFilesManager || EnableRecordSidebar || GridCustomCommandSpecifications.OrEmpty().Any())
                    {
                        columnsBuilder.OpenComponent<GridColumn>(465);
                        columnsBuilder.AddAttribute(466, "HeaderText", "Actions");
                        // CommandColumnWidth is a pixel count, e.g. 120 becomes "120px".
                        columnsBuilder.AddAttribute(467, "Width", $"{CommandColumnWidth}px");
                        columnsBuilder.AddAttribute(468, "AllowSorting", false);
                        columnsBuilder.AddAttribute(469, "AllowFiltering", false);
                        columnsBuilder.AddAttribute(470, "ShowInColumnChooser", false);
                        columnsBuilder.AddAttribute(471, "AllowGrouping", false);
                        columnsBuilder.AddAttribute(472, "HeaderTemplate", ColumnHeaderTemplate("Actions", () => GetHeaderTooltipText("Actions", "Actions")));
                        columnsBuilder.AddAttribute(484, "ChildContent", (RenderFragment)(actionColumnBuilder =>
                        {
                            actionColumnBuilder.OpenComponent<GridCommandColumns>(486);
                            actionColumnBuilder.AddAttribute(487, "ChildContent", (RenderFragment)(commandsBuilder =>
                            {
                                // Buttons appear in this order: custom commands, then Edit and
                                // Delete when listed in EditModeButtonsOrDefault, then Save and
                                // Cancel, which are added for every editable grid, then the
                                // sidebar and file-manager buttons.
                                AddCustomCommandColumns(commandsBuilder, GridCustomCommandSpecifications);

                                if (!ReadOnly)
                                {
                                    if (EditModeButtonsOrDefault.Contains(GridEditModeButton.Edit))
                                    {
                                        commandsBuilder.OpenComponent<GridCommandColumn>(498);
                                        commandsBuilder.AddAttribute(499, "Type", CommandButtonType.Edit);
                                        commandsBuilder.AddAttribute(500, "ButtonOption", new CommandButtonOptions { IconCss = "e-icons e-edit", CssClass = "e-flat" });
                                        commandsBuilder.CloseComponent();
                                    }

                                    if (EditModeButtonsOrDefault.Contains(GridEditModeButton.Delete))
                                    {
                                        commandsBuilder.OpenComponent<GridCommandColumn>(503);
                                        commandsBuilder.AddAttribute(504, "Type", CommandButtonType.Delete);
                                        commandsBuilder.AddAttribute(505, "ButtonOption", new CommandButtonOptions { IconCss = "e-icons e-delete", CssClass = "e-flat" });
                                        commandsBuilder.CloseComponent();
                                    }

                                    commandsBuilder.OpenComponent<GridCommandColumn>(508);
                                    commandsBuilder.AddAttribute(509, "Type", CommandButtonType.Save);
                                    commandsBuilder.AddAttribute(510, "ButtonOption", new CommandButtonOptions { IconCss = "e-icons e-save", CssClass = "e-flat" });
                                    commandsBuilder.CloseComponent();

                                    commandsBuilder.OpenComponent<GridCommandColumn>(512);
                                    commandsBuilder.AddAttribute(513, "Type", CommandButtonType.Cancel);
                                    commandsBuilder.AddAttribute(514, "ButtonOption", new CommandButtonOptions { IconCss = "e-icons e-cancel-icon", CssClass = "e-flat" });
                                    commandsBuilder.CloseComponent();
                                }

                                if (EnableRecordSidebar)
                                {
                                    // Both this button and the file-manager button have type None,
                                    // so their IDs ViewMore and ManageFiles are what tells them
                                    // apart from each other and from custom commands.
                                    commandsBuilder.OpenComponent<GridCommandColumn>(518);
                                    commandsBuilder.AddAttribute(519, "Type", CommandButtonType.None);
                                    commandsBuilder.AddAttribute(520, "Title", ShowFullRecordCommandTitle);
                                    commandsBuilder.AddAttribute(521, "ID", "ViewMore");
                                    commandsBuilder.AddAttribute(522, "ButtonOption", new CommandButtonOptions { IconCss = "fa fa-ellipsis-h" });
                                    commandsBuilder.CloseComponent();
                                }

                                if (EnableRecordFilesManager)
                                {
                                    commandsBuilder.OpenComponent<GridCommandColumn>(526);
                                    commandsBuilder.AddAttribute(527, "Type", CommandButtonType.None);
                                    commandsBuilder.AddAttribute(528, "Title", ManageRecordFilesCommandTitle);
                                    commandsBuilder.AddAttribute(529, "ID", "ManageFiles");
                                    commandsBuilder.AddAttribute(530, "ButtonOption", new CommandButtonOptions { IconCss = "fas fa-folder" });
                                    commandsBuilder.CloseComponent();
                                }
                            }));
                            actionColumnBuilder.CloseComponent();
                        }));
                        columnsBuilder.CloseComponent();
                    }
                }
            }));
            gridBuilder.CloseComponent();

            // At most one GridTemplates block is emitted: with both a detail template and an empty
            // message, with only the detail template, or with only the empty message; with
            // neither, no templates block is added.
            if (DetailTemplate != null && !string.IsNullOrEmpty(EmptyMessage))
            {
                gridBuilder.OpenComponent<GridTemplates>(538);
                gridBuilder.AddAttribute(539, "DetailTemplate", (RenderFragment<object>)(context => detailBuilder =>
                {
                    // Each row's context is cast to ExpandoObject before it is handed to the
                    // caller-supplied DetailTemplate.
                    detailBuilder.AddContent(540, DetailTemplate(context as ExpandoObject));
                }));
                gridBuilder.AddAttribute(541, "EmptyRecordTemplate", (RenderFragment<EmptyRecordTemplateContext>)(context => emptyBuilder =>
                {
                    emptyBuilder.OpenElement(543, "span");
                    emptyBuilder.AddAttribute(544, ScopeAttribute, true);
                    emptyBuilder.AddContent(545, EmptyMessage);
                    emptyBuilder.CloseElement();
                }));
                gridBuilder.CloseComponent();
            }
            else if (DetailTemplate != null)
            {
                gridBuilder.OpenComponent<GridTemplates>(549);
                gridBuilder.AddAttribute(550, "DetailTemplate", (RenderFragment<object>)(context => detailBuilder =>
                {
                    detailBuilder.AddContent(551, DetailTemplate(context as ExpandoObject));
                }));
                gridBuilder.CloseComponent();
            }
            else if (!string.IsNullOrEmpty(EmptyMessage))
            {
                gridBuilder.OpenComponent<GridTemplates>(554);
                gridBuilder.AddAttribute(555, "EmptyRecordTemplate", (RenderFragment<EmptyRecordTemplateContext>)(context => emptyBuilder =>
                {
                    emptyBuilder.OpenElement(557, "span");
                    emptyBuilder.AddAttribute(558, ScopeAttribute, true);
                    emptyBuilder.AddContent(559, EmptyMessage);
                    emptyBuilder.CloseElement();
                }));
                gridBuilder.CloseComponent();
            }

            // Aggregates are added only when specifications exist; each specification becomes its
            // own GridAggregate holding a single aggregate column, so two specifications give two
            // footer rows.
            if (GridAggregateColumnSpecifications.OrEmpty().Any())
            {
                gridBuilder.OpenComponent<GridAggregates>(564);
                gridBuilder.AddAttribute(565, "ChildContent", (RenderFragment)(aggregatesBuilder =>
                {
                    foreach (var spec in GridAggregateColumnSpecifications.OrEmpty())
                    {
                        // A specification without TemplateFunc leaves the footer template null, so
                        // that column's aggregate uses the grid's default footer.
                        RenderFragment<object> template = spec.TemplateFunc == null
                            ? null
                            : context => spec.TemplateFunc(context);

                        aggregatesBuilder.OpenComponent<GridAggregate>(568);
                        aggregatesBuilder.AddAttribute(569, "ChildContent", (RenderFragment)(aggregateBuilder =>
                        {
                            aggregateBuilder.OpenComponent<GridAggregateColumns>(571);
                            aggregateBuilder.AddAttribute(572, "ChildContent", (RenderFragment)(aggregateColumnsBuilder =>
                            {
                                aggregateColumnsBuilder.OpenComponent<GridAggregateColumn>(574);
                                aggregateColumnsBuilder.AddAttribute(575, "Field", spec.ColumnName);
                                aggregateColumnsBuilder.AddAttribute(576, "Type", (object)spec.AggregateType);
                                aggregateColumnsBuilder.AddAttribute(577, "FooterTemplate", (object)template);
                                aggregateColumnsBuilder.AddAttribute(578, "Format", spec.Format);
                                aggregateColumnsBuilder.CloseComponent();
                            }));
                            aggregateBuilder.CloseComponent();
                        }));
                        aggregatesBuilder.CloseComponent();
                    }
                }));
                gridBuilder.CloseComponent();
            }
        }));
        // TheGrid is assigned after the grid renders; the delete-selected dialog content reads
        // TheGrid.SelectedRecords, so that content depends on the grid having rendered first.
        builder.AddComponentReferenceCapture(585, value => TheGrid = (SfGrid<ExpandoObject>)value);
        builder.CloseComponent();

        // Extra CSS from _commandRowStateCss is injected as a style element only when it is
        // non-empty.
        if (!string.IsNullOrEmpty(_commandRowStateCss))
        {
            builder.OpenElement(588, "style");
            builder.AddAttribute(589, ScopeAttribute, true);
            builder.AddContent(591, _commandRowStateCss);
            builder.CloseElement();
        }

        // The raw markup carries the scope attribute literally, matching ScopeAttribute.
        if (_visibleColumnsNotFound)
        {
            builder.AddMarkupContent(596, "<p class=\"visiblecolnotfound\" b-w4g6ah2gcc> Visible columns not found.</p>\n");
        }

        // Single-row delete confirmation. Visible is fixed to false and not bound, so showing it
        // has to go through the captured DeleteRowConfirmationDialog reference; the message names
        // SelectedRow's FriendlyID, or nothing when SelectedRow is null.
        builder.OpenComponent<SfDialog>(598);
        builder.AddAttribute(599, "ID", "delete-row-confirmation-dialog");
        builder.AddAttribute(600, "CssClass", _cssClassDataListName);
        builder.AddAttribute(601, "Width", "400px");
        builder.AddAttribute(602, "Visible", false);
        builder.AddAttribute(603, "ShowCloseIcon", true);
        builder.AddAttribute(604, "IsModal", true);
        builder.AddAttribute(605, "ChildContent", (RenderFragment)(dialogBuilder =>
        {
            dialogBuilder.OpenComponent<DialogEvents>(607);
            dialogBuilder.AddAttribute(608, "Closed", EventCallback.Factory.Create<DialogCloseEventArgs>(this, DialogClosed));
            dialogBuilder.CloseComponent();

            dialogBuilder.OpenComponent<DialogTemplates>(610);
            dialogBuilder.AddAttribute(611, "Header", (RenderFragment)(headerBuilder => headerBuilder.AddContent(612, " Delete Record")));
            dialogBuilder.AddAttribute(613, "Content", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.AddContent(614, "Are you sure you want to delete record '");
                contentBuilder.AddContent(615, SelectedRow?.FriendlyID);
                contentBuilder.AddContent(616, "' ?");
            }));
            dialogBuilder.CloseComponent();

            dialogBuilder.OpenComponent<DialogButtons>(618);
            dialogBuilder.AddAttribute(619, "ChildContent", (RenderFragment)(buttonsBuilder =>
            {
                buttonsBuilder.OpenComponent<DialogButton>(621);
                // OK goes to DeleteConfirmed and Cancel to CancelDelete, while any closing of the
                // dialog raises Closed, handled by DialogClosed.
                buttonsBuilder.AddAttribute(622, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteConfirmed));
                buttonsBuilder.AddAttribute(623, "Content", "OK");
                buttonsBuilder.AddAttribute(624, "IsPrimary", true);
                buttonsBuilder.CloseComponent();

                buttonsBuilder.OpenComponent<DialogButton>(626);
                buttonsBuilder.AddAttribute(627, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDelete));
                buttonsBuilder.AddAttribute(628, "Content", "Cancel");
                buttonsBuilder.CloseComponent();
            }));
            dialogBuilder.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(631, value => DeleteRowConfirmationDialog = (SfDialog)value);
        builder.CloseComponent();

        // Delete-all confirmation for the filtered rows: its OK button stays disabled while
        // _isDeleteAllConfirmed is false, and the text box reports every keystroke to
        // HandleDeleteConfirmPrompt through OnInput.
        builder.OpenComponent<SfDialog>(633);
        builder.AddAttribute(634, "ID", "delete-all-confirmation-dialog");
        builder.AddAttribute(635, "CssClass", _cssClassDataListName);
        builder.AddAttribute(636, "Width", "400px");
        builder.AddAttribute(637, "Visible", false);
        builder.AddAttribute(638, "ShowCloseIcon", true);
        builder.AddAttribute(639, "IsModal", true);
        builder.AddAttribute(640, "ChildContent", (RenderFragment)(dialogBuilder =>
        {
            dialogBuilder.OpenComponent<DialogEvents>(642);
            dialogBuilder.AddAttribute(643, "Closed", EventCallback.Factory.Create<DialogCloseEventArgs>(this, DeleteAllDialogClosed));
            dialogBuilder.CloseComponent();

            dialogBuilder.OpenComponent<DialogTemplates>(645);
            dialogBuilder.AddAttribute(646, "Header", (RenderFragment)(headerBuilder => headerBuilder.AddContent(647, " Delete Records")));
            dialogBuilder.AddAttribute(648, "Content", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenElement(650, "div");
                contentBuilder.AddAttribute(651, "class", "row");
                contentBuilder.AddAttribute(652, ScopeAttribute, true);
                contentBuilder.AddMarkupContent(654, "<div class=\"col-12 p-2\" b-w4g6ah2gcc>Are you sure you want to DELETE the filtered rows?</div>\n");
                contentBuilder.AddMarkupContent(655, "<div class=\"col-12 p-2\" b-w4g6ah2gcc>\n    To confirm this action, please type \"YES\":\n</div>\n");
                contentBuilder.OpenElement(656, "div");
                contentBuilder.AddAttribute(657, "class", "col-12 p-2");
                contentBuilder.AddAttribute(658, ScopeAttribute, true);
                contentBuilder.OpenComponent<SfTextBox>(660);
                contentBuilder.AddAttribute(661, "ID", "delete-confirm-prompt");
                contentBuilder.AddAttribute(662, "OnInput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleDeleteConfirmPrompt));
                // Value, ValueChanged and ValueExpression together bind the prompt text two-way to
                // _deleteConfirmationPromptValue, alongside the OnInput handler.
                contentBuilder.AddAttribute(663, "Value", _deleteConfirmationPromptValue);
                contentBuilder.AddAttribute(664, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _deleteConfirmationPromptValue = value));
                contentBuilder.AddAttribute(665, "ValueExpression", (Expression<Func<string>>)(() => _deleteConfirmationPromptValue));
                contentBuilder.AddComponentReferenceCapture(666, value => DeleteAllConfirmationTextBox = (SfTextBox)value);
                contentBuilder.CloseComponent();
                contentBuilder.CloseElement();
                contentBuilder.CloseElement();
            }));
            dialogBuilder.CloseComponent();

            dialogBuilder.OpenComponent<DialogButtons>(671);
            dialogBuilder.AddAttribute(672, "ChildContent", (RenderFragment)(buttonsBuilder =>
            {
                buttonsBuilder.OpenComponent<DialogButton>(674);
                buttonsBuilder.AddAttribute(675, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteAllConfirmed));
                // Disabled is the inverse of _isDeleteAllConfirmed, so the OK button is enabled
                // only once the typed confirmation has set that flag.
                buttonsBuilder.AddAttribute(676, "Disabled", !_isDeleteAllConfirmed);
                buttonsBuilder.AddAttribute(677, "Content", "OK");
                buttonsBuilder.AddAttribute(678, "IsPrimary", true);
                buttonsBuilder.AddAttribute(679, "CssClass", "delete-all-ok");
                buttonsBuilder.CloseComponent();

                buttonsBuilder.OpenComponent<DialogButton>(681);
                buttonsBuilder.AddAttribute(682, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteAll));
                buttonsBuilder.AddAttribute(683, "Content", "Cancel");
                buttonsBuilder.CloseComponent();
            }));
            dialogBuilder.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(686, value => DeleteAllConfirmationDialog = (SfDialog)value);
        builder.CloseComponent();

        builder.OpenComponent<SfDialog>(688);
        builder.AddAttribute(689, "ID", "delete-selected-confirmation-dialog");
        builder.AddAttribute(690, "CssClass", _cssClassDataListName);
        builder.AddAttribute(691, "Width", "400px");
        builder.AddAttribute(692, "Visible", false);
        builder.AddAttribute(693, "ShowCloseIcon", true);
        builder.AddAttribute(694, "IsModal", true);
        builder.AddAttribute(695, "ChildContent", (RenderFragment)(dialogBuilder =>
        {
            dialogBuilder.OpenComponent<DialogEvents>(697);
            dialogBuilder.AddAttribute(698, "Closed", EventCallback.Factory.Create<DialogCloseEventArgs>(this, DeleteAllDialogClosed));
            dialogBuilder.CloseComponent();

            dialogBuilder.OpenComponent<DialogTemplates>(700);
            dialogBuilder.AddAttribute(701, "Header", (RenderFragment)(headerBuilder => headerBuilder.AddContent(702, " Delete Records")));
            dialogBuilder.AddAttribute(703, "Content", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenElement(705, "div");
                contentBuilder.AddAttribute(706, "class", "row");
                contentBuilder.AddAttribute(707, ScopeAttribute, true);
                contentBuilder.OpenElement(709, "div");
                contentBuilder.AddAttribute(710, "class", "col-12 p-2");
                contentBuilder.AddAttribute(711, ScopeAttribute, true);
                contentBuilder.AddContent(712, "Are you sure you want to DELETE the ");
                // The count is read from TheGrid when the content renders; two selected records
                // give "2 selected rows", one gives "1 selected row".
                contentBuilder.AddContent(713, TheGrid.SelectedRecords.Count());
                contentBuilder.AddContent(714, " selected ");
                contentBuilder.AddContent(715, TheGrid.SelectedRecords.Count() > 1 ? "row".Pluralize() : "row");
                contentBuilder.AddContent(716, "?");
                contentBuilder.CloseElement();
                contentBuilder.CloseElement();
            }));
            dialogBuilder.CloseComponent();

            dialogBuilder.OpenComponent<DialogButtons>(720);
            dialogBuilder.AddAttribute(721, "ChildContent", (RenderFragment)(buttonsBuilder =>
            {
                buttonsBuilder.OpenComponent<DialogButton>(723);
                buttonsBuilder.AddAttribute(724, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteSelectedConfirmed));
                buttonsBuilder.AddAttribute(725, "Content", "OK");
                buttonsBuilder.AddAttribute(726, "IsPrimary", true);
                buttonsBuilder.AddAttribute(727, "CssClass", "delete-selected-ok");
                buttonsBuilder.CloseComponent();

                buttonsBuilder.OpenComponent<DialogButton>(729);
                buttonsBuilder.AddAttribute(730, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteSelected));
                buttonsBuilder.AddAttribute(731, "Content", "Cancel");
                buttonsBuilder.CloseComponent();
            }));
            dialogBuilder.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(734, value => DeleteSelectedConfirmationDialog = (SfDialog)value);
        builder.CloseComponent();

        // Record sidebar sliding over the .grid-content element from the right, with a backdrop;
        // IsOpen is bound two-way to ShowRecordSidebar, so closing it from the component also
        // clears the flag.
        builder.OpenComponent<SfSidebar>(736);
        builder.AddAttribute(737, "ID", "sidebar");
        builder.AddAttribute(738, "Target", ".grid-content");
        builder.AddAttribute(739, "Position", SidebarPosition.Right);
        builder.AddAttribute(740, "Type", SidebarType.Over);
        builder.AddAttribute(741, "ShowBackdrop", true);
        builder.AddAttribute(742, "IsOpen", ShowRecordSidebar);
        builder.AddAttribute(743, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, value => ShowRecordSidebar = value));
        builder.AddAttribute(744, "ChildContent", (RenderFragment)(sidebarBuilder =>
        {
            // Content is built only while the sidebar is open, which is the only time SelectedRow
            // is read here for its FriendlyID and ID.
            if (ShowRecordSidebar)
            {
                sidebarBuilder.OpenElement(747, "div");
                sidebarBuilder.AddAttribute(748, "class", "d-flex flex-column h-100 p-3");
                sidebarBuilder.AddAttribute(749, ScopeAttribute, true);

                sidebarBuilder.OpenElement(751, "div");
                sidebarBuilder.AddAttribute(752, "class", "d-flex justify-content-between mb-3");
                sidebarBuilder.AddAttribute(753, ScopeAttribute, true);
                sidebarBuilder.OpenElement(755, "div");
                sidebarBuilder.AddAttribute(756, "class", "h5 m-0");
                sidebarBuilder.AddAttribute(757, ScopeAttribute, true);
                sidebarBuilder.AddContent(758, SelectedRow.FriendlyID);
                sidebarBuilder.CloseElement();
                sidebarBuilder.OpenElement(760, "button");
                sidebarBuilder.AddAttribute(761, "type", "button");
                sidebarBuilder.AddAttribute(762, "class", "close");
                sidebarBuilder.AddAttribute(763, "aria-label", "Close");
                sidebarBuilder.AddAttribute(764, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseSideBar));
                sidebarBuilder.AddAttribute(765, ScopeAttribute, true);
                sidebarBuilder.AddMarkupContent(767, "<span aria-hidden=\"true\" b-w4g6ah2gcc>&times;</span>\n");
                sidebarBuilder.CloseElement();
                sidebarBuilder.CloseElement();

                sidebarBuilder.OpenElement(770, "div");
                sidebarBuilder.AddAttribute(771, "class", "flex-grow-1 sidebar-content");
                sidebarBuilder.AddAttribute(772, ScopeAttribute, true);
                sidebarBuilder.OpenComponent<SfTab>(774);
                sidebarBuilder.AddAttribute(775, "CssClass", "b3-tab");
                // Tab content loads on demand, so each tab's content is created when that tab is
                // first selected.
                sidebarBuilder.AddAttribute(776, "LoadOn", ContentLoad.Demand);
                sidebarBuilder.AddAttribute(777, "ChildContent", (RenderFragment)(tabBuilder =>
                {
                    tabBuilder.OpenComponent<TabItems>(779);
                    tabBuilder.AddAttribute(780, "ChildContent", (RenderFragment)(tabItemsBuilder =>
                    {
                        // The Record tab appears only with EnableFullRecordInSidebar and shows the
                        // selected record by its ID.
                        if (EnableFullRecordInSidebar)
                        {
                            tabItemsBuilder.OpenComponent<TabItem>(783);
                            tabItemsBuilder.AddAttribute(784, "HeaderTemplate", (RenderFragment)(headerBuilder => headerBuilder.AddContent(785, "Record")));
                            tabItemsBuilder.AddAttribute(786, "ContentTemplate", (RenderFragment)(contentBuilder =>
                            {
                                contentBuilder.OpenComponent<CreateOneRecord<string>>(788);
                                contentBuilder.AddAttribute(789, "ID", SelectedRow.ID);
                                contentBuilder.AddAttribute(790, "DataStoreName", DataStoreName);
                                contentBuilder.AddAttribute(791, "DataListName", DataListName);
                                contentBuilder.CloseComponent();
                            }));
                            tabItemsBuilder.CloseComponent();
                        }

                        if (SidebarCustomTab2 != null)
                        {
                            // The custom tab fragment receives SelectedRow and is added after the
                            // Record tab.
                            tabItemsBuilder.AddContent(795, SidebarCustomTab2(SelectedRow));
                        }
                    }));
                    tabBuilder.CloseComponent();
                }));
                sidebarBuilder.CloseComponent();
                sidebarBuilder.CloseElement();

                sidebarBuilder.OpenElement(800, "div");
                sidebarBuilder.AddAttribute(801, ScopeAttribute, true);
                // Both this footer button and the header close button call CloseSideBar.
                sidebarBuilder.OpenComponent<SfButton>(803);
                sidebarBuilder.AddAttribute(804, "Content", "Close");
                sidebarBuilder.AddAttribute(805, "IsPrimary", true);
                sidebarBuilder.AddAttribute(806, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseSideBar));
                sidebarBuilder.AddAttribute(807, "CssClass", "px-3 mt-3");
                sidebarBuilder.CloseComponent();
                sidebarBuilder.CloseElement();

                sidebarBuilder.CloseElement();
            }
        }));
        builder.AddComponentReferenceCapture(812, value => Sidebar = (SfSidebar)value);
        builder.CloseComponent();

        // File-manager dialog; Visible is bound two-way to ShowManageRecordFilesDialog, and its
        // content is created only while that flag is true, so SelectedRow is read only then.
        builder.OpenComponent<SfDialog>(814);
        builder.AddAttribute(815, "ID", "data-record-file-manager");
        builder.AddAttribute(816, "Width", "800px");
        builder.AddAttribute(817, "Height", "600px");
        builder.AddAttribute(818, "IsModal", true);
        builder.AddAttribute(819, "Visible", ShowManageRecordFilesDialog);
        builder.AddAttribute(820, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowManageRecordFilesDialog = value));
        builder.AddAttribute(821, "ChildContent", (RenderFragment)(dialogBuilder =>
        {
            if (ShowManageRecordFilesDialog)
            {
                dialogBuilder.OpenElement(824, "div");
                dialogBuilder.AddAttribute(825, "class", "d-flex align-items-start py-2");
                dialogBuilder.AddAttribute(826, ScopeAttribute, true);
                dialogBuilder.OpenElement(828, "div");
                dialogBuilder.AddAttribute(829, "class", "flex-fill h5");
                dialogBuilder.AddAttribute(830, ScopeAttribute, true);
                dialogBuilder.AddContent(831, " ");
                dialogBuilder.AddContent(832, SelectedRow.FriendlyID);
                dialogBuilder.AddContent(833, " ");
                dialogBuilder.CloseElement();
                dialogBuilder.OpenElement(835, "button");
                dialogBuilder.AddAttribute(836, "type", "button");
                dialogBuilder.AddAttribute(837, "class", "close");
                dialogBuilder.AddAttribute(838, "aria-label", "Close");
                // The header close button calls CloseDataRecordFileManagerDialog.
                dialogBuilder.AddAttribute(839, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDataRecordFileManagerDialog));
                dialogBuilder.AddAttribute(840, ScopeAttribute, true);
                dialogBuilder.AddMarkupContent(842, "<span aria-hidden=\"true\" b-w4g6ah2gcc>&times;</span>\n");
                dialogBuilder.CloseElement();
                dialogBuilder.CloseElement();

                dialogBuilder.OpenElement(845, "div");
                dialogBuilder.AddAttribute(846, "class", "record-content");
                dialogBuilder.AddAttribute(847, ScopeAttribute, true);
                dialogBuilder.OpenComponent<DataRecordFileManager>(849);
                dialogBuilder.AddAttribute(850, "DataStoreName", DataStoreName);
                // Removes every "dbo." occurrence from the list name before passing it on, e.g.
                // "dbo.Orders" becomes "Orders".
                dialogBuilder.AddAttribute(851, "DataListName", DataListName.Replace("dbo.", string.Empty));
                dialogBuilder.AddAttribute(852, "RecordID", SelectedRow.ID);
                dialogBuilder.AddAttribute(853, "NotesServiceUrl", NotesServiceUrl);
                dialogBuilder.CloseComponent();
                dialogBuilder.CloseElement();
            }
        }));
        builder.AddComponentReferenceCapture(857, value => ManageRecordFilesDialog = (SfDialog)value);
        builder.CloseComponent();

        builder.CloseElement();

        // Builds a header fragment: with EnableHeaderTooltips on, the header text is wrapped in a
        // tooltip whose content comes from calling tooltipText when the header renders, otherwise
        // it is a plain span. Every header shares the same sequence numbers because they all come
        // from this one call site.
        RenderFragment<object> ColumnHeaderTemplate(string headerText, Func<string> tooltipText) => context => headerBuilder =>
        {
            if (EnableHeaderTooltips)
            {
                headerBuilder.OpenComponent<SfTooltip>(235);
                headerBuilder.AddAttribute(236, "Content", tooltipText());
                headerBuilder.AddAttribute(237, "ChildContent", (RenderFragment)(tooltipBuilder =>
                {
                    tooltipBuilder.OpenElement(239, "span");
                    tooltipBuilder.AddAttribute(240, ScopeAttribute, true);
                    tooltipBuilder.AddContent(241, headerText);
                    tooltipBuilder.CloseElement();
                }));
                headerBuilder.CloseComponent();
            }
            else
            {
                headerBuilder.OpenElement(245, "span");
                headerBuilder.AddAttribute(246, ScopeAttribute, true);
                headerBuilder.AddContent(247, headerText);
                headerBuilder.CloseElement();
            }
        };

        // Emits one command button of type None per specification, carrying the specification ID
        // and command text; the CSS class joins GetCommandButtonCssClass(ID) and CommandButtonCSS
        // with a space, e.g. "cmd-a" and "e-flat" give "cmd-a e-flat", and the title comes from
        // GetCommandAccessibleLabel.
        void AddCustomCommandColumns(RenderTreeBuilder commandsBuilder, IEnumerable<GridCustomCommandSpecification<TDataListIdentifierType>> specifications)
        {
            foreach (var specification in specifications.OrEmpty())
            {
                commandsBuilder.OpenComponent<GridCommandColumn>(256);
                commandsBuilder.AddAttribute(257, "ID", specification.ID);
                commandsBuilder.AddAttribute(258, "Type", CommandButtonType.None);
                commandsBuilder.AddAttribute(259, "ButtonOption", new CommandButtonOptions
                {
                    IconCss = specification.CommandIconCSS,
                    CssClass = GetCommandButtonCssClass(specification.ID) + " " + specification.CommandButtonCSS,
                    Content = specification.CommandText
                });
                commandsBuilder.AddAttribute(260, "Title", GetCommandAccessibleLabel(specification.TooltipText, specification.CommandText));
                commandsBuilder.CloseComponent();
            }
        }
    }
}
