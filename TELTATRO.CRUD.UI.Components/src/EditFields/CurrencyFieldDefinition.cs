/*
 * Number field for currency input, with a step of 0.01 when none is given and a fixed dollar
 * symbol.
 */
namespace TELTATRO.CRUD.UI.Components.EditFields;

public class CurrencyFieldDefinition(string name, decimal? minValue = null, decimal? maxValue = null, decimal? step = null, bool isReadonly = false, string? placeholderText = null, string? displayNameText = null) : NumberFieldDefinition(name, DataInputType.Currency, minValue, maxValue, step ?? 0.01M, isReadonly, placeholderText, displayNameText)
{
    public string CurrencySymbol => "$";
}
