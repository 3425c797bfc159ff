/*
 * Checks one field's raw input text against the rules in its EditFieldModel and returns the first
 * failure as (false, message), or (true, null) when all checks pass. The checks run in a fixed
 * order: boolean skip, required, email, URL, numeric range, text length and pattern, then date.
 * Email format is handed to the injected IEmailValidator; the other checks are done here.
 */
using TELTATRO.CRUD.UI.Components.EditFields;
using TELTATRO.CRUD.UI.Components.Model;
using System.Data.SqlTypes;
using System.Text.RegularExpressions;
using static TELTATRO.Common.OtherExtensions.StringFunctions;

namespace TELTATRO.CRUD.UI.Components.Validators;

public class EditFieldValidator : IEditFieldValidator
{
    private readonly IEmailValidator _emailValidator;

    public EditFieldValidator(IEmailValidator emailValidator)
    {
        _emailValidator = emailValidator;
    }

    /// <returns>A tuple containing a flag indicating whether the field is valid and a message explaining the reason if not.</returns>
    public (bool IsValid, string ValidationMessage) IsValid(EditFieldModel editField, string inputValue)
    {
        // Boolean fields are always valid, since they default to false.
        if (editField.Type.IsBoolean())
        {
            return (true, null);
        }

        // Empty input ends validation here, so every later check sees only non-empty text.
        if (inputValue.IsNullOrEmpty())
        {
            if (editField.IsRequired)
            {
                return (false, $"{editField.DisplayName} is required!");
            }
            else
            {
                return (true, null);
            }
        }

        // A passing email check falls through to the remaining checks.
        if (editField.FieldDefinition.InputType == DataInputType.Email)
        {
            (var isValid, var message) = _emailValidator.IsValid(inputValue);
            if (!isValid)
            {
                return (isValid, message);
            }
        }

        if (editField.FieldDefinition.InputType == DataInputType.Url && !inputValue.IsNullOrEmpty() && !inputValue.IsValidUri())
        {
            return (false, $"{editField.DisplayName} is not a valid url!");
        }

        if (editField.FieldDefinition is NumberFieldDefinition numericFieldDefinition)
        {
            // decimal.TryParse uses the current culture, so the accepted decimal and group
            // separators depend on it.
            if (!decimal.TryParse(inputValue, out var numericValue))
            {
                return (false, $"{editField.DisplayName} is not a number!");
            }
            // Both bounds are inclusive: with MinValue 1 and MaxValue 10, "10" passes and "10.5"
            // fails.
            if (numericValue < numericFieldDefinition.MinValue)
            {
                return (false, $"{editField.DisplayName} is less than the allowed value ({numericFieldDefinition.MinValue})!");
            }

            if (numericValue > numericFieldDefinition.MaxValue)
            {
                return (false, $"{editField.DisplayName} is bigger than the allowed value ({numericFieldDefinition.MaxValue})!");
            }
        }

        if (editField.FieldDefinition is TextFieldDefinition textFieldDefinition)
        {
            // Length bounds are inclusive too: with MinLength 5, "Main" (4 characters) fails and
            // "Main St" passes.
            if (inputValue.Length < textFieldDefinition.MinLength)
            {
                return (false, $"{editField.DisplayName} is shorter than the required length ({textFieldDefinition.MinLength})!");
            }

            if (inputValue.Length > textFieldDefinition.MaxLength)
            {
                return (false, $"{editField.DisplayName} is longer than the allowed length ({textFieldDefinition.MaxLength})!");
            }

            // Without anchors in the pattern, a match anywhere in the input counts as valid.
            if (!String.IsNullOrEmpty(textFieldDefinition.RegexPattern) && !Regex.IsMatch(inputValue, textFieldDefinition.RegexPattern))
            {
                return (false, textFieldDefinition.RegexValidationMessage);
            }
        }

        if (editField.Type.IsDateTime() || editField.Type.IsLocalDate())
        {
            // Whitespace-only input is not empty, so it passed the required check, and here it
            // skips date parsing.
            if (!String.IsNullOrWhiteSpace(inputValue))
            {
                // Rejects strings DateTime.TryParse cannot read and dates earlier than the
                // smallest value SQL Server's datetime type can store.
                if (!DateTime.TryParse(inputValue, out var inputValueDate) || inputValueDate < SqlDateTime.MinValue.Value)
                {
                    return (false, "Invalid date!");
                }
            }
        }

        return (true, null);
    }
}
