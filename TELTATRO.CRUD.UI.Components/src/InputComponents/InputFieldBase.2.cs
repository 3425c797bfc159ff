/*
 * Base for the input components: it keeps the incoming Value as an object and exposes it typed as
 * CurrentValue and as text through CurrentValueAsString. Writes go from text through
 * TryParseValueFromString to CurrentValue, which stores the value and raises ValueChanged when it
 * differs. It also builds the shared form-control CSS class with a required-field marker.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Components;

namespace TELTATRO.CRUD.UI.Components.InputComponents;

public abstract class InputFieldBase<TValue> : ComponentBase
{
    [Parameter]
    public string ID { get; set; }

    [Parameter]
    public object Value { get; set; }

    [Parameter]
    public bool IsRequired { get; set; }

    [Parameter]
    public string ValidationCssClasses { get; set; }

    [Parameter]
    public EventCallback<TValue> ValueChanged { get; set; }

    [Parameter]
    public EventCallback<Exception> OnException { get; set; }

    protected TValue CurrentValue
    {
        // Value must be null or hold a TValue; otherwise the cast throws.
        get => GetConvertedValue();
        set
        {
            // Setting an equal value raises nothing, and the event task is not awaited.
            var hasChanged = !EqualityComparer<object>.Default.Equals(value, Value);
            if (hasChanged)
            {
                Value = value;
                _ = ValueChanged.InvokeAsync((TValue)Value);
            }
        }
    }

    private TValue GetConvertedValue()
    {
        return (TValue)Value;
    }

    protected string CurrentValueAsString
    {
        get => FormatValueAsString(CurrentValue);
        set
        {
            // Null or empty text becomes default. Text that the subclass cannot parse leaves the
            // value unchanged and raises nothing.
            if (string.IsNullOrEmpty(value))
            {
                CurrentValue = default;
            }
            else if (TryParseValueFromString(value, out var parsedValue))
            {
                CurrentValue = parsedValue;
            }
        }
    }

    protected virtual void OnValueChanged(ChangeEventArgs changeEventArgs)
    {
        if (changeEventArgs.Value == null)
        {
            CurrentValueAsString = null;
            return;
        }

        CurrentValueAsString = changeEventArgs.Value.ToString();
    }

    protected virtual void OnStringArrayValueChanged(ChangeEventArgs changeEventArgs)
    {
        if (changeEventArgs.Value == null)
        {
            CurrentValueAsString = null;
            return;
        }

        CurrentValueAsString = changeEventArgs.Value.ToString();
    }

    protected virtual string GetInputCssClass()
    {
        // For example, IsRequired true and a Value of "" give "form-control {classes} border
        // border-danger"; a non-empty Value drops the red border.
        return $"form-control {ValidationCssClasses} {(IsRequired && (Value == null || string.IsNullOrEmpty(Value.ToString())) ? "border border-danger" : "")}";
    }

    protected virtual string FormatValueAsString(TValue value)
    {
        return value?.ToString();
    }

    protected abstract bool TryParseValueFromString(string value, out TValue result);
}
