/*
 * Describes a numeric input field with an optional lower bound, upper bound and step size; a null
 * value means that limit is not set.
 */
namespace TELTATRO.CRUD.UI.Components.EditFields;

public class NumberFieldDefinition : FieldDefinition
{
    public NumberFieldDefinition(string name, decimal? minValue = null, decimal? maxValue = null,
        decimal? step = null, bool isReadonly = false, string? placeholderText = null, string? displayNameText = null) : this(name, DataInputType.Number,
        minValue, maxValue, step, isReadonly, placeholderText, displayNameText)
    { }

    /// <summary>
    /// Lets a derived definition reuse the bounds while supplying its own input type; the public
    /// constructor always uses Number.
    /// </summary>
    protected NumberFieldDefinition(string name, DataInputType dataInputType, decimal? minValue, decimal? maxValue,
        decimal? step, bool isReadonly, string? placeholderText, string? displayNameText) : base(name, dataInputType, isReadonly, placeholderText, displayNameText)
    {
        MinValue = minValue;
        MaxValue = maxValue;
        Step = step;
    }

    public decimal? MinValue { get; }
    public decimal? MaxValue { get; }
    public decimal? Step { get; }
}
