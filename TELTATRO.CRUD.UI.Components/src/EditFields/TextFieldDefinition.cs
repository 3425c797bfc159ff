/*
 * Describes a single-line text input with optional length limits and an optional regex with its
 * validation message; each is null when not set.
 */
namespace TELTATRO.CRUD.UI.Components.EditFields;

public class TextFieldDefinition : FieldDefinition
{
    public TextFieldDefinition(string name, DataInputType dataInputType, int? minLength = null, int? maxLength = null, string? regexPattern = null, string? regexValidationMessage = null, bool isReadonly = false, string? placeholderText = null, string? displayNameText = null) : base(name, dataInputType, isReadonly, placeholderText, displayNameText)
    {
        MinLength = minLength;
        MaxLength = maxLength;
        RegexPattern = regexPattern;
        RegexValidationMessage = regexValidationMessage;
    }
    /// <summary>
    /// The factory fills these from the "min" and "max" options, rounded to whole numbers.
    /// </summary>
    public int? MinLength { get; }
    public int? MaxLength { get; }
    public string? RegexPattern { get; }
    public string? RegexValidationMessage { get; }
}
