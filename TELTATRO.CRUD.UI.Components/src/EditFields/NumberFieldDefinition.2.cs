/*
 * Number input with an optional minimum, maximum and step, where a null value means no limit or
 * step is set.
 */
using TELTATRO.CRUD.UI.Components.EditFields;

namespace TELTATRO.CRUD.UI.Components.EditFields;

public class NumberFieldDefinition : FieldDefinition
{
    /// <summary>
    /// The public constructor fixes the input type to Number.
    /// </summary>
    public NumberFieldDefinition(
        string name, 
        decimal? minValue = null, 
        decimal? maxValue = null, 
        decimal? step = null, 
        bool isReadonly = false, 
        string? placeholderText = null, 
        string? displayNameText = null
        ) :
        this(name, DataInputType.Number, minValue, maxValue, step, isReadonly, placeholderText, displayNameText)
    {
    }

    /// <summary>
    /// Protected, so derived types such as CurrencyFieldDefinition can pass their own input type
    /// while keeping the same bounds.
    /// </summary>
    protected NumberFieldDefinition(
        string name,
        DataInputType dataInputType,
        decimal? minValue,
        decimal? maxValue,
        decimal? step,
        bool isReadonly,
        string? placeholderText, 
        string? displayNameText) : base(name, dataInputType, isReadonly, placeholderText, displayNameText)
    {
        MinValue = minValue;
        MaxValue = maxValue;
        Step = step;

    }

    public decimal? MinValue { get; }
    public decimal? MaxValue { get; }
    public decimal? Step { get; }
}
