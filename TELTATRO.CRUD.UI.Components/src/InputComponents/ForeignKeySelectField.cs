/*
 * Shows a select list of referenced records, fetched by list name, foreign key and store name,
 * with a blank first option. Options use FriendlyID as their value, both for matching the incoming
 * Value and for finding the picked item, and they are sorted by their FriendlyName text. Choosing
 * an option stores the whole SelectListItem in Value and reports it through SelectedItemChanged.
 */
using TELTATRO.Common.OtherExtensions;
using TELTATRO.CRUD.UI.Components.InputComponents.Model;
using TELTATRO.Data.Core.Dictionaries;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TELTATRO.CRUD.UI.Components.InputComponents
{
    public class ForeignKeySelectField : DropDownBase
    {
        [Parameter]
        public string ForeignKey { get; set; }

        /// <summary>
        /// Controls the disabled attribute of this field; the inherited Disabled parameter is not
        /// read here.
        /// </summary>
        [Parameter]
        public bool IsDisabled { get; set; }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            try {
                // Only a ForeignKey passed as null or empty is rejected. The exception is caught
                // and handed to OnException, like the base class checks.
                if (parameters.TryGetValue<string>(nameof(this.ForeignKey), out var foreignKey))
                {
                    if (foreignKey.IsNullOrEmpty())
                        throw new ArgumentNullException(nameof(ForeignKey));
                }
                 await base.SetParametersAsync(parameters);
            }
            catch (Exception e)
            {
                if (!OnException.HasDelegate) OnException = parameters.GetValueOrDefault<EventCallback<Exception>>(nameof(OnException));
                await OnException.InvokeAsync(e);
            }
        }

        protected override async Task OnInitializedAsync()
        {
            // Set before the first await, so the first render already shows the blank entry. That
            // entry is not part of the sort below, so it stays first.
            Items = new List<SelectListItem>() { new SelectListItem() };
            var definedListItems = await DataListQuery.GetQuickViewReferencedItems(DataListName,ForeignKey, DataStoreName);

            if (definedListItems != null && definedListItems.Any())
            {
                // Example: records named Beta and Alpha give the options blank, Alpha, Beta. No
                // option is forced selected when none matches Value, so the browser shows the
                // blank first one.
                Items.AddRange(definedListItems
                    .Select(definedListItem => new
                    {
                        definedListItem,
                        isSelected = Value?.ToString() == definedListItem.GetSafeStringValue("FriendlyID")
                    })
                    .Select(x => new
                    {
                        x,
                        text = x.definedListItem.GetSafeStringValue("FriendlyName")
                    })
                    .OrderBy(x => x.text).Select(t => new SelectListItem()
                    {
                        ID = t.x.definedListItem.GetSafeStringValue("_id"),
                        FriendlyID = t.x.definedListItem.GetSafeStringValue("FriendlyID"),
                        Text = t.text,
                        Selected = t.x.isSelected
                    }));
            }
            await base.OnInitializedAsync();
        }

        protected override void OnValueChanged(ChangeEventArgs e)
        {
            // Looks up by FriendlyID because that is what each option carries as its value; the
            // blank option (no FriendlyID) comes back as the blank item, so callers get an item.
            var selItem = Items.FirstOrDefault(x => (x.FriendlyID ?? "") == ((string)e.Value ?? ""));
            CurrentValue = selItem;
            SelectedItemChanged.InvokeAsync(selItem);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "select");
            builder.AddAttribute(1, "id", ID);
            builder.AddAttribute(2, "class", GetInputCssClass());

            builder.AddAttribute(3, "onchange", EventCallback.Factory.CreateBinder(this, value => OnValueChanged(new ChangeEventArgs { Value = value }), CurrentValueAsString));
            if (IsDisabled)
                builder.AddAttribute(4, "disabled", "disabled");
            builder.AddAttribute(5, "onfocusout", EventCallback.Factory.Create(this, () => MarkTouched()));

            foreach (var item in Items)
            {
                builder.OpenElement(6, "option");
                builder.AddAttribute(7, "value", item.FriendlyID);
                builder.AddAttribute(8, "selected", item.Selected);
                builder.AddContent(9, item.Text);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
