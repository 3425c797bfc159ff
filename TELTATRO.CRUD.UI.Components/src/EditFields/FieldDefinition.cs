/*
 * Base for edit field definitions, holding the name, input type, read-only flag and optional
 * placeholder and display name, all set once in the constructor.
 */
using System.Web;

namespace TELTATRO.CRUD.UI.Components.EditFields;

public abstract class FieldDefinition
{
    public FieldDefinition(string name, DataInputType dataInputType, bool isReadonly, string? placeholderText, string? displayNameText)
    {
        Name = name;
        InputType = dataInputType;
        IsReadonly = isReadonly;
        PlaceholderText = placeholderText;
        // The display name is URL-decoded, so "%20" or '+' become spaces; null stays null.
        DisplayNameText = displayNameText != null ? HttpUtility.UrlDecode(displayNameText) : null;
    }

    public string Name { get; }
    public DataInputType InputType { get; }
    public bool IsReadonly { get; }
    public string? PlaceholderText { get; }
    public string? DisplayNameText { get; }
}
