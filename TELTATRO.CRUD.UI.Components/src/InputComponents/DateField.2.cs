/*
 * Renders a date input bound to a nullable DateTime, with a button that restores the value
 * captured when the component was first initialized. SetParametersAsync checks each incoming
 * value, and any exception there, including one from the base class, goes to OnException instead
 * of propagating. Text moves between the input and the value in a single invariant-culture
 * year-month-day format, used both for formatting and for parsing. Revert depends on OnInitialized
 * having run, because that is where the original value is stored.
 */
using TELTATRO.CRUD.Core.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Globalization;

namespace TELTATRO.CRUD.UI.Components.InputComponents
{
    public class DateField : InputFieldBase<DateTime?>
    {
        /// <summary>
        /// This is the value format an HTML date input uses, so formatted text and browser input
        /// round-trip.
        /// </summary>
        private static string _dateFormatString = "yyyy-MM-dd";

        /// <summary>
        /// Only OnInitialized assigns this, so later parameter updates do not move the point Revert
        /// returns to.
        /// </summary>
        private object _origDate;

        [Parameter]
        public bool IsReadonly { get; set; }

        private void Revert()
        {
            if (Value != _origDate)
            {
                CurrentValue = (DateTime?)_origDate;
            }
        }

        public void OnDateChanged(ChangeEventArgs e)
        {
            CurrentValueAsString = e.Value.ToString();
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            try
            {
                // A null Value passes. When a non-null Value fails IsValidDateTime on its string
                // form, the base call is skipped, so none of the incoming parameters are applied.
                if (parameters.TryGetValue<object>(nameof(Value), out var value) && value != null && !value.ToString()!.IsValidDateTime())
                {
                    throw new ArgumentException("Invalid date", nameof(Value));
                }

                await base.SetParametersAsync(parameters);
            }
            catch (Exception ex)
            {
                await OnException.InvokeAsync(ex);
            }
        }

        protected override void OnInitialized()
        {
            _origDate = Value;
        }

        /// <summary>
        /// Returns null for a null Value; otherwise writes a four-digit year, two-digit month and
        /// two-digit day joined by hyphens.
        /// </summary>
        protected override string? FormatValueAsString(DateTime? value)
            => Value == null ? null : BindConverter.FormatValue(value, _dateFormatString, CultureInfo.InvariantCulture);

        protected override bool TryParseValueFromString(string? value, out DateTime? result)
        {
            var nullableType = Nullable.GetUnderlyingType(typeof(DateTime)) ?? typeof(DateTime);
            bool success;

            if (nullableType == typeof(DateTime))
            {
                success = TryParseDateTime(value, out var parsedValue);
                // When parsing fails, this still assigns default(DateTime), so result is non-null
                // even though false is returned.
                result = parsedValue;
            }
            else
            {
                throw new InvalidOperationException($"The type '{nullableType}' is not a supported date type.");
            }

            return success;
        }

        private static bool TryParseDateTime(string? value, out DateTime result)
        {
            var success = BindConverter.TryConvertToDateTime(value, CultureInfo.InvariantCulture, _dateFormatString, out var parsedValue);
            if (success)
            {
                result = (DateTime)parsedValue;
                return true;
            }

            result = default;
            return false;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "input-group p-0");

            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "id", ID);
            builder.AddAttribute(4, "type", "date");
            builder.AddAttribute(5, "class", GetInputCssClass());
            builder.AddAttribute(6, "value", CurrentValueAsString);
            builder.AddAttribute(7, "format-value", _dateFormatString);
            builder.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder<string>(
                this,
                value => OnValueChanged(new ChangeEventArgs()
                {
                    Value = value
                }),
                CurrentValueAsString
            ));


            if (IsReadonly)
            {
                builder.AddAttribute(9, "readonly", "readonly");
            }

            builder.CloseElement();

            // Read-only fields get no revert button. Its button type stops a click from submitting
            // an enclosing form.
            if (!IsReadonly)
            {
                builder.OpenElement(10, "button");
                builder.AddAttribute(11, "type", "button");
                builder.AddAttribute(12, "class", "btn btn-sm");
                builder.AddAttribute(13, "onclick", EventCallback.Factory.Create(this, Revert));
                builder.AddMarkupContent(14, "<i class='fas fa-undo'></i>");
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
