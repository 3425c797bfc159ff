/*
 * Immutable base for all input field definitions: a name, an input type, a read-only flag, a
 * placeholder and a display name, all fixed at construction.
 */
using System.Web;

namespace TELTATRO.CRUD.UI.Components.EditFields;

/// <summary>
/// Field definitions that will be used to create input fields to edit data.
/// </summary>
public abstract class FieldDefinition
{
    public FieldDefinition(string name, DataInputType dataInputType, bool isReadonly, string? placeholderText, string? displayNameText)
    {
        Name = name;
        InputType = dataInputType;
        IsReadonly = isReadonly;
        PlaceholderText = placeholderText;
        // URL-decoded, so a dn value in a column spec can hold characters the spec syntax splits
        // on, such as %7C for '|'. For example, "First%20Name" becomes "First Name". Placeholder
        // text is stored as given.
        DisplayNameText = displayNameText is not null ? HttpUtility.UrlDecode(displayNameText) : null;
    }

    public string Name { get; }
    public DataInputType InputType { get; }
    public bool IsReadonly { get; }
    public string? PlaceholderText { get; }
    public string? DisplayNameText { get; }
}
