/*
 * Gives a form field the is-invalid class when its EditContext holds any validation message for
 * it, and no class otherwise.
 */
using Microsoft.AspNetCore.Components.Forms;

namespace TELTATRO.CRUD.UI.Components.InputComponents;

public class MyFieldCssClassProvider : FieldCssClassProvider
{
    public override string GetFieldCssClass(EditContext editContext, in FieldIdentifier fieldIdentifier)
    {
        var isValid = !editContext.GetValidationMessages(fieldIdentifier).Any();

        if (isValid)
            return string.Empty;

        return "is-invalid";
    }
}
