/*
 * Shows the defined-list entries for one list type in a Syncfusion drop-down, loading the rows
 * from a data store through the injected query service. SetParametersAsync checks the required
 * parameters each time parameters are set. The first OnAfterRenderAsync then loads the rows,
 * builds sorted DefinedListItem options, selects an entry from Value or the default flag, and
 * re-renders. A user's pick goes through ChangeDropdownValue, which notifies SelectedItemChanged,
 * then any handlers added through AddItemChangedHandler, then ValueChanged. _items and
 * _selectedValue are the state that loading, event handling and BuildRenderTree share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.Logging;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.CRUD.UI.Components.Extensions;
using TELTATRO.CRUD.UI.Components.Model;
using TELTATRO.Data.Core.Dictionaries;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.DropDowns;
using TELTATRO.CRUD.DataAccess;

namespace TELTATRO.CRUD.UI.Components
{
    /// <summary>
    /// The Obsolete attribute with error set to true makes any reference to this class a compile
    /// error, and its message names the type to use instead.
    /// </summary>
    [Obsolete("use TELTATRO.UI.Components.DefinedListDropDownSF", true)]
    public class DefinedListDropDownSF : ComponentBase
    {
        [Parameter] public string ID { get; set; }
        [Inject] public IErrorLogger ErrorLogger { get; set; }
        [Inject] public IDataListQuery DataListQuery { get; set; }
        [Parameter] public bool IsRequired { get; set; }
        [Parameter] public string ValidationCssClasses { get; set; }
        [Parameter] public object Value { get; set; }
        [Parameter] public EventCallback<Exception> OnException { get; set; }
        [Parameter] public string CssClasses { get; set; }
        [Parameter][EditorRequired] public string DataStoreName { get; set; }
        [Parameter] public string DefinedListType { get; set; }
        /// <summary>
        /// A subclass can return false to make DefinedListType optional. With no type,
        /// RebuildDropDownOptions skips the query and the list stays empty.
        /// </summary>
        protected virtual bool RequireDefinedListType => true;
        [Parameter] public EventCallback<DefinedListItem> SelectedItemChanged { get; set; }
        [Parameter] public EventCallback<string> ValueChanged { get; set; }
        [Parameter] public string PlaceHolderText { get; set; }
        [Parameter] public bool AllowGrouping { get; set; } = false;
        [Parameter] public string GroupByFieldName { get; set; } = string.Empty;
        /// <summary>
        /// A subclass overrides this to disable the drop-down, and BuildRenderTree passes the
        /// negated value as Enabled.
        /// </summary>
        protected virtual bool IsDisabled => false;

        protected List<DefinedListItem> _items { get; set; }
        private readonly string _dataListName = "DefinedList";
        /// <summary>
        /// Extra listeners added by AddItemChangedHandler. InvokeSelectedItemChanged awaits them
        /// one at a time, in the order they were added, after SelectedItemChanged has run.
        /// </summary>
        private List<Func<DefinedListItem, Task>> _additionalItemChangedHandlers = new List<Func<DefinedListItem, Task>>();
        /// <summary>
        /// The value bound to the Syncfusion list. Loading, the list's own ValueChanged binding and
        /// ChangeDropdownValue all write it.
        /// </summary>
        private string _selectedValue = string.Empty;

        public DefinedListDropDownSF()
        {
            _items = new List<DefinedListItem>();
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // The base call assigns the incoming parameters to the properties first, so
            // AllowGrouping below already holds the value from this call.
            await base.SetParametersAsync(parameters);

            // TryGetValue only sees parameters supplied in this call, so a missing DataStoreName
            // throws the same ArgumentNullException as an empty one.
            if (parameters.TryGetValue("DataStoreName", out string dataStoreName))
            {
                if (dataStoreName.IsNullOrEmpty())
                {
                    throw new ArgumentNullException("DataStoreName");
                }
            }
            else
            {
                throw new ArgumentNullException("DataStoreName");
            }

            // This is read after assignment, so an override of RequireDefinedListType decides
            // whether a missing or empty DefinedListType throws.
            if (RequireDefinedListType)
            {
                if (parameters.TryGetValue("DefinedListType", out string definedType))
                {
                    if (definedType.IsNullOrEmpty())
                    {
                        throw new ArgumentNullException("DefinedListType");
                    }
                }
                else
                {
                    throw new ArgumentNullException("DefinedListType");
                }
            }

            if (AllowGrouping == true)
            {
                // if grouping is true, then the GroupByFieldName cannot be null or empty
                if (parameters.TryGetValue("GroupByFieldName", out string fieldName))
                {
                    // Unlike the checks above, this one also rejects a name made only of
                    // whitespace.
                    if (string.IsNullOrWhiteSpace(fieldName))
                    {
                        throw new ArgumentNullException("GroupByFieldName");
                    }
                }
                else
                {
                    throw new ArgumentNullException("GroupByFieldName");
                }
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Loading runs only on the first render, so later changes to Value or DefinedListType
            // do not reload the options.
            if (firstRender)
            {
            
                await RebuildDropDownOptions();

                // Changes made after a render are not drawn on their own, so this call triggers a
                // second render that shows the loaded items.
                StateHasChanged();

            }
        }

        protected async Task RebuildDropDownOptions()
        {

            try
            {

                _items = new List<DefinedListItem>();

                // A blank type skips the query and yields no rows. The list then stays empty and
                // gets no blank entry.
                var dataSetItems = string.IsNullOrWhiteSpace(DefinedListType)
                    ? Array.Empty<IDictionary<string, object>>()
                    : await  DataListQuery.GetByFieldValue(DataStoreName, _dataListName, "DefinedListType", DefinedListType);

                if (dataSetItems != null && dataSetItems.Any())
                {
                    bool isSelected = false;

                    foreach (IDictionary<string, object> item in dataSetItems)
                    {
                        // Reset for each row. A row is selected when Value's string form equals
                        // its DefinedListValue, so a Value of 3 matches the text "3".
                        isSelected = false;

                        if (this.Value?.ToString() == item.GetSafeStringValue("DefinedListValue"))
                            isSelected = true;

                        // A missing or unreadable default flag counts as not default.
                        bool isDefault = item.GetSafeBooleanValue("DefinedListDefault") ?? false;

                        // With grouping on, GroupByField takes the text before the first
                        // underscore of the grouping column and humanizes it, so "SALES_EAST"
                        // starts from "SALES". With grouping off it is empty.
                        _items.Add(new DefinedListItem()
                        {
                            ID = item.GetSafeStringValue("_id"),
                            DefinedListValue = item.GetSafeStringValue("DefinedListValue"),
                            DefinedListDescription = item.GetSafeStringValue("DefinedListDescription"),
                            DefinedListType = item.GetSafeStringValue("DefinedListType"),
                            DefinedListDefault = isDefault,
                            DefinedListSort = item.GetSafeIntValue("DefinedListSort"),
                            Selected = isSelected || isDefault,
                            GroupByField = AllowGrouping == false ? string.Empty : item.GetSafeStringValue(GroupByFieldName).Split("_")?[0].HumanizeDefinedListItemText()
                        });

                        // Each selected or default row overwrites _selectedValue, so the value
                        // from the last such row in query order is kept.
                        if (isSelected || isDefault)
                        {
                            _selectedValue = item.GetSafeStringValue("DefinedListValue");
                        }
                    }
                    // Sorts by DefinedListSort and breaks ties by description, so rows (2,"A") and
                    // (1,"Z") come out with the 1 first.
                    _items = _items.OrderBy(x => x.DefinedListSort).ThenBy(x => x.DefinedListDescription).ToList();
                    // If a row is preselected, IsRequired is cleared. Otherwise, when no
                    // placeholder text is shown, a blank item at index 0 gives the user an empty
                    // choice.
                    if (_items.Exists(i => i.Selected))
                    {
                        IsRequired = false;
                    }
                    else if (string.IsNullOrWhiteSpace(PlaceHolderText))
                    {
                        // Add empty item
                        _items.Insert(0, new DefinedListItem());
                    }
                }

                // The first Selected item after sorting is reported to listeners. If no item is
                // selected, no notification is raised.
                var selectedItem = _items.FirstOrDefault(x => x.Selected);
                if (selectedItem != null)
                    await InvokeSelectedItemChanged(selectedItem);
            }
            catch (SimpleFriendlyException ex)
            {
                // Errors are logged and passed to OnException rather than thrown out of the render
                // cycle. The general catch below handles every other exception the same way.
                ErrorLogger.AddToErrorLog(ex);
                await OnException.InvokeAsync(ex);
            }
            catch (Exception ex)
            {
                ErrorLogger.AddToErrorLog(ex);
                await OnException.InvokeAsync(ex);
            }
        }

        /// <summary>
        /// SelectedItemChanged runs first, then each extra handler in turn, and each one finishes
        /// before the next starts.
        /// </summary>
        private async Task InvokeSelectedItemChanged(DefinedListItem item)
        {
            await SelectedItemChanged.InvokeAsync(item);

            foreach (Func<DefinedListItem, Task> handler in _additionalItemChangedHandlers)
            {
                await handler(item);
            }
        }

        public async Task ChangeDropdownValue(ChangeEventArgs<string, DefinedListItem> args)
        {
            // A null args.Value is ignored, which leaves Value and _selectedValue unchanged.
            if (args.Value != null)
            {
                // Matches by DefinedListValue. A value not in _items gives null, which still goes
                // to the listeners and sets _selectedValue to null.
                var selectedItem = _items.FirstOrDefault(x => x.DefinedListValue == args.Value);

                await InvokeSelectedItemChanged(selectedItem);

                _selectedValue = selectedItem?.DefinedListValue;
                // Value is updated here before ValueChanged is raised, so the parent's binding and
                // this component hold the same value.
                this.Value = _selectedValue;
                await ValueChanged.InvokeAsync(_selectedValue);
            }
        }

        internal void AddItemChangedHandler(Func<DefinedListItem, Task> handler)
        {
            _additionalItemChangedHandlers.Add(handler);
        }

        /// <summary>
        /// For example, CssClasses "form-control" with a null ValidationCssClasses gives
        /// "form-control ", which Trim turns into "form-control". If both are empty the result is
        /// "".
        /// </summary>
        protected virtual string GetInputCssClass()
        {
            // if one param is empty, the .Replace... below will remove the double space
            return (CssClasses + " " + ValidationCssClasses).Replace("  ", " ").Trim();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (_items != null)
            {
                builder.OpenComponent<SfDropDownList<string, DefinedListItem>>(1);
                builder.AddAttribute(2, "Enabled", !IsDisabled);
                builder.AddAttribute(3, "Placeholder", PlaceHolderText);
                builder.AddAttribute(4, "DataSource", (IEnumerable<DefinedListItem>)_items);
                builder.AddAttribute(5, "AllowFiltering", false);
                builder.AddAttribute(6, "CssClass", GetInputCssClass());
                builder.AddAttribute(7, "Value", _selectedValue);
                // Keeps _selectedValue in step with the list's own binding. Together with
                // ValueExpression below, this forms the Value, ValueChanged and ValueExpression
                // set that Blazor binding uses.
                builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _selectedValue = value; }));
                builder.AddAttribute(9, "ValueExpression", (Expression<Func<string>>)(() => _selectedValue));
                builder.AddAttribute(10, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    childBuilder.OpenComponent<DropDownListEvents<string, DefinedListItem>>(12);
                    // A user's change in the list is routed to ChangeDropdownValue.
                    childBuilder.AddAttribute(13, "ValueChange", EventCallback.Factory.Create<ChangeEventArgs<string, DefinedListItem>>(this, ChangeDropdownValue));
                    childBuilder.CloseComponent();

                    // The shared item template shows the description and falls back to the value
                    // when the description is empty. The blank item has neither, so it shows no
                    // text.
                    RenderFragment<DefinedListItem> itemTemplate = context => itemBuilder =>
                    {
                        itemBuilder.OpenElement(25, "span");
                        itemBuilder.AddAttribute(26, "class", "b3-definedlist-item");
                        itemBuilder.AddContent(28, string.IsNullOrEmpty(context.DefinedListDescription) ? context.DefinedListValue : context.DefinedListDescription);
                        itemBuilder.CloseElement();
                    };

                    if (AllowGrouping)
                    {
                        childBuilder.OpenComponent<ComboBoxTemplates<DefinedListItem>>(16);
                        childBuilder.AddAttribute(17, "GroupTemplate", (RenderFragment<ComposedItemModel<DefinedListItem>>)(context => groupBuilder =>
                        {
                            groupBuilder.OpenElement(19, "span");
                            groupBuilder.AddAttribute(20, "class", "b3-definedlist-group");
                            groupBuilder.AddContent(21, context.Text);
                            groupBuilder.CloseElement();
                        }));
                        childBuilder.AddAttribute(23, "ItemTemplate", itemTemplate);
                        childBuilder.CloseComponent();

                        childBuilder.OpenComponent<DropDownListFieldSettings>(32);
                        // These strings are DefinedListItem property names that the list reads by
                        // name, so renaming a property means changing them here too.
                        childBuilder.AddAttribute(33, "GroupBy", "GroupByField");
                        childBuilder.AddAttribute(34, "Text", "DefinedListDescription");
                        childBuilder.AddAttribute(35, "Value", "DefinedListValue");
                        childBuilder.CloseComponent();
                    }
                    else
                    {
                        childBuilder.OpenComponent<ComboBoxTemplates<DefinedListItem>>(38);
                        childBuilder.AddAttribute(39, "ItemTemplate", itemTemplate);
                        childBuilder.CloseComponent();

                        childBuilder.OpenComponent<DropDownListFieldSettings>(48);
                        childBuilder.AddAttribute(49, "Text", "DefinedListDescription");
                        childBuilder.AddAttribute(50, "Value", "DefinedListValue");
                        childBuilder.CloseComponent();
                    }
                }));
                builder.CloseComponent();
            }

            // The style block is emitted even when _items is null. It bolds group headers and
            // indents the items.
            builder.AddMarkupContent(55, "<style>\n    .b3-definedlist-group {\n        font-weight: bold;\n        font-size: larger;\n    }\n\n    .b3-definedlist-item {\n        margin-left: 10px;\n    }\n</style>");
        }

    }
}
