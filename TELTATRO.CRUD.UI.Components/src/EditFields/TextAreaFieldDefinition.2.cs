/*
 * Multi-line text field with a row count that is 3 unless given and an optional maximum length
 * taken from the column. Its Height is filled by the factory from a spec's h value and is 0 when
 * absent.
 */
namespace TELTATRO.CRUD.UI.Components.EditFields;

public class TextAreaFieldDefinition : FieldDefinition
{
    public TextAreaFieldDefinition(
        string name,
        DataInputType dataInputType,
        int? rows = 3,
        long? maxLength = null,
        bool isReadonly = false,
        string? placeholderText = null,
        string? displayNameText = null,
        int? height = 0
        ) :
        base(name, dataInputType, isReadonly, placeholderText, displayNameText)
    {
        Rows = rows;
        MaxLength = maxLength;
        Height = height;
    }

    public long? MaxLength { get; }
    public int? Rows { get; }
    public int? Height { get; }
}
