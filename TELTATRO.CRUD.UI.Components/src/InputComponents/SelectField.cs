/*
 * A Blazor drop-down whose options come from rows fetched for a data list and foreign key.
 * SetParametersAsync rejects a supplied but empty ForeignKey, and sends that and any other
 * parameter error to OnException instead of throwing. OnInitializedAsync fills Items with a blank
 * entry, then one entry per fetched row, and marks the row matching Value as selected.
 * BuildRenderTree renders Items as option elements and routes change events to the inherited
 * OnValueChanged.
 */
using TELTATRO.CRUD.UI.Components.InputComponents.Model;
using TELTATRO.CRUD.UI.Components.Operations;
using TELTATRO.ServiceInfrastructure.OtherExtensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TELTATRO.CRUD.UI.Components.InputComponents
{
    public class SelectField : DropDownBase
    {
        [Parameter] public string ForeignKey { get; set; }
      

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            try
            {
                // ForeignKey is checked only when the caller supplies it, so omitting it entirely
                // skips this check.
                if (parameters.TryGetValue(nameof(ForeignKey), out string foreignKey))
                {
                    if (foreignKey.IsNullOrEmpty())
                        throw new ArgumentNullException(nameof(ForeignKey));
                }
                await base.SetParametersAsync(parameters);
            }
            catch (Exception exception)
            {
                // Because the exception is caught here, base.SetParametersAsync never runs after
                // an empty key, and no parameters are applied.
                await OnException.InvokeAsync(exception);
            }
        }

        protected override async Task OnInitializedAsync()
        {
            //Add blank item
            Items = new List<SelectListItem>() { new SelectListItem() };

            _dataListQuery = new DataListQuery(QueryServiceBaseURL);
            var foreignItems = await _dataListQuery.GetQuickViewReferencedItems(DataListName, ForeignKey, DataListCatalogName);
            
            // A null or empty result leaves only the blank entry.
            if (foreignItems != null && foreignItems.Any())
            {
                var isSelected = false;
                foreach (var definedListItem in foreignItems)
                {
                    isSelected = false;
                    // Matching is by string form, so a Value of 5 selects the row whose FriendlyID
                    // is "5".
                    if (Value?.ToString() == definedListItem.GetSafeStringValue("FriendlyID"))
                    {
                        isSelected = true;
                    }
                    this.Items.Add(new SelectListItem { Text = definedListItem.GetSafeStringValue("FriendlyName"), Value = definedListItem.GetSafeStringValue("FriendlyID"), Selected = isSelected });
                }
            }
            // The base method runs only after Items is fully built.
            await base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "select");
            __builder.AddAttribute(1, "id", ID);
            __builder.AddAttribute(2, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnValueChanged));
            __builder.AddAttribute(3, "class", "form-control");
            __builder.AddMarkupContent(4, "\n");

            // Each option reuses sequence numbers 5 to 12, which Blazor requires to stay constant
            // for content repeated in a loop.
            foreach (var s in Items)
            {
                __builder.AddContent(5, "        ");
                __builder.OpenElement(6, "option");
                __builder.AddAttribute(7, "value", s.Value);
                // Blazor omits the attribute when the value is false, so only selected rows carry
                // it.
                __builder.AddAttribute(8, "selected", s.Selected);
                __builder.AddMarkupContent(9, "\n            ");
                __builder.AddContent(10, s.Text);
                __builder.AddMarkupContent(11, "\n        ");
                __builder.CloseElement();
                __builder.AddMarkupContent(12, "\n");
            }

            __builder.CloseElement();
        }
    }
}
