/*
 * Shows a select list whose options come from a stored data list fetched during initialization.
 * Each record's _id becomes the option value, and the column named by TextColumnName becomes its
 * text. An option is preselected when its _id equals Value as a string; otherwise the first option
 * is. The preselected item is reported through SelectedItemChanged right after loading. A later
 * pick replaces Value with the chosen SelectListItem itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using TELTATRO.CRUD.UI.Components.InputComponents.Model;
using TELTATRO.Data.Core.Dictionaries;

namespace TELTATRO.CRUD.UI.Components.InputComponents
{
    public class DropDown : DropDownBase
    {
        /// <summary>
        /// if defined listname is simple drop down list set the title or description column and 
        /// 
        /// default: FriendlyName
        /// </summary>
        [Parameter]
        public string TextColumnName { get; set; } = "FriendlyName";

        /// <summary>
        /// The parameter checks in DropDownBase throw on an empty store or list name; the catch
        /// turns that into an OnException callback.
        /// </summary>
        public override async Task SetParametersAsync(ParameterView parameters)
        {
            try {
                await base.SetParametersAsync(parameters);
            }
            catch (System.Exception e)
            {
                await base.OnException.InvokeAsync(e);
            }
        }

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // Assigned before the first await, so the render that happens while the query is
                // pending loops over an empty list rather than null.
                Items = new List<SelectListItem>();

                var definedListItems = await DataListQuery.GetDataList(DataStoreName, DataListName);

                if (definedListItems != null && definedListItems.Any())
                {
                    bool isAnySelected = false;
                    foreach (var definedListItem in definedListItems)
                    {
                        // Example: with Value 7 and records whose _id is 3 and 7, the second
                        // option is selected. A null Value never matches, so the first option is
                        // chosen below.
                        var isSelected = Value?.ToString() == definedListItem.GetSafeStringValue("_id");
                        if (isSelected)
                            isAnySelected = true;

                        Items.Add(new SelectListItem
                        {
                            ID = definedListItem.GetSafeStringValue("_id"),
                            FriendlyID = definedListItem.GetSafeStringValue("FriendlyID"),
                            Text = definedListItem.GetSafeStringValue(TextColumnName),
                            Selected = isSelected
                        });
                    }
                    // This runs only when the list has at least one item, so indexing position
                    // zero cannot fail.
                    if (!isAnySelected) Items[0].Selected = true; // make sure first is always selected!;
                }
                await base.OnInitializedAsync();
                var selected = base.Items.FirstOrDefault(x => x.Selected);

                if (selected != null)
                {
                    await base.SelectedItemChanged.InvokeAsync(selected);
                }
            }
            catch (System.Exception e)
            {
                await OnException.InvokeAsync(e);
            }
        }

        protected override void OnValueChanged(ChangeEventArgs e)
        {
            // Options carry the ID as their value, so the lookup is by ID; an unmatched value sets
            // CurrentValue to null.
            var selItem = Items.FirstOrDefault(x => x.ID == (string)e.Value);
            CurrentValue = selItem;
            SelectedItemChanged.InvokeAsync(selItem);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "select");
            builder.AddAttribute(1, "id", ID);
            builder.AddAttribute(2, "class", GetInputCssClass());

            builder.AddAttribute(3, "onchange", EventCallback.Factory.CreateBinder(this, value => OnValueChanged(new ChangeEventArgs { Value = value }), CurrentValueAsString));
            if (Disabled)
                builder.AddAttribute(4, "disabled");
            builder.AddAttribute(5, "onfocusout", EventCallback.Factory.Create(this, () => MarkTouched()));

            foreach (var item in Items)
            {
                builder.OpenElement(6, "option");
                builder.AddAttribute(7, "value", item.ID);
                builder.AddAttribute(8, "selected", item.Selected);
                builder.AddContent(9, item.Text);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
