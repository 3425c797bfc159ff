namespace TELTATRO.CRUD.UI.Components.EditFields;

/// <summary>
/// The kind of input an edit field offers; Text is the default.
/// </summary>
public enum DataInputType
{
    Text,
    Email,
    MultiEmail,
    Number,
    Currency,
    Tel,
    Url,
    Time,
    Wysiwyg,
}
