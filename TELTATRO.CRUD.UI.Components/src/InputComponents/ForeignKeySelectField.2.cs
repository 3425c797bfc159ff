/*
 * Select for a foreign-key field: it loads referenced items by list name and ForeignKey, puts a
 * blank entry first, then lists the items sorted by FriendlyName. Options carry the row's
 * FriendlyID rather than its _id. Both the initial selection and the change lookup match on
 * FriendlyID.
 */
using TELTATRO.CRUD.DataAccess;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TELTATRO.CRUD.UI.Components.InputComponents.Model;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.Data.Core.Dictionaries;

namespace TELTATRO.CRUD.UI.Components.InputComponents;

public class ForeignKeySelectField : DropDownBase
{
    [Parameter]
    public string ForeignKey { get; set; }

    [Parameter]
    public bool IsDisabled { get; set; }

    public override async Task SetParametersAsync(ParameterView parameters)
    {
        try
        {
            // A supplied but empty ForeignKey throws before the base checks run. The exception
            // goes to OnException, and the parameters of that call are not applied.
            if (parameters.TryGetValue<string>(nameof(ForeignKey), out var foreignKey)
                && foreignKey.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(ForeignKey));
            await base.SetParametersAsync(parameters);
        }
        catch (Exception e)
        {
            await OnException.InvokeAsync(e);
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // The default-constructed first item gives an empty choice. Unlike DropDown, no row is
        // forced to be selected when Value matches nothing.
        Items = new List<SelectListItem>() { new() };
        var results =
            await DataListQuery.GetQuickViewReferencedItems(DataListName, ForeignKey, DataStoreName);
        if (results?.Any() ?? false)
        {
            Items.AddRange(
                results.Select(definedListItem => new
                    {
                        definedListItem,
                        isSelected = this.Value?.ToString() == definedListItem.GetSafeStringValue("FriendlyID")
                    })
                    .Select(c => new { c, text = c.definedListItem.GetSafeStringValue("FriendlyName") })
                    .OrderBy(c => c.text)
                    .Select(c => new SelectListItem
                        {
                            ID = c.c.definedListItem.GetSafeStringValue("_id"),
                            FriendlyID = c.c.definedListItem.GetSafeStringValue("FriendlyID"),
                            Text = c.text,
                            Selected = c.c.isSelected
                        }
                    ));
        }

        await base.OnInitializedAsync();
    }

    protected override void OnValueChanged(ChangeEventArgs e)
    {
        // e.Value is the chosen option's FriendlyID, and the matching SelectListItem, or null,
        // becomes CurrentValue.
        var value = Items.FirstOrDefault(x => x.FriendlyID == (string)e.Value);
        this.CurrentValue = value;

        SelectedItemChanged.InvokeAsync(value);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "select");
        builder.AddAttribute(1, "id", this.ID);
        builder.AddAttribute(2, "class", GetInputCssClass());

        builder.AddAttribute(
            3,
            "onchange",
            EventCallback.Factory.CreateBinder(this, value => OnValueChanged(new ChangeEventArgs { Value = value }),
                CurrentValueAsString));
        if (IsDisabled)
        {
            builder.AddAttribute(4, "disabled", "disabled");
        }

        foreach (var item in this.Items)
        {
            builder.OpenElement(5, "option");
            builder.AddAttribute(6, "value", item.FriendlyID);
            builder.AddAttribute(7, "selected", item.Selected);
            builder.AddContent(8, item.Text);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
