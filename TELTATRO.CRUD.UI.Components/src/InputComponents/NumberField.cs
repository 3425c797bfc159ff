/*
 * Renders one HTML input for numeric entry, with optional min, max, step, readonly and placeholder
 * attributes. Typed text is kept as the raw string because parsing passes it through unchanged. So
 * Value holds a string after an edit, and empty input becomes null.
 */
using TELTATRO.CRUD.UI.Components.EditFields;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TELTATRO.CRUD.UI.Components.InputComponents;

public class NumberField : InputFieldBase<object>
{
    [Parameter]
    public DataInputType HtmlInputType { get; set; }

    [Parameter]
    public decimal? Min { get; set; }

    [Parameter]
    public decimal? Max { get; set; }

    [Parameter]
    public decimal? Step { get; set; }

    [Parameter]
    public bool IsReadonly { get; set; }

    [Parameter]
    public string Placeholder { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "type", HtmlInputType.ToString().ToLower());
        builder.AddAttribute(2, "id",
            this.ID);
        builder.AddAttribute(3, "class", GetInputCssClass());
        builder.AddAttribute(4, "value", BindConverter.FormatValue(CurrentValueAsString));
        
        // Each limit is rendered only when it is set. The browser applies the limits; this
        // component does not check the typed value against them.
        if (Min != null)
        {
            builder.AddAttribute(5, "min", Min);
        }

        if (Max != null)
        {
            builder.AddAttribute(6, "max", Max);
        }

        if (Step != null)
        {
            builder.AddAttribute(7, "step", Step);
        }
        if (IsReadonly)
        {
            builder.AddAttribute(8, "readonly", "readonly");
        }

        // Changes arrive on onchange, when the field commits its value rather than on each
        // keystroke, and go through the base OnValueChanged.
        builder.AddAttribute(
            9,
            "onchange",
            EventCallback.Factory.CreateBinder(this, value => OnValueChanged(new ChangeEventArgs { Value = value }),
                CurrentValueAsString));

        if (!string.IsNullOrEmpty(Placeholder)) builder.AddAttribute(10, "placeholder", Placeholder);

        builder.CloseElement();
    }

    protected override bool TryParseValueFromString(string value, out object result)
    {
        result = value;
        return true;
    }
}
