/*
 * Validator contracts that return a validity flag and a message for an email address or an edit
 * field's input.
 */
using TELTATRO.CRUD.UI.Components.Model;

namespace TELTATRO.CRUD.UI.Components.Validators;

public interface IEmailValidator
{
    (bool IsValid, string ValidationMessage) IsValid(string email);
}

public interface IEditFieldValidator
{
    (bool IsValid, string ValidationMessage) IsValid(EditFieldModel editField, string inputValue);
}
