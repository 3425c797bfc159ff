/*
 * Renders a nullable-boolean checkbox as a Syncfusion SfCheckBox inside a form-group div. Changes
 * flow from the checkbox to OnValueChanged, which writes the string form of the new state and then
 * raises ValueChanged. TryParseValueFromString turns that string back into bool?.
 * SetParametersAsync rejects a non-boolean Value before rendering and reports it through
 * OnException.
 */
using B3.Common.OtherExtensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using Syncfusion.Blazor.Buttons;

namespace TELTATRO.CRUD.UI.Components.InputComponents
{
    public class BoolField : InputFieldBase<bool?>
    {
        /// <summary>
        /// Indicates whether or not the input field is disabled from user input
        /// </summary>
        [Parameter]
        public bool IsDisabled { get; set; }

        /// <summary>
        /// Value to display alongside toggle
        /// </summary>
        [Parameter]
        public string? Text { get; set; }

        public async Task OnValueChanged(Syncfusion.Blazor.Buttons.ChangeEventArgs<bool?> changeEventArgs)
        {
            // When viewing dropdowns, if a required response is not provided the initially displayed 'unselected'
            // value should not be picked up as an update.
            CurrentValueAsString = !changeEventArgs.Checked.HasValue ? string.Empty : changeEventArgs.Checked.ToString();
            await ValueChanged.InvokeAsync(changeEventArgs.Checked);
        }

        // Syncfusion Blazor components are Razor components, so unsupported Value types fail in the body creation
        // lifecycle rather than the parameter lifecycle. Preflight the boxed value in SetParameters where
        // InputFieldBase's normal OnException callback contract applies.
        public override async Task SetParametersAsync(ParameterView parameters)
        {
            try
            {
                // Only null or a boxed bool passes. A string "true" throws here and is routed to
                // OnException, and base.SetParametersAsync is then skipped, so none of this call's
                // parameters are applied.
                if (parameters.TryGetValue<object?>(nameof(Value), out object? value) &&
                    value is not (null or bool))
                {
                    throw new ArgumentException("Invalid value", nameof(Value));
                }

                await base.SetParametersAsync(parameters);
            }
            catch (Exception ex)
            {
                // Exceptions thrown by the base call are reported here as well instead of
                // propagating.
                await OnException.InvokeAsync(ex);
            }
        }

        protected override bool TryParseValueFromString(string? value, out bool? result)
        {
            // Text other than True or False, in any letter case, makes Convert.ToBoolean throw
            // FormatException; in every other case success is reported.
            result = value.IsNullOrEmpty() ? null : Convert.ToBoolean(value);
            return true;
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "form-group form-row px-0");
            __builder.AddMarkupContent(2, "\n    ");
            // Checked receives CurrentValue, and ValueChange routes the checkbox's change event to
            // OnValueChanged.
            __builder.OpenComponent<SfCheckBox<bool?>>(3);
            __builder.AddAttribute(4, "id", ID);
            __builder.AddAttribute(5, "Disabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(IsDisabled));
            __builder.AddAttribute(6, "Checked", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool?>(CurrentValue));
            __builder.AddAttribute(7, "ValueChange", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<Syncfusion.Blazor.Buttons.ChangeEventArgs<bool?>>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Buttons.ChangeEventArgs<bool?>>(this, OnValueChanged)));
            __builder.AddAttribute(8, "Label", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Text));
            __builder.CloseComponent();
            __builder.AddMarkupContent(9, "\n");
            __builder.CloseElement();
        }
    }
}
