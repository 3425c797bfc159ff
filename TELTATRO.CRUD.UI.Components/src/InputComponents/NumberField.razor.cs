/*
 * Renders one HTML input for numeric-style entry, bound through the base class's
 * CurrentValueAsString. The min, max, step, readonly and placeholder attributes are written only
 * when their parameters are set. A change event passes the raw string to OnValueChanged, and
 * losing focus marks the field as touched. Parsing never fails, so the bound value is always the
 * text exactly as typed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TELTATRO.CRUD.UI.Components.EditFields;

namespace TELTATRO.CRUD.UI.Components.InputComponents;

public class NumberField : InputFieldBase<object>
{
    [Parameter] public DataInputType HtmlInputType { get; set; }

    [Parameter] public decimal? Min { get; set; }

    [Parameter] public decimal? Max { get; set; }

    [Parameter] public decimal? Step { get; set; }

    [Parameter] public bool IsReadonly { get; set; }

    [Parameter] public string Placeholder { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "input");
        // The type attribute is the DataInputType member name in lower case, so the member name
        // has to match an HTML input type.
        builder.AddAttribute(1, "type", HtmlInputType.ToString().ToLower());
        builder.AddAttribute(2, "id", ID);
        builder.AddAttribute(3, "class", GetInputCssClass());
        builder.AddAttribute(4, "value", BindConverter.FormatValue(CurrentValueAsString));

        // The optional attributes keep fixed sequence numbers, so Blazor's diff stays aligned
        // whether or not each one is rendered.
        if (Min.HasValue)
        {
            builder.AddAttribute(5, "min", Min);
        }

        if (Max.HasValue)
        {
            builder.AddAttribute(6, "max", Max);
        }

        if (Step.HasValue)
        {
            builder.AddAttribute(7, "step", Step);
        }

        if (IsReadonly)
        {
            builder.AddAttribute(8, "readonly", "readonly");
        }

        builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder<string>(this,
            value => OnValueChanged(new ChangeEventArgs { Value = value }), CurrentValueAsString));

        if (!string.IsNullOrEmpty(Placeholder))
        {
            builder.AddAttribute(10, "placeholder", Placeholder);
        }

        builder.AddAttribute(11, "onfocusout", EventCallback.Factory.Create(this, MarkTouched));
        builder.CloseElement();
    }

    /// <summary>
    /// The value is stored as the unconverted string, so the object-typed model receives text
    /// rather than a decimal, and no parse error is ever raised.
    /// </summary>
    protected override bool TryParseValueFromString(string value, out object? result) {
        result = value;

        return true;
    }
}
