namespace TELTATRO.CRUD.UI.Components;

/// <summary>
/// When a form shows a field's validation errors: once a field has been touched, or for all fields
/// from the first submit on.
/// </summary>
public enum ValidationTiming
{
    TouchedFields,
    OnFirstSubmit,
}
