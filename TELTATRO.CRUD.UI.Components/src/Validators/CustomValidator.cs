/*
 * Lets code outside the form's own validation, such as a server response, attach error messages to
 * fields of the cascading EditContext. OnInitialized must run before DisplayErrors or ClearErrors,
 * since it creates the message store. A field's shown errors are cleared when that field changes,
 * and all of them when validation is requested again.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace TELTATRO.CRUD.UI.Components.Validators;

public class CustomValidator : ComponentBase, IDisposable
{
    private ValidationMessageStore _messageStore = default!;

    [CascadingParameter]
    private EditContext? CurrentEditContext { get; set; }

    protected override void OnInitialized()
    {
        // Failing here gives a clear message instead of a null reference later.
        if (CurrentEditContext == null)
        {
            throw new InvalidOperationException($"CustomValidator requires a cascading parameter of type EditContext. For example, you can use CustomValidator inside an EditForm.");
        }

        _messageStore = new(CurrentEditContext);

        CurrentEditContext.OnValidationRequested += OnValidationRequested;
        CurrentEditContext.OnFieldChanged += OnFieldChanged;
    }

    private void OnFieldChanged(object sender, FieldChangedEventArgs e)
    {
        _messageStore.Clear(e.FieldIdentifier);
    }

    private void OnValidationRequested(object sender, ValidationRequestedEventArgs e)
    {
        _messageStore.Clear();
    }

    public void DisplayErrors((string FieldName, IEnumerable<string> Errors)[] fieldErrors)
    {
        // Messages add to those already stored, so calling this twice without a clear shows each
        // error twice.
        foreach (var fieldError in fieldErrors)
        {
            _messageStore.Add(CurrentEditContext!.Field(fieldError.FieldName), fieldError.Errors);
        }

        CurrentEditContext!.NotifyValidationStateChanged();
    }

    public void ClearErrors()
    {
        _messageStore.Clear();
        CurrentEditContext!.NotifyValidationStateChanged();
    }

    protected virtual void Dispose(bool disposing)
    {
        // This is a no-op.
    }

    void IDisposable.Dispose()
    {
        // Unsubscribing stops the EditContext from calling handlers on a disposed component.
        CurrentEditContext!.OnValidationRequested -= OnValidationRequested;
        CurrentEditContext!.OnFieldChanged -= OnFieldChanged;
        Dispose(disposing: true);
    }
}
