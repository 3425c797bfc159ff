/*
 * Single-line input of any text-like type, with optional length limits and a regex with its error
 * message. The factory builds it when no more specific definition applies, converting spec min and
 * max to lengths.
 */
namespace TELTATRO.CRUD.UI.Components.EditFields;

public class TextFieldDefinition : FieldDefinition
{
    public TextFieldDefinition(
        string name,
        DataInputType dataInputType,
        int? minLength = null,
        int? maxLength = null,
        string? regexPattern = null,
        string? regexValidationMessage = null,
        bool isReadonly = false,
        string? placeholderText = null,
        string? displayNameText = null
        ) :
        base(name, dataInputType, isReadonly, placeholderText, displayNameText)
    {
        MinLength = minLength;
        MaxLength = maxLength;
        RegexPattern = regexPattern;
        RegexValidationMessage = regexValidationMessage;
    }

    public int? MinLength { get; }
    public int? MaxLength { get; }
    public string? RegexPattern { get; }
    public string? RegexValidationMessage { get; }
}
