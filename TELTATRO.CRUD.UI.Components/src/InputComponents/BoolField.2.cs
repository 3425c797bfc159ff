using TELTATRO.Common.OtherExtensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.Buttons;
using System;

namespace TELTATRO.CRUD.UI.Components.InputComponents
{
    public class BoolField : InputFieldBase<bool?>
    {
        [Parameter]
        public bool IsDisabled { get; set; }

        [Parameter]
        public string? Text { get; set; }

        // Checkbox appears to raise multiple events when ValueChange gets executed.
        //  Specifically:
        //  - Notify that the selected item's value changed.
        //  - Notify that the selected item's state changed.
        // Another couple key places of interest:
        // https://ej2.syncfusion.com/documentation/checkbox/getting-started#two-way-binding-with-onchange
        // https://ej2.syncfusion.com/documentation/common/cross-component-integration#state-change
        // https://ej2.syncfusion.com/documentation/checkbox/getting-started#cascading-checkbox
        //
        // Default approach in the Microsoft .NET documentation uses the same ValueChanged callback
        // Ultimately the same method is being executed, so it shouldn't matter which one you
        // bind.
        public async Task OnValueChanged(Syncfusion.Blazor.Buttons.ChangeEventArgs<bool?> changeEventArgs)
        {
            CurrentValueAsString = changeEventArgs.Checked is null
                    ? string.Empty
                    : changeEventArgs.Checked.ToString();

            await ValueChanged.InvokeAsync(changeEventArgs.Checked!);
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            try
            {
                if (parameters.TryGetValue<object>(nameof(Value), out var value) && value != null && value is not bool)
                {
                    throw new ArgumentException("Invalid value", nameof(Value));
                }

                await base.SetParametersAsync(parameters);
            }
            catch (Exception ex)
            {
                if (!OnException.HasDelegate) OnException = parameters.GetValueOrDefault<EventCallback<Exception>>(nameof(OnException));
                await OnException.InvokeAsync(ex);
            }
        }

        protected override bool TryParseValueFromString(string? value, out bool? result)
        {
            result = string.IsNullOrEmpty(value)
                ? null
                : Convert.ToBoolean(value);

            return true;
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "form-group form-row px-0");
            __builder.AddMarkupContent(2, "\n    ");
            __builder.OpenComponent<SfCheckBox<bool?>>(3);
            __builder.AddAttribute(4, "id", ID);
            __builder.AddAttribute(5, "Disabled", IsDisabled);
            __builder.AddAttribute(6, "Checked", CurrentValue);
            __builder.AddAttribute(7, "ValueChange", EventCallback.Factory.Create<ChangeEventArgs<bool?>>(this, OnValueChanged));
            __builder.AddAttribute(8, "Label", Text);
            __builder.CloseComponent();
            __builder.AddMarkupContent(9, "\n");
            __builder.CloseElement();
        }
    }
}
