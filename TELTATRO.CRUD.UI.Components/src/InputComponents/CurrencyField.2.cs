/*
 * Renders a currency entry as an input-group div, with a span showing CurrencySymbol followed by a
 * number input. The input shows the base class's CurrentValueAsString, and each change event is
 * sent to OnValueChanged. Min, max, step, read-only and placeholder attributes are written only
 * when set. Parsing accepts any text, so the bound object receives the submitted string as it is.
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
        public string? Placeholder { get; set; }

        [Parameter]
        public string CurrencySymbol { get; set; } = "$"; 

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "input-group");

            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "input-group-text");
            builder.AddContent(4, CurrencySymbol);
            builder.CloseElement(); // Close span

            builder.OpenElement(5, "input");
            builder.AddAttribute(6, "type", "number");
            builder.AddAttribute(7, "id", ID);
            builder.AddAttribute(8, "class", GetInputCssClass());
            builder.AddAttribute(9, "value", BindConverter.FormatValue(CurrentValueAsString));

            // Skipped attributes keep their fixed sequence numbers, which Blazor's diffing uses to
            // match attributes across renders.
            if (Min.HasValue)
            {
                builder.AddAttribute(10, "min", Min);
            }

            if (Max.HasValue)
            {
                builder.AddAttribute(11, "max", Max);
            }

            if (Step.HasValue)
            {
                builder.AddAttribute(12, "step", Step);
            }

            if (IsReadonly)
            {
                builder.AddAttribute(13, "readonly", "readonly");
            }

            // The binder wraps the submitted string in a ChangeEventArgs for OnValueChanged and
            // gets CurrentValueAsString as the existing value.
            builder.AddAttribute(14, "onchange", EventCallback.Factory.CreateBinder<string>(
                this,
                value => OnValueChanged(new ChangeEventArgs()
                {
                    Value = value
                }),
                CurrentValueAsString
                ));

            if (!string.IsNullOrEmpty(Placeholder))
            {
                builder.AddAttribute(15, "placeholder", Placeholder);
            }

            builder.CloseElement(); // Close input

            builder.CloseElement(); // Close the div

        }

        /// <summary>
        /// Always succeeds, even for null or empty text, and stores the string unchanged, so the
        /// value is text rather than a decimal and Min and Max are not checked here.
        /// </summary>
        protected override bool TryParseValueFromString(string? value, out object? result)
        {
            result = value;
            return true;
        }
    }
}
