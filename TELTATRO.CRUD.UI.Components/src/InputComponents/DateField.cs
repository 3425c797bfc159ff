/*
 * Renders a native date input with an undo button for a nullable DateTime value. Text from the
 * browser passes through OnValueChanged into the base CurrentValueAsString setter, which calls
 * TryParseValueFromString and then TryParseDateTime with the fixed hyphenated year-month-day
 * pattern in the invariant culture. A string that fails to parse leaves the value unchanged.
 * OnInitialized stores the first Value so that Revert can restore it later.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TELTATRO.CRUD.Core.Extensions;

namespace TELTATRO.CRUD.UI.Components.InputComponents
{
    public class DateField : InputFieldBase<DateTime?>
    {
        [Parameter]
        public bool IsReadonly { get; set; }

        /// <summary>
        /// Captured once in OnInitialized and not replaced by later parameter updates from the
        /// parent, so undo returns to the value the component started with.
        /// </summary>
        object _origDate;

        /// <summary>
        /// Matches the value format of an HTML date input, which exchanges a four-digit year, month
        /// and day separated by hyphens whatever the user's locale.
        /// </summary>
        static string _dateFormatString = "yyyy-MM-dd";

        /// <summary>
        /// Goes through CurrentValue rather than Value so that ValueChanged fires and the field is
        /// marked touched.
        /// </summary>
        private void Revert()
        {
            if (Value != _origDate)
                CurrentValue = (DateTime?)_origDate;
        }

        public void OnDateChanged(ChangeEventArgs e)
        {
            CurrentValueAsString = e.Value.ToString();
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            try
            {
                // Checks the incoming Value before it is applied. An ArgumentException here skips
                // base.SetParametersAsync, so nothing from this parameter set is applied, and the
                // error goes to OnException instead of reaching the renderer.
                if (parameters.TryGetValue<object>(nameof(Value), out var value) && value != null)
                {
                    if (!(value.ToString().IsValidDateTime()))
                        throw new ArgumentException("Invalid date", nameof(Value));
                }
                await base.SetParametersAsync(parameters);
            }
            catch (Exception e)
            {
                if (!OnException.HasDelegate) OnException = parameters.GetValueOrDefault<EventCallback<Exception>>(nameof(OnException));
                await OnException.InvokeAsync(e);
            }
        }

        protected override void OnInitialized()
        {
            _origDate = Value;
        }

        protected override string FormatValueAsString(DateTime? value)
        {
            if (Value == null)
                return null;
            return BindConverter.FormatValue(value, format: _dateFormatString, culture: CultureInfo.InvariantCulture);
        }

        protected override bool TryParseValueFromString(string value, out DateTime? result)
        {
            var nullableUnderLyingType = Nullable.GetUnderlyingType(typeof(DateTime));
            var underlyingType = nullableUnderLyingType ?? typeof(DateTime);
            if (underlyingType == typeof(DateTime))
            {
                var convertedSuccessfully = TryParseDateTime(value, out var parsedValue);
                result = parsedValue;
                return convertedSuccessfully;
            }

            throw new InvalidOperationException($"The type '{underlyingType}' is not a supported date type.");
        }


        private static bool TryParseDateTime(string value, out DateTime result)
        {
            if (BindConverter.TryConvertToDateTime(value, CultureInfo.InvariantCulture, format: _dateFormatString, out DateTime parsedValue))
            {
                result = parsedValue;
                return true;
            }
            result = default(DateTime);
            return false;
        }

        /// <summary>
        /// Sequence numbers are fixed literals, even inside the readonly branches, so the renderer
        /// can match elements between renders. Focus leaving the input marks it touched, which lets
        /// required-field highlighting appear.
        /// </summary>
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
            builder.AddAttribute(8, "onchange",
                EventCallback.Factory.CreateBinder(this, value => OnValueChanged(new ChangeEventArgs { Value = value }), CurrentValueAsString));
            if (IsReadonly)
                builder.AddAttribute(9, "readonly", "readonly");
            builder.AddAttribute(10, "onfocusout", EventCallback.Factory.Create(this, () => MarkTouched()));
            builder.CloseElement();


            // Undo is hidden for read-only fields, so Revert can only be triggered while editing
            // is allowed.
            if (!IsReadonly)
            {
                builder.OpenElement(11, "button");
                builder.AddAttribute(12, "type", "button");
                builder.AddAttribute(13, "class", "btn btn-sm");
                builder.AddAttribute(14, "onclick", EventCallback.Factory.Create(this, () => Revert()));
                builder.AddMarkupContent(15, "<i class='fas fa-undo'></i>");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
