/*
 * Describes a rich text field whose input type is always Wysiwyg and which adds no settings of its
 * own.
 */
namespace TELTATRO.CRUD.UI.Components.EditFields;

public class WysiwygFieldDefinition : FieldDefinition
{
    public WysiwygFieldDefinition(string name, bool isReadonly = false, string? placeholderText = null, string? displayNameText = null)
        : base(name, DataInputType.Wysiwyg, isReadonly, placeholderText, displayNameText)
    {

    }
}
