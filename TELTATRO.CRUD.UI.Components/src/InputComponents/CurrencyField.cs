/*
 * Renders a number input with a currency symbol prefix inside an input-group div, binding its text
 * to CurrentValueAsString. Because TryParseValueFromString stores the raw text, the bound value is
 * the entered string, such as "12.50", not a decimal.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TELTATRO.CRUD.UI.Components.InputComponents
{
    public class CurrencyField : InputFieldBase<object>
    {
        [Parameter]
        public decimal? Min { get; set; }

        [Parameter]
        public decimal? Max { get; set; }

        [Parameter]
        public decimal? Step { get; set; }

        [Parameter]
        public bool IsReadonly { get; set; }

        [Parameter]
        public string CurrencySymbol { get; set; } = "$";

        [Parameter]
        public string? Placeholder { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "input-group");

            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "input-group-text");
            builder.AddContent(4, CurrencySymbol);
            builder.CloseElement();

            builder.OpenElement(5, "input");
            builder.AddAttribute(6, "type", "number");
            builder.AddAttribute(7, "id", ID);
            builder.AddAttribute(8, "class", GetInputCssClass());

            // Bind value
            builder.AddAttribute(9, "value", BindConverter.FormatValue(CurrentValueAsString));

            // Attributes for number input
            if (Min.HasValue)
                builder.AddAttribute(10, "min", Min);

            // Each optional attribute keeps its own fixed sequence number, so the renderer can
            // match it across renders whether or not it is emitted this time.
            if (Max.HasValue)
                builder.AddAttribute(11, "max", Max);

            if (Step.HasValue)
                builder.AddAttribute(12, "step", Step);

            // readonly blocks typing, but the input can still take focus, so the focus-out handler
            // still runs.
            if (IsReadonly)
                builder.AddAttribute(13, "readonly", "readonly");

            // Watch for and respond to change events
            builder.AddAttribute(14, "onchange", EventCallback.Factory.CreateBinder<string>(
                this,
                value => OnValueChanged(new ChangeEventArgs { Value = value }),
                CurrentValueAsString));

            if (!string.IsNullOrEmpty(Placeholder))
                builder.AddAttribute(15, "placeholder", Placeholder);


            // MarkTouched runs on every focus-out, even when the value did not change.
            builder.AddAttribute(16, "onfocusout", EventCallback.Factory.Create(this, MarkTouched));

            builder.CloseElement(); // input
            builder.CloseElement(); // div
        }

        protected override bool TryParseValueFromString(string? value, out object? result)
        {
            // Any text, null or "" included, is accepted and stored without conversion.
            result = value;
            return true;
        }
    }
}
