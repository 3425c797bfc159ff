/*
 * Describes a multi-line text field with a row count, an optional maximum length and a height.
 */
namespace TELTATRO.CRUD.UI.Components.EditFields;

public class TextAreaFieldDefinition : FieldDefinition
{
    /// <summary>
    /// Height defaults to 0; the factory passes a height only when the specification gave a
    /// positive "h" value.
    /// </summary>
    public TextAreaFieldDefinition(string name, DataInputType dataInputType, int? rows = 3, long? maxLength = null, bool isReadonly = false, string? placeholderText = null, string? displayNameText = null, int? height = 0)
        : base(name, dataInputType, isReadonly, placeholderText, displayNameText)
    {
        Rows = rows;
        MaxLength = maxLength;
        Height = height;
    }
    public long? MaxLength { get; }
    public int? Rows { get; }
    public int? Height { get; }
}
