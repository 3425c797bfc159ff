/*
 * Number field with DataInputType.Currency and a fixed "$" symbol. When no step is given it
 * defaults to 0.01: a null step becomes 0.01, while a step of 0.5 stays 0.5.
 */
namespace TELTATRO.CRUD.UI.Components.EditFields;

public class CurrencyFieldDefinition : NumberFieldDefinition
{
    public CurrencyFieldDefinition(
        string name,
        decimal? minValue = null,
        decimal? maxValue = null,
        decimal? step = null,
        bool isReadonly = false,
        string? placeholderText = null,
        string? displayNameText = null
        ) :
        base(name, DataInputType.Currency, minValue, maxValue, step ?? 0.01m, isReadonly, placeholderText, displayNameText)
    {
    }

    public string CurrencySymbol => "$";
}
