/*
 * Rich-text field whose type is always Wysiwyg; only the read-only flag, placeholder and display
 * name can vary.
 */
namespace TELTATRO.CRUD.UI.Components.EditFields;

public class WysiwygFieldDefinition : FieldDefinition
{
    public WysiwygFieldDefinition(string name, bool isReadonly = false, string? placeholderText = null, string? displayNameText = null) : 
        base(name, DataInputType.Wysiwyg, isReadonly, placeholderText, displayNameText)
    {        
    }
}
