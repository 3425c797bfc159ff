/*
 * Fills a select element from a named data list and reports the chosen row as a SelectListItem.
 * Initialization loads rows through DataListQuery, marks the row whose _id matches Value (or else
 * the first row) and raises SelectedItemChanged with it. Option values are row _ids, so a browser
 * change is mapped back to its item by ID, stored as CurrentValue and raised again.
 */
using TELTATRO.CRUD.DataAccess;
using TELTATRO.CRUD.UI.Components.InputComponents.Model;
using TELTATRO.Data.Core.Dictionaries;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TELTATRO.CRUD.UI.Components.InputComponents;

public class DropDown : DropDownBase
{
    [Parameter]
    public string TextColumnName { get; set; } = "FriendlyName";

    /// <summary>
    /// Validation failures from the base, such as an empty DataStoreName, go to OnException, and
    /// the parameters of that call are then not applied.
    /// </summary>
    public override async Task SetParametersAsync(ParameterView parameters)
    {
        try
        {
            await base.SetParametersAsync(parameters);
        }
        catch (Exception e)
        {
            await OnException.InvokeAsync(e);
        }
    }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            // Items is rebuilt on each initialization. A null or empty result leaves an empty
            // list, so no item is selected and no event is raised.
            Items = new List<SelectListItem>();
            var results = await DataListQuery.GetDataList(DataStoreName, DataListName);
            if (results?.Any() ?? false)
            {
                bool isValueMatching;
                bool anyValueMatching = false;

                foreach (var rowData in results)
                {
                    isValueMatching = false;
                    // The match is made on strings, so a Value of 42 matches a row whose _id reads
                    // "42". If several rows match, all of them are marked selected, and only the
                    // first is reported below.
                    if (this.Value?.ToString() == rowData.GetSafeStringValue("_id")) isValueMatching = anyValueMatching = true;

                    Items.Add(
                        new SelectListItem
                        {
                            ID = rowData.GetSafeStringValue("_id"),
                            FriendlyID = rowData.GetSafeStringValue("FriendlyID"),
                            Text = rowData.GetSafeStringValue(TextColumnName),
                            Selected = isValueMatching
                        }
                    );
                }

                // This runs only when rows exist, so Items[0] is present.
                if (!anyValueMatching)
                {
                    Items[0].Selected = true;
                }
            }

            await base.OnInitializedAsync();

            var selected = Items.FirstOrDefault(x => x.Selected);
            if (selected is not null) await this.SelectedItemChanged.InvokeAsync(selected);
        }
        catch (Exception e)
        {
            await OnException.InvokeAsync(e);
        }
    }

    protected override void OnValueChanged(ChangeEventArgs e)
    {
        // e.Value is the chosen option's ID string. CurrentValue becomes the whole SelectListItem,
        // or null when no ID matches, without going through the string parsing that DropDownBase
        // rejects.
        var value = Items.FirstOrDefault(x => x.ID == (string)e.Value);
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
        if (Disabled)
        {
            builder.AddAttribute(4, "disabled");
        }

        foreach (var item in this.Items)
        {
            builder.OpenElement(5, "option");
            builder.AddAttribute(6, "value", item.ID);
            builder.AddAttribute(7, "selected", item.Selected);
            builder.AddContent(8, item.Text);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
