/*
 * Builds the component's markup on every render. A wrapper div carries load and keyboard state and
 * holds an export progress banner, an error block, an accessible grid label and the Syncfusion
 * grid, followed by three delete confirmation dialogs, a record sidebar and a file manager dialog.
 * Rows reach the grid as ExpandoObject records through CustomDataGridAdaptor, and the columns,
 * command buttons and add or edit forms are chosen from parameters and DataColumns at render time.
 * User actions leave through grid events and button callbacks to the component's handler methods.
 * References to TheGrid, the dialogs, Sidebar, the adaptor and the forms are captured here and are
 * filled only after a render has run.
 */
using TELTATRO.Common.DynamicComponent;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.CRUD.Core.Extensions;
using TELTATRO.CRUD.UI.Components.Events;
using TELTATRO.CRUD.UI.Components.Helpers;
using TELTATRO.CRUD.UI.Components.Model;
using TELTATRO.Data.Core.Dictionaries;
using TELTATRO.UI.Components;

using Humanizer;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

using Syncfusion.Blazor;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Data;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Spinner;

using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;

namespace TELTATRO.CRUD.UI.Components;

public partial class DataGrid<TDataListIdentifierType> : ComponentBase, IDynamicComponent, IAsyncDisposable
{
    /// <summary>What line breaks in date and yes/no cell texts become; blank leaves them.</summary>
    [Parameter] public string? ReplaceNewlinesWith { get; set; }

    /// <summary>
    /// Emits the whole UI in one pass and runs again on each render. Every branch reads the current
    /// field and parameter values, so changing a flag such as ReadOnly or EnableGrouping and
    /// re-rendering rebuilds the affected columns and settings. The first integer in each builder
    /// call is the frame's sequence number. Blazor's diff uses it to match frames between renders,
    /// so these values stay fixed literals even inside loops, where each iteration reuses the same
    /// numbers.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The wrapper div exposes component state to CSS and scripts through data attributes. Key
        // presses from the grid inside it bubble up to it.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", WrapperCssClass);
        // data-is-loaded is always written, as the string "true" or "false", so a selector can
        // test for either state.
        __builder.AddAttribute(2, "data-is-loaded", _isLoaded ? "true" : "false");
        // In Blazor an attribute whose value is null is not rendered at all.
        // data-enter-runs-row-command is therefore present, with the value "true", only when
        // RunsRowActionOnEnter is set, and absent otherwise rather than present as "false".
        __builder.AddAttribute(3, "data-enter-runs-row-command", RunsRowActionOnEnter ? "true" : null);
        // Every keydown raised inside the wrapper, including one from a focused grid cell, reaches
        // HandleGridWrapperKeyDown. The callback is created against this component, so the
        // component re-renders after the handler finishes.
        __builder.AddAttribute(4, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleGridWrapperKeyDown));
        // _wrapperElement is assigned once the element exists in the DOM. During the first render
        // it still holds a default ElementReference, and it becomes usable from the after-render
        // stage onward.
        __builder.AddElementReferenceCapture(6, (__value) => {
            _wrapperElement = __value;
        }
        );
        __builder.AddMarkupContent(7, "\r\n\r\n");
        // The progress banner exists only while _csvGenerationProcessInfo reports an export in
        // progress. Clearing that flag and re-rendering removes the banner.
        if (_csvGenerationProcessInfo.CsvGenerationIsInProgress)
        {
            __builder.AddContent(8, "        ");
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "alert alert-info mb-3");
            __builder.AddMarkupContent(12, "\r\n            ");
            __builder.OpenElement(13, "span");
            __builder.AddAttribute(14, "style", "position: relative; width: 20px; height: 20px");
            __builder.AddAttribute(15, "class", "me-3 mr-3");
            __builder.AddMarkupContent(17, "\r\n                ");
            // The relatively positioned 20 by 20 span gives the 20-pixel spinner a fixed box
            // beside the message text, separated from it by the margin classes.
            __builder.OpenComponent<SfSpinner>(18);
            __builder.AddAttribute(19, "Visible", true);
            __builder.AddAttribute(20, "Size", "20");
            __builder.CloseComponent();
            __builder.AddMarkupContent(21, "\r\n            ");
            __builder.CloseElement();
            __builder.AddMarkupContent(22, "\r\n            CSV file generation is in progress.\r\n");
            // Row counts are shown only once TotalRecords has a value; until then only the generic
            // message appears. With ProcessedRecords at 250 and TotalRecords at 1000, the line
            // reads "250 rows of 1000 are ready".
            if (_csvGenerationProcessInfo.TotalRecords.HasValue)
            {
                __builder.AddContent(23, "                ");
                __builder.OpenElement(24, "div");
                __builder.OpenElement(26, "b");
                __builder.AddContent(28, _csvGenerationProcessInfo.ProcessedRecords);
                __builder.CloseElement();
                __builder.AddContent(29, " rows of ");
                __builder.OpenElement(30, "b");
                __builder.AddContent(32, _csvGenerationProcessInfo.TotalRecords);
                __builder.CloseElement();
                __builder.AddContent(33, " are ready");
                __builder.CloseElement();
                __builder.AddMarkupContent(34, "\r\n");
            }
            __builder.AddContent(35, "        ");
            __builder.CloseElement();
            __builder.AddMarkupContent(36, "\r\n");
        }
        __builder.AddMarkupContent(37, "\r\n    ");
        // ErrorMessageBlock receives _errorMessage on each render. Setting that field and
        // re-rendering is how a failure becomes visible above the grid.
        __builder.OpenComponent<ErrorMessageBlock>(38);
        __builder.AddAttribute(39, "ErrorMessage", _errorMessage);
        __builder.CloseComponent();
        __builder.AddMarkupContent(40, "\r\n\r\n    ");
        // An empty div with the grid role carries the accessible name from GridAccessibleName. Its
        // id is ComponentID plus "-a11y", so a ComponentID of "orders" gives "orders-a11y".
        __builder.OpenElement(41, "div");
        __builder.AddAttribute(42, "role", "grid");
        __builder.AddAttribute(43, "id", ComponentID + "-a11y");
        __builder.AddAttribute(44, "aria-label", GridAccessibleName);
        __builder.CloseElement();
        __builder.AddMarkupContent(46, "\r\n    ");
        // The grid is typed on ExpandoObject, so each row is a dynamic property bag whose keys
        // match the DataColumns names. That is why the columns below bind by Field name strings
        // rather than by typed expressions.
        __builder.OpenComponent<SfGrid<ExpandoObject>>(47);
        __builder.AddAttribute(48, "ID", ComponentID);
        __builder.AddAttribute(49, "AllowFiltering", EnableColumnFiltering);
        // Row drag and drop turns sorting off. Ordering is then left to the row order column
        // handed to the adaptor as DefaultOrderColumn further down.
        __builder.AddAttribute(50, "AllowSorting", !AllowRowDragAndDrop);
        __builder.AddAttribute(51, "AllowSelection", true);
        // Paging needs all three conditions to hold. With EnableGrouping false, AllowPaging true
        // and AllowRowDragAndDrop true the result is false, so a drag-and-drop grid shows its rows
        // without a pager. Turning grouping on also removes paging, whatever AllowPaging says.
        __builder.AddAttribute(52, "AllowPaging", !EnableGrouping && AllowPaging && !AllowRowDragAndDrop);
        __builder.AddAttribute(53, "EnableHover", true);
        __builder.AddAttribute(54, "AllowGrouping", EnableGrouping);
        __builder.AddAttribute(55, "AllowExcelExport", AllowExport);
        __builder.AddAttribute(56, "AllowPdfExport", AllowExport);
        // Virtualization and its mask rows follow their own parameters and are not tied to the
        // paging expression above.
        __builder.AddAttribute(57, "EnableVirtualization", EnableVirtualization);
        __builder.AddAttribute(58, "EnableVirtualMaskRow", EnableVirtualMaskRow);
        __builder.AddAttribute(59, "Height", Height);
        __builder.AddAttribute(60, "RowHeight", RowHeight);
        __builder.AddAttribute(61, "ClipMode", ClipMode);
        // ShowColumnChooser adds the chooser. The columns marked ShowInColumnChooser false below,
        // namely the checkbox column, the command columns and _id, never appear in it.
        __builder.AddAttribute(62, "ShowColumnChooser", ShowColumnChooser);
        __builder.AddAttribute(63, "EnableAdaptiveUI", true);
        // IsRenderedForSmallScreen switches rows to vertical rendering, so each record stacks its
        // cells. It is read on every render, so the layout follows changes to it.
        __builder.AddAttribute(64, "RowRenderingMode", IsRenderedForSmallScreen ? RowDirection.Vertical : RowDirection.Horizontal);
        // GetToolbarItems() is called on every render, so the toolbar reflects current state each
        // time. Clicks on its items arrive in HandleToolbarClick, which is wired in the events
        // block below.
        __builder.AddAttribute(65, "Toolbar", GetToolbarItems());
        __builder.AddAttribute(66, "AllowTextWrap", AutoWrapContentText);
        __builder.AddAttribute(67, "AllowRowDragAndDrop", AllowRowDragAndDrop);
        // Grid settings, the data source, event bindings and columns are declared as child
        // components inside this fragment. Apart from the group caption and cell templates, they
        // configure the enclosing grid rather than render markup of their own.
        __builder.AddAttribute(68, "ChildContent", (RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(69, "\r\n        ");
            __builder2.OpenComponent<GridTextWrapSettings>(70);
            __builder2.AddAttribute(71, "WrapMode", WrapMode.Content);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(72, "\r\n        ");
            __builder2.OpenComponent<GridGroupSettings>(73);
            // _groupColumns supplies the grouped fields. ShowGroupedColumn false hides a column
            // from the row area while rows are grouped by it, so its value then appears only in
            // the caption built below.
            __builder2.AddAttribute(74, "Columns", _groupColumns);
            __builder2.AddAttribute(75, "ShowDropArea", ShowGroupArea);
            __builder2.AddAttribute(76, "ShowGroupedColumn", false);
            // The caption template builds each group header. The context arrives as object and is
            // cast with as to CaptionTemplateContext. An empty HeaderText falls back to the field
            // name, and Humanizer's Titleize then formats it. For the field "order_status", the
            // key "Shipped" and 4 rows, the caption reads "Order Status: Shipped (Count: 4)".
            __builder2.AddAttribute(77, "CaptionTemplate", (RenderFragment<object>)((context) => (__builder3) => {
                __builder3.AddMarkupContent(78, "\r\n\r\n");
                var item = context as CaptionTemplateContext;
                var headerText = item.HeaderText;
                if (string.IsNullOrEmpty(headerText))
                {
                    headerText = item.Field;
                }

                __builder3.AddContent(79, "                    ");
                __builder3.OpenElement(80, "div");
                __builder3.AddAttribute(81, "class", "d-flex");
                __builder3.AddMarkupContent(83, "\r\n                        ");
                __builder3.OpenElement(84, "div");
                __builder3.AddMarkupContent(86, "\r\n                            ");
                __builder3.AddContent(87, headerText?.Titleize());
                __builder3.AddContent(88, ": ");
                __builder3.AddContent(89, item.Key);
                __builder3.AddContent(90, " ");
                __builder3.OpenElement(91, "span");
                __builder3.AddAttribute(92, "class", "ms-2");
                __builder3.AddContent(94, "(Count: ");
                __builder3.AddContent(95, item.Count);
                __builder3.AddContent(96, ")");
                __builder3.CloseElement();
                __builder3.AddMarkupContent(97, "\r\n                        ");
                __builder3.CloseElement();
                __builder3.AddMarkupContent(98, "\r\n                        ");
                __builder3.OpenElement(99, "div");
                __builder3.AddAttribute(100, "class", "ms-4");
                __builder3.AddMarkupContent(102, "\r\n");
                // When DataGridGroupButtonConfigurations is null, group captions carry no buttons.
                // Otherwise each configured entry becomes a flat button showing its ButtonText and
                // IconCss, repeated in every group caption.
                if (DataGridGroupButtonConfigurations != null)
                {
                    for (var index = 0; index < DataGridGroupButtonConfigurations.Length; index++)
                    {
                        // The loop index is copied because a for variable is a single variable
                        // shared by all iterations. Lambdas that captured index directly would all
                        // read its final value, which equals Length, so both the click handler and
                        // the button text lookup would index past the end of the array.
                        var buttonNumber = index;
                        __builder3.AddContent(103, "                                    ");
                        __builder3.OpenComponent<SfButton>(104);
                        __builder3.AddAttribute(105, "IconCss", DataGridGroupButtonConfigurations[buttonNumber].ButtonIconCss);
                        __builder3.AddAttribute(106, "CssClass", "e-flat");
                        // The click passes the whole caption context together with the button
                        // position. GroupButtonClick therefore learns both which group was
                        // involved, through its field and key, and which configured button was
                        // pressed.
                        __builder3.AddAttribute(107, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GroupButtonClick(item, buttonNumber)));
                        __builder3.AddAttribute(108, "ChildContent", (RenderFragment)((__builder4) => {
                            __builder4.AddContent(109, DataGridGroupButtonConfigurations[buttonNumber].ButtonText);
                        }
                        ));
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(110, "\r\n");
                    }
                }
                __builder3.AddMarkupContent(111, "\r\n                        ");
                __builder3.CloseElement();
                __builder3.AddMarkupContent(112, "\r\n                    ");
                __builder3.CloseElement();
                __builder3.AddMarkupContent(113, "\r\n");
                __builder3.AddContent(114, "            ");
            }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(115, "\r\n\r\n        ");
            // Row-mode selection with multiple selection and PersistSelection keeps selections
            // across paging, sorting and filtering. Persisting selection relies on the hidden _id
            // primary key column declared among the columns below.
            __builder2.OpenComponent<GridSelectionSettings>(116);
            __builder2.AddAttribute(117, "Mode", Syncfusion.Blazor.Grids.SelectionMode.Row);
            __builder2.AddAttribute(118, "PersistSelection", true);
            __builder2.AddAttribute(119, "Type", SelectionType.Multiple);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(120, "\r\n\r\n        ");
            // The grid's data comes through the custom adaptor mode. SfDataManager hands its data
            // operations to the CustomDataGridAdaptor child declared inside it.
            __builder2.OpenComponent<SfDataManager>(121);
            __builder2.AddAttribute(122, "Adaptor", Adaptors.CustomAdaptor);
            __builder2.AddAttribute(123, "ChildContent", (RenderFragment)((__builder3) => {
                __builder3.AddMarkupContent(124, "\r\n            ");
                // The adaptor receives the column definitions, the store and list names, Filters
                // under the parameter name PreFilters, the archived-record settings, the sortable
                // calculated columns, date parsing, the data transformer and the message
                // publisher. A change to any of these takes effect on the next render.
                __builder3.OpenComponent<CustomDataGridAdaptor>(125);
                __builder3.AddAttribute(126, "DataColumns", DataColumns);
                __builder3.AddAttribute(127, "DataStoreName", DataStoreName);
                __builder3.AddAttribute(128, "DataListName", DataListName);
                __builder3.AddAttribute(129, "DataListNameForEdit", DataListNameForEdit);
                __builder3.AddAttribute(130, "PreFilters", Filters);
                __builder3.AddAttribute(131, "IncludeArchivedRecords", IncludeArchivedRecords);
                __builder3.AddAttribute(132, "HasIsArchivedColumn", _hasIsArchivedColumn);
                // RecordsBeforeDeleted is an EventCallback created against this component, so when
                // the adaptor raises it the component re-renders after the handler completes.
                __builder3.AddAttribute(133, "RecordsBeforeDeleted", EventCallback.Factory.Create<RecordsBeforeDeleteEventArgs>(this, RecordsBeforeDeleted));
                // With drag and drop on, the default order column is
                // RowsDragAndDropSpecification.RowOrderNumberColumnName, which pairs with sorting
                // being disabled above. Otherwise it is the first column from
                // GetInitialSortingFirstColumnName. In both cases the direction comes from
                // GetFirstReadOrderDirection.
                __builder3.AddAttribute(134, "DefaultOrderColumn", AllowRowDragAndDrop ? RowsDragAndDropSpecification.RowOrderNumberColumnName : GetInitialSortingFirstColumnName());
                __builder3.AddAttribute(135, "DefaultOrderDirection", GetFirstReadOrderDirection());
                __builder3.AddAttribute(136, "SortableCalculatedColumns", SortableCalculatedColumns);
                __builder3.AddAttribute(137, "BestEffortDateParsing", BestEffortDateParsing);
                __builder3.AddAttribute(138, "DataTransformer", DataTransformer);
                __builder3.AddAttribute(139, "MessagePublisher", MessagePublisher);
                // The adaptor instance is stored in CustomDataGridAdapter after it renders. It
                // stays unset until the grid's child content has rendered once.
                __builder3.AddComponentReferenceCapture(140, (__value) => {
                    CustomDataGridAdapter = (CustomDataGridAdaptor)__value;
                }
                );
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(141, "\r\n        ");
            }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(142, "\r\n\r\n        ");
            __builder2.OpenComponent<GridPageSettings>(143);
            // Page settings are emitted even when paging is off. SafePageSize and PageSizes take
            // effect only when the AllowPaging expression on the grid is true.
            __builder2.AddAttribute(144, "PageSize", SafePageSize);
            __builder2.AddAttribute(145, "PageSizes", PageSizes);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(146, "\r\n\r\n");
            // Editing exists only when ReadOnly is false. A read-only grid gets no edit settings
            // at all, and the built-in edit, delete, save and cancel buttons in the actions column
            // are withheld as well.
            if (!ReadOnly)
            {
                __builder2.AddContent(147, "            ");
                __builder2.OpenComponent<GridEditSettings>(148);
                __builder2.AddAttribute(149, "AllowAdding", true);
                __builder2.AddAttribute(150, "AllowEditing", true);
                __builder2.AddAttribute(151, "AllowDeleting", true);
                // AllowsEditOnDoubleClick decides whether a double click opens the edit dialog.
                // Double clicks still reach HandleRowDoubleClicked through OnRecordDoubleClick
                // whatever this flag says.
                __builder2.AddAttribute(152, "AllowEditOnDblClick", AllowsEditOnDoubleClick);
                // Adding and editing both happen in a dialog configured by _addEditDialogSettings.
                // The header, body and footer templates replace the grid's generated dialog
                // content with the component's own forms.
                __builder2.AddAttribute(153, "Mode", EditMode.Dialog);
                __builder2.AddAttribute(154, "Dialog", _addEditDialogSettings);
                __builder2.AddAttribute(155, "HeaderTemplate", (RenderFragment<object>)((context) => (__builder3) => {
                    __builder3.AddMarkupContent(156, "\r\n                    ");
                    // One header template serves both adding and editing. The context is cast with
                    // as, so GetEditOneTitle receives null if the context is not an ExpandoObject.
                    __builder3.AddContent(157, GetEditOneTitle(context as ExpandoObject));
                    __builder3.AddMarkupContent(158, "\r\n                ");
                }
                ));
                __builder2.AddAttribute(159, "Template", (RenderFragment<object>)((context) => (__builder3) => {
                    __builder3.AddMarkupContent(160, "\r\n");
                    var record = context as ExpandoObject;

                    // A record without an _id key yields a null id. That id alone decides which
                    // form the dialog shows.
                    string? recordId = record.OrEmpty().Any(x => x.Key == "_id") ? record.GetSafeStringValue("_id") : null;

                    string recordKey = !recordId.IsNullOrEmpty() ? recordId : Guid.NewGuid().ToString();

                    // No id means adding, so AddOne renders with AddFields. An id means editing,
                    // so EditOne renders with EditFields and loads the record named by recordKey,
                    // which in that branch equals the _id value.
                    if (recordId.IsNullOrEmpty())
                    {
                        __builder3.AddContent(161, "                        ");
                        __builder3.OpenComponent<AddOne<string>>(162);
                        // AddFields and EditFields are both passed under
                        // ShowDataColumnsInGridColumns, so the add form and the edit form can list
                        // different fields.
                        __builder3.AddAttribute(163, "ShowDataColumnsInGridColumns", AddFields);
                        __builder3.AddAttribute(164, "DataStoreName", DataStoreName);
                        __builder3.AddAttribute(165, "DataListName", DataListName);
                        __builder3.AddAttribute(166, "DataListNameForEdit", DataListNameForEdit);
                        __builder3.AddAttribute(167, "ShowCancel", true);
                        __builder3.AddAttribute(168, "DefaultValues", DefaultValues);
                        // Both forms report through the same handlers: HandleRecordBeforeSave,
                        // HandleRecordSaved, BeforeDisplaySubmittedFormValidationErrorsInEditor
                        // and HandleCanceled. A change to any of these affects adding and editing
                        // alike.
                        __builder3.AddAttribute(169, "RecordBeforeSave", EventCallback.Factory.Create<RecordBeforeSaveEventArgs>(this, HandleRecordBeforeSave));
                        __builder3.AddAttribute(170, "RecordSaved", EventCallback.Factory.Create<RecordSavedEventArgs>(this, HandleRecordSaved));
                        __builder3.AddAttribute(171, "BeforeDisplaySubmittedFormValidationErrors", EventCallback.Factory.Create<BeforeDisplaySubmittedFormValidationErrorsEventArgs>(this, BeforeDisplaySubmittedFormValidationErrorsInEditor));
                        __builder3.AddAttribute(172, "WysiwygToolbarItems", EffectiveWysiwygToolbarItems);
                        __builder3.AddAttribute(173, "AddressBlockModels", AddressBlockModels);
                        // GridColumnSecuritySpecifications goes to both forms as
                        // FieldSecuritySpecifications, alongside the toolbar items, address blocks
                        // and friendly ID settings, so one set of parameters shapes both modes.
                        __builder3.AddAttribute(174, "FieldSecuritySpecifications", GridColumnSecuritySpecifications);
                        __builder3.AddAttribute(175, "Canceled", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCanceled));
                        __builder3.AddAttribute(176, "FriendlyIDDisplayNameOverride", FriendlyIDDisplayNameOverride);
                        __builder3.AddAttribute(177, "FriendlyIDCalculator", FriendlyIDCalculator);
                        // Only the add form receives AddOneValidationTiming. Only the edit form
                        // receives AllowDefaultValueSelectionForDLDropdown and
                        // ShouldIgnoreFieldsetGroupingConventionForEditFields, so these settings
                        // do not carry over between the two modes.
                        __builder3.AddAttribute(178, "ValidationTiming", AddOneValidationTiming);
                        __builder3.AddAttribute(179, "AfterFormFieldsBeforeCommandButtonsTemplate", AddOneAfterFormFieldsBeforeCommandButtonsTemplate);
                        // _addOne and _editOne hold the form rendered in their own branch. The
                        // field for the branch not taken is not cleared here and may still point
                        // at a form that is no longer rendered.
                        __builder3.AddComponentReferenceCapture(180, (__value) => {
                            _addOne = (AddOne<string>)__value;
                        }
                        );
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(181, "\r\n");
                    }
                    else
                    {
                        __builder3.AddContent(182, "                        ");
                        __builder3.OpenComponent<EditOne<string>>(183);
                        __builder3.AddAttribute(184, "ShowDataColumnsInGridColumns", EditFields);
                        __builder3.AddAttribute(185, "ShouldIgnoreFieldsetGroupingConvention", ShouldIgnoreFieldsetGroupingConventionForEditFields);
                        __builder3.AddAttribute(186, "DataStoreName", DataStoreName);
                        __builder3.AddAttribute(187, "DataListName", DataListName);
                        __builder3.AddAttribute(188, "DataListNameForEdit", DataListNameForEdit);
                        __builder3.AddAttribute(189, "RecordID", recordKey);
                        __builder3.AddAttribute(190, "ShowCancel", true);
                        __builder3.AddAttribute(191, "DefaultValues", DefaultValues);
                        __builder3.AddAttribute(192, "RecordBeforeSave", EventCallback.Factory.Create<RecordBeforeSaveEventArgs>(this, HandleRecordBeforeSave));
                        __builder3.AddAttribute(193, "RecordSaved", EventCallback.Factory.Create<RecordSavedEventArgs>(this, HandleRecordSaved));
                        __builder3.AddAttribute(194, "BeforeDisplaySubmittedFormValidationErrors", EventCallback.Factory.Create<BeforeDisplaySubmittedFormValidationErrorsEventArgs>(this, BeforeDisplaySubmittedFormValidationErrorsInEditor));
                        __builder3.AddAttribute(195, "WysiwygToolbarItems", EffectiveWysiwygToolbarItems);
                        __builder3.AddAttribute(196, "AddressBlockModels", AddressBlockModels);
                        __builder3.AddAttribute(197, "FieldSecuritySpecifications", GridColumnSecuritySpecifications);
                        __builder3.AddAttribute(198, "Canceled", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCanceled));
                        __builder3.AddAttribute(199, "AllowDefaultValueSelection", AllowDefaultValueSelectionForDLDropdown);
                        __builder3.AddAttribute(200, "FriendlyIDDisplayNameOverride", FriendlyIDDisplayNameOverride);
                        __builder3.AddAttribute(201, "FriendlyIDCalculator", FriendlyIDCalculator);
                        __builder3.AddAttribute(202, "AfterFormFieldsBeforeCommandButtonsTemplate", EditOneAfterFormFieldsBeforeCommandButtonsTemplate);
                        __builder3.AddComponentReferenceCapture(203, (__value) => {
                            _editOne = (EditOne<string>)__value;
                        }
                        );
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(204, "\r\n");
                    }
                    __builder3.AddContent(205, "                ");
                }
                ));
                // The footer template is empty, so nothing is rendered in the dialog footer from
                // it. The forms above show their own cancel control because ShowCancel is true.
                __builder2.AddAttribute(206, "FooterTemplate", (RenderFragment<object>)((context) => (__builder3) => {
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(207, "\r\n");
            }
            __builder2.AddContent(208, "        ");
            // A filter typed into the filter bar is applied when the user presses Enter rather
            // than on every keystroke.
            __builder2.OpenComponent<GridFilterSettings>(209);
            __builder2.AddAttribute(210, "Mode", FilterBarMode.OnEnter);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(211, "\r\n        ");
            // Every grid event goes to a method of this component. Each EventCallback is created
            // against this, so after any handler completes the component re-renders, refreshing
            // the dialogs, banners and sidebar that depend on fields the handlers set.
            __builder2.OpenComponent<GridEvents<ExpandoObject>>(212);
            // OnDataBound hands the fetched data to BeforeDataBound before it is bound, and
            // DataBound calls OnGridDataBound afterwards. QueryCellInfo calls CustomizeCell once
            // per rendered cell and RowDataBound calls OnRowDataBound once per row, so work placed
            // in those two handlers runs for every visible cell or row.
            __builder2.AddAttribute(213, "OnDataBound", EventCallback.Factory.Create<BeforeDataBoundArgs<ExpandoObject>>(this, BeforeDataBound));
            __builder2.AddAttribute(214, "DataBound", EventCallback.Factory.Create<object>(this, OnGridDataBound));
            __builder2.AddAttribute(215, "CommandClicked", EventCallback.Factory.Create<CommandClickEventArgs<ExpandoObject>>(this, HandleCommandClicked));
            __builder2.AddAttribute(216, "OnRecordDoubleClick", EventCallback.Factory.Create<RecordDoubleClickEventArgs<ExpandoObject>>(this, HandleRowDoubleClicked));
            __builder2.AddAttribute(217, "RowSelected", EventCallback.Factory.Create<RowSelectEventArgs<ExpandoObject>>(this, HandleRowSelected));
            // Selection changes arrive in three events: RowSelected when a row is selected,
            // RowDeselecting before a row loses selection, and RowDeselected after it has lost it.
            __builder2.AddAttribute(218, "RowDeselecting", EventCallback.Factory.Create<RowDeselectEventArgs<ExpandoObject>>(this, HandleRowDeselecting));
            __builder2.AddAttribute(219, "RowDeselected", EventCallback.Factory.Create<RowDeselectEventArgs<ExpandoObject>>(this, HandleRowDeselected));
            // Action begin, failure and complete surround each grid operation, such as paging,
            // sorting, filtering, saving or deleting, giving HandleActionBegin,
            // HandleActionFailure and HandleActionComplete a point at which to react.
            __builder2.AddAttribute(220, "OnActionBegin", EventCallback.Factory.Create<ActionEventArgs<ExpandoObject>>(this, HandleActionBegin));
            __builder2.AddAttribute(221, "OnActionFailure", EventCallback.Factory.Create<FailureEventArgs>(this, HandleActionFailure));
            __builder2.AddAttribute(222, "OnActionComplete", EventCallback.Factory.Create<ActionEventArgs<ExpandoObject>>(this, HandleActionComplete));
            __builder2.AddAttribute(223, "QueryCellInfo", EventCallback.Factory.Create<QueryCellInfoEventArgs<ExpandoObject>>(this, CustomizeCell));
            __builder2.AddAttribute(224, "OnBeginEdit", EventCallback.Factory.Create<BeginEditArgs<ExpandoObject>>(this, BeginEditRecord));
            // RowDeleted goes to HandleRecordDeleted, RowDropped to OnRowDropped for drag-and-drop
            // moves, OnBeginEdit to BeginEditRecord, and OnToolbarClick to HandleToolbarClick.
            __builder2.AddAttribute(225, "RowDeleted", EventCallback.Factory.Create<RowDeletedEventArgs<ExpandoObject>>(this, HandleRecordDeleted));
            __builder2.AddAttribute(226, "RowDropped", EventCallback.Factory.Create<RowDroppedEventArgs<ExpandoObject>>(this, OnRowDropped));
            __builder2.AddAttribute(227, "RowDataBound", EventCallback.Factory.Create<RowDataBoundEventArgs<ExpandoObject>>(this, OnRowDataBound));
            __builder2.AddAttribute(228, "OnToolbarClick", EventCallback.Factory.Create<Syncfusion.Blazor.Navigations.ClickEventArgs>(this, HandleToolbarClick));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(229, "\r\n        ");
            __builder2.OpenComponent<GridColumns>(230);
            __builder2.AddAttribute(231, "ChildContent", (RenderFragment)((__builder3) => {
                __builder3.AddMarkupContent(232, "\r\n");
                // The checkbox column appears only when there are data columns and
                // ShowSelectionCheckbox is set. It is excluded from sorting, filtering, grouping
                // and the column chooser, so none of those features can act on it.
                if (HasDataColumns && ShowSelectionCheckbox)
                {
                    __builder3.AddContent(233, "                    ");
                    __builder3.OpenComponent<GridColumn>(234);
                    __builder3.AddAttribute(235, "Type", ColumnType.CheckBox);
                    __builder3.AddAttribute(236, "Width", "50px");
                    __builder3.AddAttribute(237, "AllowSorting", false);
                    __builder3.AddAttribute(238, "AllowFiltering", false);
                    __builder3.AddAttribute(239, "ShowInColumnChooser", false);
                    __builder3.AddAttribute(240, "AllowGrouping", false);
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(241, "\r\n");
                }
                // An optional command column leads the grid and is built from
                // FirstColumnGridCustomCommandSpecifications. Its header text also serves as the
                // key passed to GetHeaderTooltipText, and AutoFit sizes the column to its content.
                if (HasDataColumns && HasCustomCommandsInFirstColumn)
                {
                    __builder3.AddContent(242, "                    ");
                    __builder3.OpenComponent<GridColumn>(243);
                    __builder3.AddAttribute(244, "HeaderText", FirstColumnGridCustomCommandHeaderText);
                    __builder3.AddAttribute(245, "AutoFit", true);
                    __builder3.AddAttribute(246, "TextAlign", TextAlign.Right);
                    __builder3.AddAttribute(247, "AllowSorting", false);
                    __builder3.AddAttribute(248, "AllowFiltering", false);
                    __builder3.AddAttribute(249, "ShowInColumnChooser", false);
                    __builder3.AddAttribute(250, "AllowGrouping", false);
                    __builder3.AddAttribute(251, "HeaderTemplate", (RenderFragment<object>)((context) => (__builder4) => {
                        __builder4.AddMarkupContent(252, "\r\n");
                        if (EnableHeaderTooltips)
                        {
                            __builder4.AddContent(253, "                                ");
                            __builder4.OpenComponent<SfTooltip>(254);
                            // With EnableHeaderTooltips on, the header span is wrapped in a
                            // tooltip. This header uses AddContent, so its text is HTML-encoded,
                            // unlike the data column headers below.
                            __builder4.AddAttribute(255, "Content", GetHeaderTooltipText(FirstColumnGridCustomCommandHeaderText, FirstColumnGridCustomCommandHeaderText));
                            __builder4.AddAttribute(256, "ChildContent", (RenderFragment)((__builder5) => {
                                __builder5.AddMarkupContent(257, "\r\n                                    ");
                                __builder5.OpenElement(258, "span");
                                __builder5.AddContent(260, FirstColumnGridCustomCommandHeaderText);
                                __builder5.CloseElement();
                                __builder5.AddMarkupContent(261, "\r\n                                ");
                            }
                            ));
                            __builder4.CloseComponent();
                            __builder4.AddMarkupContent(262, "\r\n");
                        }
                        else
                        {
                            __builder4.AddContent(263, "                                ");
                            __builder4.OpenElement(264, "span");
                            __builder4.AddContent(266, FirstColumnGridCustomCommandHeaderText);
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(267, "\r\n");
                        }
                        __builder4.AddContent(268, "                        ");
                    }
                    ));
                    __builder3.AddAttribute(269, "ChildContent", (RenderFragment)((__builder4) => {
                        __builder4.AddMarkupContent(270, "\r\n                            ");
                        __builder4.OpenComponent<GridCommandColumns>(271);
                        __builder4.AddAttribute(272, "ChildContent", (RenderFragment)((__builder5) => {
                            __builder5.AddMarkupContent(273, "\r\n");
                            // Each specification becomes one command button. Its CSS class joins
                            // GetCommandButtonCssClass(ID), a space and CommandButtonCSS, so the
                            // ID-based class stays on the button next to any custom class. The
                            // Title comes from GetCommandAccessibleLabel, built from TooltipText
                            // and CommandText.
                            foreach (var customCommand in FirstColumnGridCustomCommandSpecifications.OrEmpty())
                            {
                                __builder5.AddContent(274, "                                    ");
                                __builder5.OpenComponent<GridCommandColumn>(275);
                                __builder5.AddAttribute(276, "ID", customCommand.ID);
                                // Type None means the grid performs no built-in action for the
                                // button. The click reaches HandleCommandClicked through
                                // CommandClicked, with the clicked command column carrying this
                                // ID.
                                __builder5.AddAttribute(277, "Type", CommandButtonType.None);
                                __builder5.AddAttribute(278, "ButtonOption", new CommandButtonOptions { IconCss = customCommand.CommandIconCSS, CssClass = GetCommandButtonCssClass(customCommand.ID) + " " + customCommand.CommandButtonCSS, Content = customCommand.CommandText });
                                __builder5.AddAttribute(279, "Title", GetCommandAccessibleLabel(customCommand.TooltipText, customCommand.CommandText));
                                __builder5.CloseComponent();
                                __builder5.AddMarkupContent(280, "\r\n");
                            }
                            __builder5.AddContent(281, "                            ");
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(282, "\r\n                        ");
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(283, "\r\n");
                }
                // Each data column becomes a grid column. A foreach variable is fresh on every
                // iteration, so the header and cell templates created below capture this column
                // and its precomputed header and tooltip text, not those of the last column.
                foreach (var column in DataColumns.OrEmpty())
                {
                    // A column counts as custom-calculated when any CalculatedColumns entry has
                    // its name. It counts as sortable-calculated when any
                    // SortableCalculatedColumns dictionary holds its name under
                    // BaseB3DataGrid<TDataListIdentifierType>.CalculatedSortableColumnKey. A
                    // non-string value there becomes null through the as cast before the
                    // comparison.
                    var hasCustomCalculatedColumnForThisColumn = CalculatedColumns.OrEmpty().Any(x => x.Name == column.Name);
                    var hasCustomSortableCalculatedColumnForThisColumn = SortableCalculatedColumns.OrEmpty().Any(x => (x[BaseB3DataGrid<TDataListIdentifierType>.CalculatedSortableColumnKey] as string) == column.Name);
                    // Sorting stays allowed unless the column is calculated without a sortable
                    // counterpart. A column "Total" listed only in CalculatedColumns gives false,
                    // one listed in both gives true, and one listed in neither gives true.
                    // Searching and filtering below use the calculated flag alone, so a sortable
                    // calculated column can be sorted but not filtered.
                    bool sortAndFilterAreAllowed = !hasCustomCalculatedColumnForThisColumn || hasCustomSortableCalculatedColumnForThisColumn;
                    var columnHeaderText = GetColumnHeaderText(column);
                    var headerTooltipText = GetHeaderTooltipText(column);

                    // _id becomes a hidden, zero-width primary key column kept out of the column
                    // chooser. The grid uses its primary key to identify rows for edits, deletes
                    // and the persisted selection.
                    if (column.Name == "_id")
                    {
                        __builder3.AddContent(284, "                        ");
                        __builder3.OpenComponent<GridColumn>(285);
                        __builder3.AddAttribute(286, "Field", column.Name);
                        __builder3.AddAttribute(287, "Type", ColumnType.String);
                        __builder3.AddAttribute(288, "IsPrimaryKey", true);
                        __builder3.AddAttribute(289, "Visible", false);
                        __builder3.AddAttribute(290, "ShowInColumnChooser", false);
                        __builder3.AddAttribute(291, "Width", "0");
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(292, "\r\n");
                    }
                    else if (column.Visible || column.Name == "FriendlyID")
                    {
                        // A record link column skips the date and boolean branches and falls
                        // through to the generic one, so its template comes from GetCellTemplate
                        // whatever its data type.
                        var columnTemplateSpec = GetTemplateSpecificationForColumn(column.Name);
                        bool isRecordLinkColumn = IsRecordLinkColumn(column.Name);

                        if (!isRecordLinkColumn && (column.Type.IsDateTime() || column.Type.IsLocalDate()))
                        {
                            // Date columns fall back to "MM/dd/yyyy" when no format is set, giving
                            // a two-digit month and day and a four-digit year separated by
                            // slashes. The cell template renders the value through
                            // GetDateTimeStringInLocalZone in the local time zone.
                            var columnFormat = string.IsNullOrWhiteSpace(column.Format) ? "MM/dd/yyyy" : column.Format;

                            __builder3.AddContent(293, "                        ");
                            __builder3.OpenComponent<GridColumn>(294);
                            __builder3.AddAttribute(295, "AllowSorting", sortAndFilterAreAllowed);
                            __builder3.AddAttribute(296, "AllowSearching", !hasCustomCalculatedColumnForThisColumn);
                            __builder3.AddAttribute(297, "AllowFiltering", !hasCustomCalculatedColumnForThisColumn);
                            __builder3.AddAttribute(298, "Field", column.Name);
                            __builder3.AddAttribute(299, "TextAlign", column.Align);
                            __builder3.AddAttribute(300, "HeaderText", columnHeaderText);
                            __builder3.AddAttribute(301, "Format", columnFormat);
                            // The column is declared with the String type even though it holds
                            // dates. The displayed text comes from the cell template below, not
                            // from the grid's own date formatting.
                            __builder3.AddAttribute(302, "Type", ColumnType.String);
                            __builder3.AddAttribute(303, "Width", column.Width);
                            __builder3.AddAttribute(304, "Visible", column.Visible);
                            __builder3.AddAttribute(305, "HeaderTemplate", (RenderFragment<object>)((context) => (__builder4) => {
                                __builder4.AddMarkupContent(306, "\r\n");
                                if (EnableHeaderTooltips)
                                {
                                    __builder4.AddContent(307, "                                ");
                                    __builder4.OpenComponent<SfTooltip>(308);
                                    __builder4.AddAttribute(309, "Content", GetHeaderTooltipText(column.Name, columnHeaderText));
                                    __builder4.AddAttribute(310, "ChildContent", (RenderFragment)((__builder5) => {
                                        __builder5.AddMarkupContent(311, "\r\n                                    ");
                                        __builder5.OpenElement(312, "span");
                                        // The header text is added with AddMarkupContent, so any
                                        // HTML it contains renders as markup rather than as
                                        // literal text. The boolean and generic branches do the
                                        // same.
                                        __builder5.AddMarkupContent(313, columnHeaderText);
                                        __builder5.CloseElement();
                                        __builder5.AddMarkupContent(314, "\r\n                                ");
                                    }
                                    ));
                                    __builder4.CloseComponent();
                                    __builder4.AddMarkupContent(315, "\r\n");
                                }
                                else
                                {
                                    __builder4.AddContent(316, "                                ");
                                    __builder4.OpenElement(317, "span");
                                    __builder4.AddMarkupContent(318, columnHeaderText);
                                    __builder4.CloseElement();
                                    __builder4.AddMarkupContent(319, "\r\n");
                                }
                                __builder4.AddContent(320, "                        ");
                            }
                            ));
                            __builder3.AddAttribute(323, "Template", (RenderFragment<object>)((context) => (__builder4) => {
                                __builder4.AddMarkupContent(324, "\r\n                                ");
                                __builder4.OpenElement(325, "div");
                                // Each cell div's title repeats the column's tooltip text from
                                // GetHeaderTooltipText(column), so every cell in the column shows
                                // the same hover text.
                                __builder4.AddAttribute(326, "title", headerTooltipText);
                                // When ReplaceNewlinesWith has non-whitespace content, the
                                // formatter is called with true and that value. Otherwise the
                                // shorter overload is used, and both calls pass this component as
                                // owner.
                                if (!string.IsNullOrWhiteSpace(ReplaceNewlinesWith))
                                {
                                    __builder4.AddContent(327, context.GetDateTimeStringInLocalZone(column.Name, columnFormat, true, ReplaceNewlinesWith, owner: this));
                                }
                                else
                                {
                                    __builder4.AddContent(328, context.GetDateTimeStringInLocalZone(column.Name, columnFormat, owner: this));
                                }
                                __builder4.CloseElement();
                                __builder4.AddMarkupContent(329, "\r\n                            ");
                            }
                            ));
                            __builder3.AddAttribute(333, "FilterTemplate", (RenderFragment<object>)((context) => (__builder4) => {
                                __builder4.OpenComponent<SfDatePicker<DateTime?>>(334);
                                __builder4.AddAttribute(335, "ShowTodayButton", true);
                                __builder4.AddAttribute(336, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, args => DateColumnFilterChanged(column.Name, args)));
                                __builder4.CloseComponent();
                            }
                            ));
                            __builder3.CloseComponent();
                            __builder3.AddMarkupContent(359, "\r\n");
                        }
                        else if (!isRecordLinkColumn && column.Type.IsBoolean())
                        {
                            __builder3.AddContent(360, "                        ");
                            __builder3.OpenComponent<GridColumn>(361);
                            __builder3.AddAttribute(362, "AllowSorting", sortAndFilterAreAllowed);
                            __builder3.AddAttribute(363, "AllowSearching", !hasCustomCalculatedColumnForThisColumn);
                            __builder3.AddAttribute(364, "Field", column.Name);
                            __builder3.AddAttribute(365, "TextAlign", column.Align);
                            __builder3.AddAttribute(366, "Width", column.Width);
                            __builder3.AddAttribute(367, "Format", column.Format);
                            __builder3.AddAttribute(368, "Visible", column.Visible);
                            __builder3.AddAttribute(369, "HeaderText", columnHeaderText);
                            __builder3.AddAttribute(370, "HeaderTemplate", (RenderFragment<object>)((context) => (__builder4) => {
                                __builder4.AddMarkupContent(371, "\r\n");
                                if (EnableHeaderTooltips)
                                {
                                    __builder4.AddContent(372, "                                ");
                                    __builder4.OpenComponent<SfTooltip>(373);
                                    __builder4.AddAttribute(374, "Content", GetHeaderTooltipText(column.Name, columnHeaderText));
                                    __builder4.AddAttribute(375, "ChildContent", (RenderFragment)((__builder5) => {
                                        __builder5.AddMarkupContent(376, "\r\n                                    ");
                                        __builder5.OpenElement(377, "span");
                                        __builder5.AddMarkupContent(378, columnHeaderText);
                                        __builder5.CloseElement();
                                        __builder5.AddMarkupContent(379, "\r\n                                ");
                                    }
                                    ));
                                    __builder4.CloseComponent();
                                    __builder4.AddMarkupContent(380, "\r\n");
                                }
                                else
                                {
                                    __builder4.AddContent(381, "                                ");
                                    __builder4.OpenElement(382, "span");
                                    __builder4.AddMarkupContent(383, columnHeaderText);
                                    __builder4.CloseElement();
                                    __builder4.AddMarkupContent(384, "\r\n");
                                }
                                __builder4.AddContent(385, "                        ");
                            }
                            ));
                            __builder3.AddAttribute(388, "Template", (RenderFragment<object>)((context) => (__builder4) => {
                                __builder4.AddMarkupContent(389, "\r\n                                ");
                                __builder4.OpenElement(390, "div");
                                __builder4.AddAttribute(391, "title", headerTooltipText);
                                if (!string.IsNullOrWhiteSpace(ReplaceNewlinesWith))
                                {
                                    __builder4.AddContent(392, context.GetBoolStringInLocalZone(column.Name, column.Format, true, ReplaceNewlinesWith));
                                }
                                else
                                {
                                    __builder4.AddContent(393, context.GetBoolStringInLocalZone(column.Name, column.Format));
                                }
                                __builder4.CloseElement();
                                __builder4.AddMarkupContent(394, "\r\n                            ");
                            }
                            ));
                            __builder3.AddAttribute(397, "FilterTemplate", (RenderFragment<object>)((context) => (__builder4) => {
                                // A yes/no choice; the blank option clears the filter.
                                __builder4.OpenElement(398, "select");
                                __builder4.AddAttribute(399, "aria-label", $"Filter {column.Name}");
                                __builder4.AddAttribute(400, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => BoolColumnFilterChanged(column.Name, e.Value?.ToString())));
                                foreach (var (value, text) in new[] { ("", ""), ("true", "Yes"), ("false", "No") })
                                {
                                    __builder4.OpenElement(401, "option");
                                    __builder4.AddAttribute(402, "value", value);
                                    __builder4.AddContent(403, text);
                                    __builder4.CloseElement();
                                }
                                __builder4.CloseElement();
                            }
                            ));
                            __builder3.CloseComponent();
                            __builder3.AddMarkupContent(431, "\r\n");
                        }
                        else
                        {
                            // Every other column, including link columns of any type, uses the
                            // template GetCellTemplate returns for the column's template
                            // specification. DisableHtmlEncode passes through from the column
                            // definition.
                            var columnTemplate = GetCellTemplate(columnTemplateSpec, column.Name);

                            __builder3.AddContent(432, "                        ");
                            __builder3.OpenComponent<GridColumn>(433);
                            __builder3.AddAttribute(434, "AllowSorting", sortAndFilterAreAllowed);
                            __builder3.AddAttribute(435, "AllowSearching", !hasCustomCalculatedColumnForThisColumn);
                            __builder3.AddAttribute(436, "AllowFiltering", !hasCustomCalculatedColumnForThisColumn);
                            __builder3.AddAttribute(437, "Template", columnTemplate);
                            __builder3.AddAttribute(438, "Field", column.Name);
                            __builder3.AddAttribute(439, "Type", ColumnType.String);
                            __builder3.AddAttribute(440, "TextAlign", column.Align);
                            __builder3.AddAttribute(441, "Format", column.Format);
                            __builder3.AddAttribute(442, "Width", column.Width);
                            __builder3.AddAttribute(443, "Visible", column.Visible);
                            __builder3.AddAttribute(444, "HeaderText", columnHeaderText);
                            __builder3.AddAttribute(445, "DisableHtmlEncode", column.DisableHtmlEncode);
                            __builder3.AddAttribute(446, "HeaderTemplate", (RenderFragment<object>)((context) => (__builder4) => {
                                __builder4.AddMarkupContent(447, "\r\n");
                                if (EnableHeaderTooltips)
                                {
                                    __builder4.AddContent(448, "                                ");
                                    __builder4.OpenComponent<SfTooltip>(449);
                                    __builder4.AddAttribute(450, "Content", GetHeaderTooltipText(column.Name, columnHeaderText));
                                    __builder4.AddAttribute(451, "ChildContent", (RenderFragment)((__builder5) => {
                                        __builder5.AddMarkupContent(452, "\r\n                                    ");
                                        __builder5.OpenElement(453, "span");
                                        __builder5.AddMarkupContent(454, columnHeaderText);
                                        __builder5.CloseElement();
                                        __builder5.AddMarkupContent(455, "\r\n                                ");
                                    }
                                    ));
                                    __builder4.CloseComponent();
                                    __builder4.AddMarkupContent(456, "\r\n");
                                }
                                else
                                {
                                    __builder4.AddContent(457, "                                ");
                                    __builder4.OpenElement(458, "span");
                                    __builder4.AddMarkupContent(459, columnHeaderText);
                                    __builder4.CloseElement();
                                    __builder4.AddMarkupContent(460, "\r\n");
                                }
                                __builder4.AddContent(461, "                        ");
                            }
                            ));
                            __builder3.AddAttribute(464, "FilterTemplate", (RenderFragment<object>)((context) => (__builder4) => {
                                // Filters when the text is committed (Enter or leaving the box); an empty text clears the filter.
                                __builder4.OpenElement(465, "input");
                                __builder4.AddAttribute(466, "type", "text");
                                __builder4.AddAttribute(467, "aria-label", $"Filter {column.Name}");
                                __builder4.AddAttribute(468, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => StringColumnFilterChanged(column.Name, e.Value?.ToString())));
                                __builder4.CloseElement();
                            }
                            ));
                            __builder3.CloseComponent();
                            __builder3.AddMarkupContent(489, "\r\n");
                        }
                    }
                }
                // The actions column holds, in order, the custom commands, the built-in edit and
                // delete buttons, save and cancel, then the sidebar and files buttons. Its width
                // is CommandColumnWidth in pixels, so 120 becomes "120px". Like the other
                // non-data columns, it does not allow grouping.
                if (HasActionsColumn)
                {
                    __builder3.AddContent(490, "                    ");
                    __builder3.OpenComponent<GridColumn>(491);
                    __builder3.AddAttribute(492, "HeaderText", "Actions");
                    __builder3.AddAttribute(493, "Width", $"{CommandColumnWidth}px");
                    __builder3.AddAttribute(494, "AllowSorting", false);
                    __builder3.AddAttribute(495, "AllowFiltering", false);
                    __builder3.AddAttribute(496, "ShowInColumnChooser", false);
                    __builder3.AddAttribute(497, "AllowGrouping", false);
                    __builder3.AddAttribute(498, "HeaderTemplate", (RenderFragment<object>)((context) => (__builder4) => {
                        __builder4.AddMarkupContent(499, "\r\n");
                        if (EnableHeaderTooltips)
                        {
                            __builder4.AddContent(500, "                                ");
                            __builder4.OpenComponent<SfTooltip>(501);
                            __builder4.AddAttribute(502, "Content", GetHeaderTooltipText("Actions", "Actions"));
                            __builder4.AddAttribute(503, "ChildContent", (RenderFragment)((__builder5) => {
                                __builder5.AddMarkupContent(504, "\r\n                                    ");
                                __builder5.AddMarkupContent(505, "<span>Actions</span>\r\n                                ");
                            }
                            ));
                            __builder4.CloseComponent();
                            __builder4.AddMarkupContent(506, "\r\n");
                        }
                        else
                        {
                            __builder4.AddContent(507, "                                ");
                            __builder4.AddMarkupContent(508, "<span>Actions</span>\r\n");
                        }
                        __builder4.AddContent(509, "                        ");
                    }
                    ));
                    __builder3.AddAttribute(510, "ChildContent", (RenderFragment)((__builder4) => {
                        __builder4.AddMarkupContent(511, "\r\n                            ");
                        __builder4.OpenComponent<GridCommandColumns>(512);
                        __builder4.AddAttribute(513, "ChildContent", (RenderFragment)((__builder5) => {
                            __builder5.AddMarkupContent(514, "\r\n");
                            foreach (var customCommand in GridCustomCommandSpecifications.OrEmpty())
                            {
                                __builder5.AddContent(515, "                                    ");
                                __builder5.OpenComponent<GridCommandColumn>(516);
                                __builder5.AddAttribute(517, "ID", customCommand.ID);
                                __builder5.AddAttribute(518, "Type", CommandButtonType.None);
                                __builder5.AddAttribute(519, "ButtonOption", new CommandButtonOptions { IconCss = customCommand.CommandIconCSS, CssClass = GetCommandButtonCssClass(customCommand.ID) + " " + customCommand.CommandButtonCSS, Content = customCommand.CommandText });
                                __builder5.AddAttribute(520, "Title", GetCommandAccessibleLabel(customCommand.TooltipText, customCommand.CommandText));
                                __builder5.CloseComponent();
                                __builder5.AddMarkupContent(521, "\r\n");
                            }
                            __builder5.AddMarkupContent(522, "\r\n");
                            // Built-in buttons appear only for editable grids. Edit and Delete
                            // each depend on EditModeButtonsOrDefault containing them, while Save
                            // and Cancel are added whenever the grid is editable. Their
                            // b3-cmd-builtin classes give each button a fixed CSS hook.
                            if (!ReadOnly)
                            {
                                if (EditModeButtonsOrDefault.Contains(GridEditModeButton.Edit))
                                {
                                    __builder5.AddContent(523, "                                        ");
                                    __builder5.OpenComponent<GridCommandColumn>(524);
                                    __builder5.AddAttribute(525, "Type", CommandButtonType.Edit);
                                    __builder5.AddAttribute(526, "Title", EditCommandTitle);
                                    __builder5.AddAttribute(527, "ButtonOption", new CommandButtonOptions { IconCss = "e-icons e-edit", CssClass = "e-flat b3-cmd-builtin-edit" });
                                    __builder5.CloseComponent();
                                    __builder5.AddMarkupContent(528, "\r\n");
                                }
                                if (EditModeButtonsOrDefault.Contains(GridEditModeButton.Delete))
                                {
                                    __builder5.AddContent(529, "                                        ");
                                    __builder5.OpenComponent<GridCommandColumn>(530);
                                    __builder5.AddAttribute(531, "Type", CommandButtonType.Delete);
                                    __builder5.AddAttribute(532, "Title", DeleteCommandTitle);
                                    __builder5.AddAttribute(533, "ButtonOption", new CommandButtonOptions { IconCss = "e-icons e-delete", CssClass = "e-flat b3-cmd-builtin-delete" });
                                    __builder5.CloseComponent();
                                    __builder5.AddMarkupContent(534, "\r\n");
                                }
                                __builder5.AddContent(535, "                                    ");
                                __builder5.OpenComponent<GridCommandColumn>(536);
                                __builder5.AddAttribute(537, "Type", CommandButtonType.Save);
                                __builder5.AddAttribute(538, "Title", SaveCommandTitle);
                                __builder5.AddAttribute(539, "ButtonOption", new CommandButtonOptions { IconCss = "e-icons e-save", CssClass = "e-flat b3-cmd-builtin-save" });
                                __builder5.CloseComponent();
                                __builder5.AddMarkupContent(540, "\r\n                                    ");
                                __builder5.OpenComponent<GridCommandColumn>(541);
                                __builder5.AddAttribute(542, "Type", CommandButtonType.Cancel);
                                __builder5.AddAttribute(543, "Title", CancelCommandTitle);
                                __builder5.AddAttribute(544, "ButtonOption", new CommandButtonOptions { IconCss = "e-icons e-cancel-icon", CssClass = "e-flat b3-cmd-builtin-cancel" });
                                __builder5.CloseComponent();
                                __builder5.AddMarkupContent(545, "\r\n");
                            }
                            __builder5.AddMarkupContent(546, "\r\n");
                            // The sidebar button has Type None and the ID "ViewMore", and the
                            // files button below has the ID "ManageFiles". A click on either does
                            // nothing built-in and reaches HandleCommandClicked carrying that ID.
                            if (EnableRecordSidebar)
                            {
                                __builder5.AddContent(547, "                                    ");
                                __builder5.OpenComponent<GridCommandColumn>(548);
                                __builder5.AddAttribute(549, "Type", CommandButtonType.None);
                                __builder5.AddAttribute(550, "Title", ShowFullRecordCommandTitle);
                                __builder5.AddAttribute(551, "ID", "ViewMore");
                                __builder5.AddAttribute(552, "ButtonOption", new CommandButtonOptions { IconCss = "fa fa-ellipsis-h" });
                                __builder5.CloseComponent();
                                __builder5.AddMarkupContent(553, "\r\n");
                            }
                            __builder5.AddMarkupContent(554, "\r\n");
                            if (EnableRecordFilesManager)
                            {
                                __builder5.AddContent(555, "                                    ");
                                __builder5.OpenComponent<GridCommandColumn>(556);
                                __builder5.AddAttribute(557, "Type", CommandButtonType.None);
                                __builder5.AddAttribute(558, "Title", ManageRecordFilesCommandTitle);
                                __builder5.AddAttribute(559, "ID", "ManageFiles");
                                __builder5.AddAttribute(560, "ButtonOption", new CommandButtonOptions { IconCss = "fas fa-folder" });
                                __builder5.CloseComponent();
                                __builder5.AddMarkupContent(561, "\r\n");
                            }
                            __builder5.AddContent(562, "                            ");
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(563, "\r\n                        ");
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(564, "\r\n");
                }
                __builder3.AddContent(565, "        ");
            }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(566, "\r\n\r\n");
            // Detail rows and the empty-grid message share one GridTemplates block: both together,
            // detail only, message only, or no block at all when DetailTemplate is null and
            // EmptyMessage is empty. The detail fragment receives each row cast to ExpandoObject.
            if (DetailTemplate != null && !string.IsNullOrEmpty(EmptyMessage))
            {
                __builder2.AddContent(567, "            ");
                __builder2.OpenComponent<GridTemplates>(568);
                __builder2.AddAttribute(569, "DetailTemplate", (RenderFragment<object>)((context) => (__builder3) => {
                    __builder3.AddContent(570, DetailTemplate(context as ExpandoObject));
                }
                ));
                __builder2.AddAttribute(571, "EmptyRecordTemplate", (RenderFragment<EmptyRecordTemplateContext>)((context) => (__builder3) => {
                    __builder3.AddMarkupContent(572, "\r\n                    ");
                    __builder3.OpenElement(573, "span");
                    __builder3.AddContent(575, EmptyMessage);
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(576, "\r\n                ");
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(577, "\r\n");
            }
            else if (DetailTemplate != null)
            {
                __builder2.AddContent(578, "            ");
                __builder2.OpenComponent<GridTemplates>(579);
                __builder2.AddAttribute(580, "DetailTemplate", (RenderFragment<object>)((context) => (__builder3) => {
                    __builder3.AddContent(581, DetailTemplate(context as ExpandoObject));
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(582, "\r\n");
            }
            else if (!string.IsNullOrEmpty(EmptyMessage))
            {
                __builder2.AddContent(583, "            ");
                __builder2.OpenComponent<GridTemplates>(584);
                __builder2.AddAttribute(585, "EmptyRecordTemplate", (RenderFragment<EmptyRecordTemplateContext>)((context) => (__builder3) => {
                    __builder3.AddMarkupContent(586, "\r\n                    ");
                    __builder3.OpenElement(587, "span");
                    __builder3.AddContent(589, EmptyMessage);
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(590, "\r\n                ");
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(591, "\r\n");
            }
            __builder2.AddMarkupContent(592, "\r\n");
            // Footer aggregates render only when at least one specification exists. Each
            // specification becomes its own aggregate row holding a single column, so three
            // specifications give three footer rows.
            if (GridAggregateColumnSpecifications.OrEmpty().Any())
            {
                __builder2.AddContent(593, "            ");
                __builder2.OpenComponent<GridAggregates>(594);
                __builder2.AddAttribute(595, "ChildContent", (RenderFragment)((__builder3) => {
                    __builder3.AddMarkupContent(596, "\r\n");
                    foreach (var spec in GridAggregateColumnSpecifications.OrEmpty())
                    {
                        // A TemplateFunc is wrapped in a RenderFragment<object>. Without one the
                        // template is null, and the grid shows the aggregate value using
                        // spec.Format. Because foreach gives each iteration its own spec, every
                        // wrapper calls its own function.
                        var template = spec.TemplateFunc == null
                            ? null
                            : new RenderFragment<object>(context => spec.TemplateFunc(context));

                        __builder3.AddContent(597, "                    ");
                        __builder3.OpenComponent<GridAggregate>(598);
                        __builder3.AddAttribute(599, "ChildContent", (RenderFragment)((__builder4) => {
                            __builder4.AddMarkupContent(600, "\r\n                        ");
                            __builder4.OpenComponent<GridAggregateColumns>(601);
                            __builder4.AddAttribute(602, "ChildContent", (RenderFragment)((__builder5) => {
                                __builder5.AddMarkupContent(603, "\r\n                            ");
                                __builder5.OpenComponent<GridAggregateColumn>(604);
                                __builder5.AddAttribute(605, "Field", spec.ColumnName);
                                __builder5.AddAttribute(606, "Type", spec.AggregateType);
                                __builder5.AddAttribute(607, "FooterTemplate", template);
                                __builder5.AddAttribute(608, "Format", spec.Format);
                                __builder5.CloseComponent();
                                __builder5.AddMarkupContent(609, "\r\n                        ");
                            }
                            ));
                            __builder4.CloseComponent();
                            __builder4.AddMarkupContent(610, "\r\n                    ");
                        }
                        ));
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(611, "\r\n");
                    }
                    __builder3.AddContent(612, "            ");
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(613, "\r\n");
            }
            __builder2.AddContent(614, "    ");
        }
        ));
        // TheGrid is assigned after the grid renders. The delete-selected dialog's content reads
        // TheGrid.SelectedRecords, so that content depends on this capture having taken place.
        __builder.AddComponentReferenceCapture(615, (__value) => {
            TheGrid = (SfGrid<ExpandoObject>)__value;
        }
        );
        __builder.CloseComponent();
        __builder.AddMarkupContent(616, "\r\n\r\n");
        // When _commandRowStateCss holds text, it is emitted as the text content of a style
        // element. Its rules apply while the field is set and disappear on the next render after
        // it is cleared.
        if (!string.IsNullOrEmpty(_commandRowStateCss))
        {
            __builder.AddContent(617, "        ");
            __builder.OpenElement(618, "style");
            __builder.AddMarkupContent(620, "\r\n            ");
            __builder.AddContent(621, _commandRowStateCss);
            __builder.AddMarkupContent(622, "\r\n        ");
            __builder.CloseElement();
            __builder.AddMarkupContent(623, "\r\n");
        }
        __builder.AddMarkupContent(624, "\r\n");
        // The "Visible columns not found." notice appears below the grid while
        // _visibleColumnsNotFound is set.
        if (_visibleColumnsNotFound)
        {
            __builder.AddContent(625, "            ");
            __builder.AddMarkupContent(626, "<p class=\"visiblecolnotfound\"> Visible columns not found.</p>\r\n");
        }
        __builder.AddMarkupContent(627, "\r\n\r\n    ");
        // The single-record delete dialog starts hidden and is reached through the
        // DeleteRowConfirmationDialog reference captured below. Every confirmation dialog adds
        // _cssClassDataListName to its CSS classes, so styles can target the dialogs of one data
        // list.
        __builder.OpenComponent<SfDialog>(628);
        __builder.AddAttribute(629, "ID", "delete-row-confirmation-dialog");
        __builder.AddAttribute(630, "CssClass", _cssClassDataListName + " b3-grid-confirm-dialog");
        __builder.AddAttribute(631, "Width", "400px");
        __builder.AddAttribute(632, "Visible", false);
        __builder.AddAttribute(633, "ShowCloseIcon", true);
        __builder.AddAttribute(634, "IsModal", true);
        __builder.AddAttribute(635, "ChildContent", (RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(636, "\r\n        ");
            __builder2.OpenComponent<DialogTemplates>(637);
            __builder2.AddAttribute(638, "Header", (RenderFragment)((__builder3) => {
                __builder3.AddContent(639, " Delete Record");
            }
            ));
            __builder2.AddAttribute(640, "Content", (RenderFragment)((__builder3) => {
                __builder3.AddContent(641, "Are you sure you want to delete record '");
                // The prompt names SelectedRow's FriendlyID. With no selected row, the
                // null-conditional yields null and the quotes enclose nothing.
                __builder3.AddContent(642, SelectedRow?.FriendlyID);
                __builder3.AddContent(643, "' ?");
            }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(644, "\r\n        ");
            __builder2.OpenComponent<DialogButtons>(645);
            __builder2.AddAttribute(646, "ChildContent", (RenderFragment)((__builder3) => {
                __builder3.AddMarkupContent(647, "\r\n            ");
                __builder3.OpenComponent<DialogButton>(648);
                // Cancel calls CancelDelete and Yes calls DeleteConfirmed.
                // CancelButtonFocusedOnOpen supplies the Cancel button's HTML attributes here and
                // in the delete-selected dialog.
                __builder3.AddAttribute(649, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDelete));
                __builder3.AddAttribute(650, "Content", "Cancel");
                __builder3.AddAttribute(651, "CssClass", "delete-row-cancel");
                __builder3.AddAttribute(652, "HtmlAttributes", CancelButtonFocusedOnOpen);
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(653, "\r\n            ");
                __builder3.OpenComponent<DialogButton>(654);
                __builder3.AddAttribute(655, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteConfirmed));
                __builder3.AddAttribute(656, "Content", "Yes");
                __builder3.AddAttribute(657, "IsPrimary", true);
                __builder3.AddAttribute(658, "CssClass", "delete-row-yes");
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(659, "\r\n        ");
            }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(660, "\r\n    ");
        }
        ));
        __builder.AddComponentReferenceCapture(661, (__value) => {
            DeleteRowConfirmationDialog = (SfDialog)__value;
        }
        );
        __builder.CloseComponent();
        __builder.AddMarkupContent(662, "\r\n\r\n    ");
        // The delete-all dialog asks the user to type "YES" before its Yes button enables. Input
        // events go to HandleDeleteConfirmPrompt, while Value, ValueChanged and ValueExpression
        // together form Blazor's two-way binding of the text box to
        // _deleteConfirmationPromptValue.
        __builder.OpenComponent<SfDialog>(663);
        __builder.AddAttribute(664, "ID", "delete-all-confirmation-dialog");
        __builder.AddAttribute(665, "CssClass", _cssClassDataListName + " b3-grid-confirm-dialog");
        __builder.AddAttribute(666, "Width", "400px");
        __builder.AddAttribute(667, "Visible", false);
        __builder.AddAttribute(668, "ShowCloseIcon", true);
        __builder.AddAttribute(669, "IsModal", true);
        __builder.AddAttribute(670, "ChildContent", (RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(671, "\r\n        ");
            __builder2.OpenComponent<DialogEvents>(672);
            // Closing this dialog by any route, including the close icon, calls
            // DeleteAllDialogClosed.
            __builder2.AddAttribute(673, "Closed", EventCallback.Factory.Create<Syncfusion.Blazor.Popups.CloseEventArgs>(this, DeleteAllDialogClosed));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(674, "\r\n        ");
            __builder2.OpenComponent<DialogTemplates>(675);
            __builder2.AddAttribute(676, "Header", (RenderFragment)((__builder3) => {
                __builder3.AddContent(677, " Delete Records");
            }
            ));
            __builder2.AddAttribute(678, "Content", (RenderFragment)((__builder3) => {
                __builder3.AddMarkupContent(679, "\r\n                ");
                __builder3.OpenElement(680, "div");
                __builder3.AddAttribute(681, "class", "row");
                __builder3.AddMarkupContent(683, "\r\n                    ");
                __builder3.AddMarkupContent(684, "<div class=\"col-12 p-2\">Are you sure you want to DELETE the filtered rows?</div>\r\n                    ");
                __builder3.AddMarkupContent(685, "<div class=\"col-12 p-2\">\r\n                        To confirm this action, please type \"YES\":\r\n                    </div>\r\n                    ");
                __builder3.OpenElement(686, "div");
                __builder3.AddAttribute(687, "class", "col-12 p-2");
                __builder3.AddMarkupContent(689, "\r\n                        ");
                __builder3.OpenComponent<SfTextBox>(690);
                __builder3.AddAttribute(691, "ID", "delete-confirm-prompt");
                __builder3.AddAttribute(692, "OnInput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleDeleteConfirmPrompt));
                __builder3.AddAttribute(693, "Value", _deleteConfirmationPromptValue);
                __builder3.AddAttribute(694, "ValueChanged", EventCallback.Factory.Create<string>(this, (string __value) => {
                    _deleteConfirmationPromptValue = __value;
                }
                ));
                __builder3.AddAttribute(695, "ValueExpression", (Expression<Func<string>>)(() => _deleteConfirmationPromptValue));
                __builder3.AddComponentReferenceCapture(696, (__value) => {
                    DeleteAllConfirmationTextBox = (SfTextBox)__value;
                }
                );
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(697, "\r\n                    ");
                __builder3.CloseElement();
                __builder3.AddMarkupContent(698, "\r\n                ");
                __builder3.CloseElement();
                __builder3.AddMarkupContent(699, "\r\n            ");
            }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(700, "\r\n        ");
            __builder2.OpenComponent<DialogButtons>(701);
            __builder2.AddAttribute(702, "ChildContent", (RenderFragment)((__builder3) => {
                __builder3.AddMarkupContent(703, "\r\n            ");
                __builder3.OpenComponent<DialogButton>(704);
                __builder3.AddAttribute(705, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteAll));
                __builder3.AddAttribute(706, "Content", "Cancel");
                __builder3.AddAttribute(707, "CssClass", "delete-all-cancel");
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(708, "\r\n            ");
                __builder3.OpenComponent<DialogButton>(709);
                __builder3.AddAttribute(710, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteAllConfirmed));
                // Yes stays disabled while _isDeleteAllConfirmed is false. That flag is not set in
                // this method, but the component re-renders after each input event, so a handler
                // that sets it enables Yes on the next render.
                __builder3.AddAttribute(711, "Disabled", !_isDeleteAllConfirmed);
                __builder3.AddAttribute(712, "Content", "Yes");
                __builder3.AddAttribute(713, "IsPrimary", true);
                __builder3.AddAttribute(714, "CssClass", "delete-all-ok");
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(715, "\r\n        ");
            }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(716, "\r\n    ");
        }
        ));
        __builder.AddComponentReferenceCapture(717, (__value) => {
            DeleteAllConfirmationDialog = (SfDialog)__value;
        }
        );
        __builder.CloseComponent();
        __builder.AddMarkupContent(718, "\r\n\r\n    ");
        // The delete-selected dialog counts TheGrid.SelectedRecords on each render. Its Closed
        // event calls the same DeleteAllDialogClosed handler as the delete-all dialog.
        __builder.OpenComponent<SfDialog>(719);
        __builder.AddAttribute(720, "ID", "delete-selected-confirmation-dialog");
        __builder.AddAttribute(721, "CssClass", _cssClassDataListName + " b3-grid-confirm-dialog");
        __builder.AddAttribute(722, "Width", "400px");
        __builder.AddAttribute(723, "Visible", false);
        __builder.AddAttribute(724, "ShowCloseIcon", true);
        __builder.AddAttribute(725, "IsModal", true);
        __builder.AddAttribute(726, "ChildContent", (RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(727, "\r\n        ");
            __builder2.OpenComponent<DialogEvents>(728);
            __builder2.AddAttribute(729, "Closed", EventCallback.Factory.Create<Syncfusion.Blazor.Popups.CloseEventArgs>(this, DeleteAllDialogClosed));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(730, "\r\n        ");
            __builder2.OpenComponent<DialogTemplates>(731);
            __builder2.AddAttribute(732, "Header", (RenderFragment)((__builder3) => {
                __builder3.AddContent(733, " Delete Records");
            }
            ));
            __builder2.AddAttribute(734, "Content", (RenderFragment)((__builder3) => {
                __builder3.AddMarkupContent(735, "\r\n                ");
                __builder3.OpenElement(736, "div");
                __builder3.AddAttribute(737, "class", "row");
                __builder3.AddMarkupContent(739, "\r\n                    ");
                __builder3.OpenElement(740, "div");
                __builder3.AddAttribute(741, "class", "col-12 p-2");
                __builder3.AddContent(743, "Are you sure you want to DELETE the ");
                // Count() is evaluated twice per render, once for the number and once for the
                // plural choice. Humanizer's Pluralize(true) treats "row" as singular and returns
                // "rows", which is used only above one. Three selections read "the 3 selected
                // rows?", while one, and also zero, read "row".
                __builder3.AddContent(744, TheGrid.SelectedRecords.Count());
                __builder3.AddContent(745, " selected ");
                __builder3.AddContent(746, TheGrid.SelectedRecords.Count() > 1 ? "row".Pluralize(true) : "row");
                __builder3.AddContent(747, "?");
                __builder3.CloseElement();
                __builder3.AddMarkupContent(748, "\r\n                ");
                __builder3.CloseElement();
                __builder3.AddMarkupContent(749, "\r\n            ");
            }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(750, "\r\n        ");
            __builder2.OpenComponent<DialogButtons>(751);
            __builder2.AddAttribute(752, "ChildContent", (RenderFragment)((__builder3) => {
                __builder3.AddMarkupContent(753, "\r\n            ");
                __builder3.OpenComponent<DialogButton>(754);
                __builder3.AddAttribute(755, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteSelected));
                __builder3.AddAttribute(756, "Content", "Cancel");
                __builder3.AddAttribute(757, "CssClass", "delete-selected-cancel");
                __builder3.AddAttribute(758, "HtmlAttributes", CancelButtonFocusedOnOpen);
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(759, "\r\n            ");
                __builder3.OpenComponent<DialogButton>(760);
                __builder3.AddAttribute(761, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteSelectedConfirmed));
                __builder3.AddAttribute(762, "Content", "Yes");
                __builder3.AddAttribute(763, "IsPrimary", true);
                __builder3.AddAttribute(764, "CssClass", "delete-selected-ok");
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(765, "\r\n        ");
            }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(766, "\r\n    ");
        }
        ));
        __builder.AddComponentReferenceCapture(767, (__value) => {
            DeleteSelectedConfirmationDialog = (SfDialog)__value;
        }
        );
        __builder.CloseComponent();
        __builder.AddMarkupContent(768, "\r\n\r\n    ");
        // The record sidebar opens over the element matched by ".grid-content", from the right and
        // with a backdrop. IsOpen is bound two-way to ShowRecordSidebar, so any open or close the
        // sidebar reports is written back to that field.
        __builder.OpenComponent<SfSidebar>(769);
        __builder.AddAttribute(770, "ID", "sidebar");
        __builder.AddAttribute(771, "Target", ".grid-content");
        __builder.AddAttribute(772, "Position", SidebarPosition.Right);
        __builder.AddAttribute(773, "Type", SidebarType.Over);
        __builder.AddAttribute(774, "ShowBackdrop", true);
        __builder.AddAttribute(775, "IsOpen", ShowRecordSidebar);
        __builder.AddAttribute(776, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, (bool __value) => {
            ShowRecordSidebar = __value;
        }
        ));
        __builder.AddAttribute(777, "ChildContent", (RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(778, "\r\n");
            // The body renders only while ShowRecordSidebar is true. It reads
            // SelectedRow.FriendlyID and SelectedRow.ID directly, so it needs SelectedRow to be
            // set whenever that flag is true.
            if (ShowRecordSidebar)
            {
                __builder2.AddContent(779, "                ");
                __builder2.OpenElement(780, "div");
                __builder2.AddAttribute(781, "class", "d-flex flex-column h-100 p-3");
                __builder2.AddMarkupContent(783, "\r\n                    ");
                __builder2.OpenElement(784, "div");
                __builder2.AddAttribute(785, "class", "d-flex justify-content-between mb-3");
                __builder2.AddMarkupContent(787, "\r\n                        ");
                __builder2.OpenElement(788, "div");
                __builder2.AddAttribute(789, "class", "h5 m-0");
                __builder2.AddContent(791, SelectedRow.FriendlyID);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(792, "\r\n                        ");
                __builder2.OpenElement(793, "button");
                __builder2.AddAttribute(794, "type", "button");
                __builder2.AddAttribute(795, "class", "close");
                __builder2.AddAttribute(796, "aria-label", "Close");
                __builder2.AddAttribute(797, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseSideBar));
                __builder2.AddMarkupContent(799, "\r\n                            ");
                __builder2.AddMarkupContent(800, "<span aria-hidden=\"true\">&times;</span>\r\n                        ");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(801, "\r\n                    ");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(802, "\r\n                    ");
                __builder2.OpenElement(803, "div");
                __builder2.AddAttribute(804, "class", "flex-grow-1 sidebar-content");
                __builder2.AddMarkupContent(806, "\r\n                        ");
                __builder2.OpenComponent<SfTab>(807);
                __builder2.AddAttribute(808, "CssClass", "b3-tab");
                // Tabs load on demand, so a tab's content, such as the OneRecord view, is created
                // when the tab is first selected rather than when the sidebar opens.
                __builder2.AddAttribute(809, "LoadOn", ContentLoad.Demand);
                __builder2.AddAttribute(810, "ChildContent", (RenderFragment)((__builder3) => {
                    __builder3.AddMarkupContent(811, "\r\n                            ");
                    __builder3.OpenComponent<TabItems>(812);
                    __builder3.AddAttribute(813, "ChildContent", (RenderFragment)((__builder4) => {
                        __builder4.AddMarkupContent(814, "\r\n");
                        // The Record tab appears only when EnableFullRecordInSidebar is set. It
                        // shows OneRecord for SelectedRow.ID within the same store and list.
                        if (EnableFullRecordInSidebar)
                        {
                            __builder4.AddContent(815, "                                    ");
                            __builder4.OpenComponent<TabItem>(816);
                            __builder4.AddAttribute(817, "HeaderTemplate", (RenderFragment)((__builder5) => {
                                __builder5.AddContent(818, "Record");
                            }
                            ));
                            __builder4.AddAttribute(819, "ContentTemplate", (RenderFragment)((__builder5) => {
                                __builder5.AddMarkupContent(820, "\r\n                                            ");
                                __builder5.OpenComponent<OneRecord<string>>(821);
                                __builder5.AddAttribute(822, "RecordID", SelectedRow.ID);
                                __builder5.AddAttribute(823, "DataStoreName", DataStoreName);
                                __builder5.AddAttribute(824, "DataListName", DataListName);
                                __builder5.CloseComponent();
                                __builder5.AddMarkupContent(825, "\r\n                                        ");
                            }
                            ));
                            __builder4.CloseComponent();
                            __builder4.AddMarkupContent(826, "\r\n");
                        }
                        __builder4.AddMarkupContent(827, "\r\n");
                        if (SidebarCustomTab2 != null)
                        {
                            // SidebarCustomTab2 is called with SelectedRow, and whatever it
                            // renders is placed directly inside TabItems, next to the Record tab.
                            __builder4.AddContent(828, SidebarCustomTab2(SelectedRow));
                        }
                        __builder4.AddMarkupContent(829, "\r\n                            ");
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(830, "\r\n                        ");
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(831, "\r\n                    ");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(832, "\r\n                    ");
                __builder2.OpenElement(833, "div");
                __builder2.AddMarkupContent(835, "\r\n                        ");
                __builder2.OpenComponent<SfButton>(836);
                __builder2.AddAttribute(837, "Content", "Close");
                __builder2.AddAttribute(838, "IsPrimary", true);
                // This Close button and the header close button both call CloseSideBar.
                __builder2.AddAttribute(839, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseSideBar));
                __builder2.AddAttribute(840, "CssClass", "px-3 mt-3");
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(841, "\r\n                    ");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(842, "\r\n                ");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(843, "\r\n");
            }
            __builder2.AddContent(844, "        ");
        }
        ));
        __builder.AddComponentReferenceCapture(845, (__value) => {
            Sidebar = (SfSidebar)__value;
        }
        );
        __builder.CloseComponent();
        __builder.AddMarkupContent(846, "\r\n\r\n    ");
        // The file manager dialog is bound two-way to ShowManageRecordFilesDialog through Visible
        // and VisibleChanged. Its body exists only while that flag is true, so
        // DataRecordFileManager is created again each time the dialog opens, for the current
        // SelectedRow.
        __builder.OpenComponent<SfDialog>(847);
        __builder.AddAttribute(848, "ID", "data-record-file-manager");
        __builder.AddAttribute(849, "Width", "800px");
        __builder.AddAttribute(850, "Height", "600px");
        __builder.AddAttribute(851, "IsModal", true);
        __builder.AddAttribute(852, "Visible", ShowManageRecordFilesDialog);
        __builder.AddAttribute(853, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool __value) => {
            ShowManageRecordFilesDialog = __value;
        }
        ));
        __builder.AddAttribute(854, "ChildContent", (RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(855, "\r\n");
            if (ShowManageRecordFilesDialog)
            {
                __builder2.AddContent(856, "                ");
                __builder2.OpenElement(857, "div");
                __builder2.AddAttribute(858, "class", "d-flex align-items-start py-2");
                __builder2.AddMarkupContent(860, "\r\n                    ");
                __builder2.OpenElement(861, "div");
                __builder2.AddAttribute(862, "class", "flex-fill h5");
                __builder2.AddContent(864, " ");
                __builder2.AddContent(865, SelectedRow.FriendlyID);
                __builder2.AddContent(866, " ");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(867, "\r\n                    ");
                __builder2.OpenElement(868, "button");
                __builder2.AddAttribute(869, "type", "button");
                __builder2.AddAttribute(870, "class", "close");
                __builder2.AddAttribute(871, "aria-label", "Close");
                // The header close button calls CloseDataRecordFileManagerDialog. A close the
                // dialog reports itself goes through VisibleChanged instead.
                __builder2.AddAttribute(872, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDataRecordFileManagerDialog));
                __builder2.AddMarkupContent(874, "\r\n                        ");
                __builder2.AddMarkupContent(875, "<span aria-hidden=\"true\">&times;</span>\r\n                    ");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(876, "\r\n                ");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(877, "\r\n                ");
                __builder2.OpenElement(878, "div");
                __builder2.AddAttribute(879, "class", "record-content");
                __builder2.AddMarkupContent(881, "\r\n                    ");
                __builder2.OpenComponent<DataRecordFileManager>(882);
                __builder2.AddAttribute(883, "DataStoreName", DataStoreName);
                // The list name handed to DataRecordFileManager has every "dbo." removed, so
                // "dbo.Orders" becomes "Orders". NotesServiceUrl passes through unchanged.
                __builder2.AddAttribute(884, "DataListName", DataListName.Replace("dbo.", string.Empty));
                __builder2.AddAttribute(885, "RecordID", SelectedRow.ID);
                __builder2.AddAttribute(886, "NotesServiceUrl", NotesServiceUrl);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(887, "\r\n                ");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(888, "\r\n");
            }
            __builder2.AddContent(889, "        ");
        }
        ));
        __builder.AddComponentReferenceCapture(890, (__value) => {
            ManageRecordFilesDialog = (SfDialog)__value;
        }
        );
        __builder.CloseComponent();
        __builder.AddMarkupContent(891, "\r\n");
        // Closing the wrapper after the dialogs and sidebar keeps them inside the wrapper element
        // in the render tree, together with the grid.
        __builder.CloseElement();
    }
}
