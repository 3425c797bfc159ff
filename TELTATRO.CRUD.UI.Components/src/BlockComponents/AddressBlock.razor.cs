/*
 * Renders an address entry block: a bold header label, then Address1 and Address2 each in their
 * own div, then one row holding City, State and postal code. A field is drawn only when the model
 * names a column for it and Record holds that key, and its starting value is read from Record.
 * Each edit is raised through ValueChanged as a (column name, new value) pair for the parent to
 * apply. Validation styling and messages come from the cascading EditContext, keyed by the same
 * column names.
 */
using TELTATRO.CRUD.UI.Components.EditFields;
using TELTATRO.CRUD.UI.Components.InputComponents;
using TELTATRO.CRUD.UI.Components.Model.Blocks;
using Humanizer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TELTATRO.CRUD.UI.Components.BlockComponents;

public class AddressBlock : ComponentBase
{
    /// <summary>
    /// Only Address1 gets a minimum length; the other fields pass null, so no MinLength attribute
    /// is set on them.
    /// </summary>
    private const int Address1MinLength = 5;

    [Parameter]
    public string ComponentID { get; set; } = default!;

    [Parameter]
    public AddressBlockModel AddressBlockModel { get; set; } = default!;

    [Parameter]
    public IDictionary<string, object> Record { get; set; }

    [Parameter]
    public EventCallback<(string Name, object Value)> ValueChanged { get; set; }

    [CascadingParameter]
    private EditContext CurrentEditContext { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mb-3");

        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "id", "label_AddressBlock-" + ComponentID);
        builder.AddAttribute(4, "class", "font-weight-bold");
        builder.AddContent(5, AddressHeaderText);
        builder.CloseElement();

        // The wrapping div is emitted even when the field is skipped, so an empty spacer keeps its
        // place in the layout.
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "mb-2");
        if (HasColumn(AddressBlockModel?.Address1ColumnName))
        {
            BuildTextField(builder, 8, "data_Address1-", AddressBlockModel.Address1ColumnName, Address1MinLength);
        }
        builder.CloseElement();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "mb-2");
        if (HasColumn(AddressBlockModel?.Address2ColumnName))
        {
            BuildTextField(builder, 11, "data_Address2-", AddressBlockModel.Address2ColumnName, null);
        }
        builder.CloseElement();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "row");
        if (HasColumn(AddressBlockModel?.CityColumnName))
        {
            // Widths 7, 2 and 3 together fill a 12-column grid row; a skipped field just leaves
            // its share empty.
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "col-7");
            BuildTextField(builder, 16, "data_City-", AddressBlockModel.CityColumnName, null);
            builder.CloseElement();
        }
        if (HasColumn(AddressBlockModel?.StateColumnName))
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "col-2");
            BuildTextField(builder, 19, "data_State-", AddressBlockModel.StateColumnName, null);
            builder.CloseElement();
        }
        if (HasColumn(AddressBlockModel?.PostalCodeColumnName))
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "col-3");
            BuildTextField(builder, 22, "data_Zip-", AddressBlockModel.PostalCodeColumnName, null);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// A null model gives a null column name here, so every field is skipped and BuildTextField
    /// never reads a null AddressBlockModel.
    /// </summary>
    private bool HasColumn(string columnName)
    {
        return !string.IsNullOrEmpty(columnName) && Record.ContainsKey(columnName);
    }

    private void BuildTextField(RenderTreeBuilder builder, int sequence, string idPrefix, string columnName, decimal? minLength)
    {
        // The region scopes the sequence numbers 0 to 11 below, so they can repeat across the five
        // calls without clashing with the outer numbers.
        builder.OpenRegion(sequence);

        builder.OpenComponent<TextField>(0);
        builder.AddAttribute(1, "ID", idPrefix + ComponentID);
        builder.AddAttribute(2, "HtmlInputType", DataInputType.Text);
        builder.AddAttribute(3, "Value", Record[columnName]);
        builder.AddAttribute(4, "IsRequired", AddressBlockModel.IsRequired);
        builder.AddAttribute(5, "IsReadonly", AddressBlockModel.IsReadOnly);
        if (minLength.HasValue)
        {
            builder.AddAttribute(6, "MinLength", minLength);
        }
        // Humanizer turns the column name into readable text, e.g. "PostalCode" becomes "Postal
        // code".
        builder.AddAttribute(7, "Placeholder", columnName.Humanize());
        builder.AddAttribute(8, "ValidationCssClasses", GetValidationCssClass(columnName));
        // The closure captures columnName so the parent learns which Record key the new value
        // belongs to.
        builder.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<object>(this, async value => await ValueChanged.InvokeAsync((columnName, value))));
        builder.CloseComponent();

        builder.OpenComponent<FieldValidationMessage>(10);
        builder.AddAttribute(11, "For", columnName);
        builder.CloseComponent();

        builder.CloseRegion();
    }

    private string GetValidationCssClass(string columnName)
    {
        // Without a cascading EditContext, e.g. outside an EditForm, no validation class is
        // applied.
        if (CurrentEditContext is not null && !string.IsNullOrEmpty(columnName))
        {
            return CurrentEditContext.FieldCssClass(CurrentEditContext.Field(columnName));
        }

        return string.Empty;
    }

    /// <summary>
    /// Falls back to "Address" when either the model or its header text is null.
    /// </summary>
    private string AddressHeaderText => AddressBlockModel?.AddressHeaderText ?? "Address";
}
